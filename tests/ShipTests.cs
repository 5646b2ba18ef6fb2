/*
 * Checks ship naming and how ships join, split and move. Covered are generated ships, docking by
 * drag, queued moves, refused drags and undocking. Ships come from Play.Ship or the mission
 * generator. The tests steer them with click and drag commands, then read grid positions, room
 * locks, shared bodies and the life-support source.
 */
using EnumExtension;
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
		// a sits at (-2,0) with airlocks facing the station, b above and c below. FindLocks joins
		// all three, and after a tick they share the station's pool.
		var a = play.Ship(-2, 0, Direction.Right, Direction.Up, Direction.Down);
		var b = play.Ship(-2, 1, Direction.Down);
		var c = play.Ship(-2, -1, Direction.Up);
		play.Do("wait 0.1");
		a.rooms[0].FindLocks();
		play.Do("wait 1.5");
		Assert.All(new[] { a, b, c }, s => Assert.Same(station, s.lifeSupportSource));
		// b has no airlock on its right, so station room (-1,1) gets no lock on that side.
		Assert.False(play.At(-1, 1).roomLocks.ContainsKey(Direction.Left));

		// x = -7.5 is the edge between cells -2 and -1, so this click shuts a's airlock to the
		// station. a then feeds b and c, and c leaves the station's set.
		play.Do("click -7.5 0");
		Assert.Same(a, b.lifeSupportSource);
		Assert.Same(a, c.lifeSupportSource);
		Assert.Equal(new[] { a, b, c }.ToHashSet(), a.lifeSupportShips);
		Assert.DoesNotContain(c, station.lifeSupportShips);
	}
}

public class ShipMoveTests {
	/// <summary>
	/// True when that side holds a connection that is not an airlock.
	/// </summary>
	static bool Open(Room room, Direction side) {
		return room.connections.TryGetValue(side, out var c) && !(c is Airlock);
	}

	[Fact]
	public void GeneratedShipsAreWholeColouredPlacedAndProvisioned() {
		using var play = new Play().Party();
		var mission = play.world.mission;
		var ships = Enumerable.Range(0, 5).Select(i => mission.GenerateShip()).ToList();
		var warps = UnityEngine.Object.FindObjectsOfType<ParticleWarp>();
		Assert.All(ships, s => Assert.Contains(warps, w => w.transform.position == s.transform.position));
		foreach (var ship in ships) {
			Assert.All(new[] { ship.color.r, ship.color.g, ship.color.b }, c => Assert.InRange(c, 0.2f, 1.4f));
			Assert.Contains(ship.rooms, r => r.connections.Values.Any(c => c is Airlock));
			Assert.DoesNotContain(play.world.ships, o => o != ship && o.GetBounds().Intersects(ship.GetBounds()));
			// Each room gives 600 units of capacity, and a new ship starts full.
			Assert.Equal(ship.rooms.Count * 600, ship.lifeSupportMax);
			Assert.Equal(ship.lifeSupportMax, ship.lifeSupport);
			Assert.All(ship.objects.OfType<Alien>(), a => Assert.Contains(a, play.world.souls));
			foreach (var room in ship.rooms) {
				foreach (var c in room.connections.Values.Where(c => !(c is Airlock))) {
					Assert.Same(ship, c.toRoom.ship);
				}
				Assert.Equal(ship.color, room.GetComponent<SpriteRenderer>().color);
				Assert.Equal(4, room.corners.Count);
				// A corner whose two sides both lead on inside the ship has no hull piece, and a
				// corner with both sides closed has a round or straight one.
				foreach (var corner in room.corners) {
					bool left = Open(room, corner.Value.LeftDirection()), right = Open(room, corner.Value.RightDirection());
					if (left && right) {
						Assert.Equal("NoCorner", corner.Key.name);
					} else if (!left && !right) {
						Assert.Contains(corner.Key.name, new[] { "RoundCorner", "StraightCorner" });
					}
				}
			}
		}
		Assert.Contains(ships, s => s.rooms.Count > 1);
		mission.lifeSupportDanger = 1;
		var risky = mission.GenerateShip();
		int souls = risky.objects.Count(o => o is Alien);
		// With full danger, a new ship carries 30 to 60 units of life support per soul.
		Assert.InRange(risky.lifeSupport, souls * 30, souls * 60);
	}

