using System.Linq;
using UnityEngine;
using Xunit;

public class ShipTests {
	[Fact]
	public void ShipsAreNamedAsAsked() {
		using var play = new Play().Station();
		Assert.Equal("Base", play.world.sanctuaryStation.name);
		Assert.Equal("Ship 2", play.world.MakeRoom(null).ship.name);
	}

	[Fact]
	public void ABranchingPartSplitsOffWhole() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var a = play.Ship(-2, 0, Direction.Right, Direction.Up, Direction.Down);
		var b = play.Ship(-2, 1, Direction.Down);
		var c = play.Ship(-2, -1, Direction.Up);
		play.Do("wait 0.1");
		a.rooms[0].FindLocks();
		play.Do("wait 1.5");
		Assert.All(new[] { a, b, c }, s => Assert.Same(station, s.lifeSupportSource));

		play.Do("click -7.5 0");
		Assert.Same(a, b.lifeSupportSource);
		Assert.Same(a, c.lifeSupportSource);
		Assert.Equal(new[] { a, b, c }.ToHashSet(), a.lifeSupportShips);
		Assert.DoesNotContain(c, station.lifeSupportShips);
	}
}
