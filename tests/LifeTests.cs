/*
 * Checks a ship's life-support pool, which ticks once a second, and the countdown hint shown when
 * the pool runs low. It also checks doors that toggle on click: opening one to space needs a
 * double click, and a docked ship draws on the station's pool.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LifeTests {
	[Fact]
	public void ThePoolTicksOnceASecondForGenerationAliensAndOpeningsToSpace() {
		using var play = new Play().Station();
		var ship = play.Ship(-8, 0, Direction.Right);
		var a = play.Soul(ship.rooms[0]);
		var b = play.Soul(ship.rooms[0]);
		ship.lifeSupportMax = 1000;
		ship.lifeSupport = 50;
		ship.lifeSupportGen = 10;
		// Setting lastSecond to now puts the next tick a second ahead. Nothing changes at 0.5 s,
		// and by 1.05 s one tick adds 10 and the two aliens use 1 each: 50 + 10 - 2 = 58.
		ship.lastSecond = Time.time;
		play.Do("wait 0.5");
		Assert.Equal(50, ship.lifeSupport);
		play.Do("wait 0.55");
		Assert.Equal(58, ship.lifeSupport);
		Assert.Equal(2, ship.lifeSupportAlienCount);
		// -1 means the pool is not falling. With generation at 0, 58 units at 2 a second last 29
		// seconds.
		Assert.Equal(-1, ship.LifeSupportSecondsLeft());
		ship.lifeSupportGen = 0;
		Assert.Equal(29, ship.LifeSupportSecondsLeft());
		// After the ship opens to space, the next tick empties the pool, and the tick after that
		// costs the aliens one hit point between them.
		ship.ChangeLifeSupportConnection(null, 1);
		play.Do("wait 1.05");
		Assert.Equal(0, ship.lifeSupport);
		Assert.Equal(6, a.hp + b.hp);
		play.Do("wait 1.05");
		Assert.Equal(5, a.hp + b.hp);
		// ChangeLifeSupport returns the change actually applied within 0 and the maximum. From 0,
		// -30 applies 0, and +1030 applies 1000, so 0 + 1000 - 1000 - 30 = -30.
		Assert.Equal(-30, ship.ChangeLifeSupport(-30) + ship.ChangeLifeSupport(1030) - 1000 - 30);
		Assert.Equal(1000, ship.lifeSupport);
	}

	[Fact]
	public void AHintAppearsAtNinetyNineSecondsWithTextAndColourByUrgency() {
		using var play = new Play().Station();
		play.world.mission.lifeSupportDanger = 1;
		var ship = play.Ship(-8, 0, Direction.Right);
		// A lastSecond far ahead stops the ticks, and with one alien the seconds left equal the
		// pool, so 99 is the first value that shows the hint.
		ship.lastSecond = 1e9f;
		ship.lifeSupportAlienCount = 1;
		ship.lifeSupport = 100;
		play.Do("wait 0.1");
		Assert.Null(ship.permaHint);
		ship.lifeSupport = 99;
		play.Do("wait 0.1");
		var hint = ship.permaHint;
		Assert.Equal("", hint.text.text);
		Assert.False(hint.background.enabled);
		foreach (var (left, text, colour) in new[] { (45, "45s", hint.okColor), (25, "25s", hint.alertColor), (5, "5s", hint.dangerColor), (0, ":(", hint.deathColor) }) {
			ship.lifeSupport = left;
			play.Do("wait 0.05");
			Assert.Equal(text, hint.text.text);
			Assert.Equal(colour, hint.text.color);
			Assert.True(hint.background.enabled);
		}
		Assert.Contains("hint \"Ship 2\" :(", play.Do("print"));
		play.world.mission.lifeSupportDanger = 0;
		play.Do("wait 0.05");
		Assert.False(hint.text.enabled);
	}

	[Fact]
	public void AClickTogglesADoorOnAFixedShipAndOpeningToSpaceNeedsADoubleClick() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var door = play.At(1, 0).connections[Direction.Right];
		// x = 7.5 is the right edge of station cell (1,0), and the trailing 2 is the click count.
		// With the door open to space, the station's pool still reads 9999 after a tick.
		play.Do("click 7.5 0 2");
		Assert.True(door.isOpen);
		Assert.Equal(1, station.spaceConnections);
		play.Do("wait 1.1");
		Assert.Equal(9999, station.lifeSupport);
		play.Do("click 7.5 0 2");
		Assert.False(door.isOpen);
		Assert.Equal(0, station.spaceConnections);
		play.Do("click 7.5 0");
		Assert.False(door.isOpen);

		var ship = play.Ship(-8, 0, Direction.Right);
		// A single click on a free ship's airlock leaves it shut. Once the ship is placed at
		// (-2,0) the airlock opens by itself, and double clicks switch the life-support source
		// between the ship and the station.
		play.Do("wait 0.1", "click -37.5 0");
		Assert.False(ship.rooms[0].connections[Direction.Right].isOpen);
		ship.SetGridPos(new Vector2(-2, 0));
		play.Do("wait 1.1");
		Assert.True(ship.rooms[0].connections[Direction.Right].isOpen);
		play.Do("click -10 1 2");
		Assert.False(ship.rooms[0].connections[Direction.Right].isOpen);
		Assert.Same(ship, ship.lifeSupportSource);
		play.Do("click -10 1 2");
		Assert.True(ship.rooms[0].connections[Direction.Right].isOpen);
		Assert.Same(station, ship.lifeSupportSource);
	}
}