	[Fact]
	public void ClickingTheCommandRoomMakesAShipAndAnyRoomCancelsItsMovesAndArrow() {
		using var play = new Play().Party();
		int count = play.world.ships.Count;
		play.Do("click 0 0");
		Assert.Equal(count + 1, play.world.ships.Count);
		var ship = play.world.ships.Last();
		var at = ship.rooms[0].transform.position;
		play.Do($"drag {at.x} {at.y} {at.x + 20} {at.y}");
		Assert.Single(ship.targetPositions);
		// A click two units above the room's centre cancels its queued moves and lines.
		play.Do($"click {ship.rooms[0].transform.position.x} {ship.rooms[0].transform.position.y + 2}");
		Assert.Empty(ship.targetPositions);
		Assert.Empty(ship.connectLines);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<ConnectLine>());
		play.At(-1, 1).SetMoveArrow(Direction.Right);
		play.Do("click -5 6");
		Assert.False(play.At(-1, 1).moveArrow.gameObject.activeSelf);
	}

	[Fact]
	public void ADraggedShipFliesToTheCellAndDocksWithTheStation() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var ship = play.Ship(-4, 1, Direction.Right, Direction.Up);
		var alien = play.Soul(ship.rooms[0]);
		play.world.mission.StartTime();
		play.Do("wait 0.1");
		Assert.Equal(1, play.world.mission.inNeedSouls);
		// The ship's room starts at (-20,5). The drag ends at (-10.8,1.2), which rounds to cell
		// (-2,0), so the line ends at (-10,0).
		play.Do("drag -20 5 -17 3 -10.8 1.2");
		Assert.Single(ship.targetPositions);
		Assert.Equal(new Vector3(-10, 0), ship.connectLines[0].endPos);
		Assert.True(ship.connectLines[0].colliderEnd.enabled);
		play.Until(() => ship.rootShip == station, seconds: 20);
		var room = ship.rooms[0];
		Assert.Equal(new Vector2(-2, 0), room.GetPos());
		Assert.Same(play.At(-1, 0), room.roomLocks[Direction.Right]);
		Assert.False(room.roomLocks.ContainsKey(Direction.Up));
		Assert.True(ship.isFixed);
		Assert.Same(station.body, ship.body);
		Assert.Same(station.transform, ship.transform.parent);
		Assert.Equal(Ship.ControlState.Controlled, ship.controlState);
		Assert.Empty(ship.connectLines);
		// The airlock stays shut on docking and opens after about a second, which also counts the
		// soul as saved.
		Assert.False(room.connections[Direction.Right].isOpen);
		play.Do("wait 1.1");
		Assert.True(room.connections[Direction.Right].isOpen);
		Assert.True(play.At(-1, 0).connections[Direction.Left].isOpen);
		Assert.Same(station, ship.lifeSupportSource);
		Assert.Equal(1, play.world.mission.savedSouls);
		Assert.Equal(0, play.world.mission.inNeedSouls);
	}

	[Fact]
	public void ADragFromAQueuedLineReplacesTheMovesAfterIt() {
		using var play = new Play().Station();
		var ship = play.Ship(-8, 0, Direction.Right);
		// From (-40,0) the ship queues moves to (-40,20) and then (-30,20).
		play.Do("drag -40 0 -40 20", "drag -40 20 -30 20");
		Assert.Equal(2, ship.targetPositions.Count);
		var first = ship.connectLines[0];
		// Dragging again from the end of the first line keeps that line and replaces the later
		// move with (-40,30).
		play.Do("drag -40 20 -40 30");
		Assert.Equal(2, ship.targetPositions.Count);
		Assert.Equal(new Vector3(-40, 30), ship.targetPositions[1]);
		Assert.Same(first, ship.connectLines[0]);
		play.Until(() => ship.targetPositions.Count == 1, seconds: 20);
		Assert.Same(ship.sourceRoom.transform, ship.connectLines[0].startTrans);
		Assert.True(ship.connectLines[0].beginSprite.enabled);
		// Once the first target is reached, the old line is destroyed, so Unity's object truth
		// test is false for it.
		Assert.False(first);
	}

	[Fact]
	public void DragsOntoAFixedShipFromTheStationOrFromAnOpenFixedShipAreRefused() {
		using var play = new Play().Station();
		var ship = play.Ship(-8, 0, Direction.Right);
		// Neither a drag onto a station room nor one starting on the station queues anything.
		play.Do("drag -40 0 -5 5", "drag 0 0 -20 -20");
		Assert.Empty(ship.targetPositions);
		Assert.Empty(play.world.sanctuaryStation.targetPositions);
		ship.SetGridPos(new Vector2(-2, 0));
		play.Do("wait 1.1", "drag -10 0 -10 -20");
		Assert.True(ship.isFixed);
		Assert.Empty(ship.targetPositions);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<ConnectLine>());
	}

	[Fact]
	public void AMoveGivenToAClosedDockedShipSealsAndUndocksIt() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var ship = play.Ship(-2, 0, Direction.Right);
		// A second room at (-3,0) is added to the same ship before it docks.
		play.world.MakeRoom(null, ship).SetPos(-3, 0, false);
		ship.rooms[0].FindLocks();
		play.Do("wait 1.1");
		Assert.Same(station, ship.lifeSupportSource);
		((Airlock)ship.rooms[0].connections[Direction.Right]).SetDoor(false);
		Assert.Same(ship, ship.lifeSupportSource);
		// With its airlock shut, the docked ship is dragged one cell left. It seals the station's
		// door, leaves the station's grid and body, and gets a body of its own.
		play.Do("drag -10 0 -15 0");
		Assert.False(play.At(-1, 0).connections[Direction.Left].isOpen);
		Assert.False(ship.isFixed);
		Assert.Same(ship, ship.rootShip);
		Assert.Empty(ship.connectedToShips);
		Assert.DoesNotContain(ship, station.subShips);
		Assert.NotSame(station.body, ship.body);
		Assert.Equal(2000, ship.body.mass);
		Assert.Null(play.world.GetFixedRoom(new Vector2(-2, 0)));
		Assert.NotNull(play.At(-1, 0));
		Assert.Single(ship.targetPositions);
		play.Until(() => !ship.HasTarget(), seconds: 20);
		// The room dragged from cell -2 ends in cell -3.
		Assert.Equal(new Vector2(-3, 0), ship.rooms[0].GetPos());
	}
}
