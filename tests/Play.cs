using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game on the example's scene with a fixed seed, its preferences in a file of its own.</summary>
public class Play : IDisposable {
	public Game game;
	readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid());

	public Play(int seed = 1, bool editor = false) {
		PlayerPrefs.path = prefs;
		game = new Game(seed, editor);
	}

	public World world { get { return game.world; } }

	public string Do(params string[] lines) {
		return string.Concat(lines.Select(game.Run));
	}

	/// <summary>Through the start menu into PartyRescueMission, with the station built.</summary>
	public Play Party() {
		Do("wait 3", "button Start mission", "button Start mission", "button Start mission", "wait 1");
		Assert.True(world.mission is PartyRescueMission && world.mission.started);
		return this;
	}

	/// <summary>The station alone, built in the start menu, where nothing else arrives.</summary>
	public Play Station() {
		Do("wait 0.1");
		world.MakeBase();
		Do("wait 0.1");
		return this;
	}

	/// <summary>A new one-room ship at the grid cell, with airlocks on the given sides.</summary>
	public Ship Ship(int x, int y, params Direction[] airlocks) {
		var room = world.MakeRoom(world.straightCornerPrefab);
		room.SetPos(x, y, false);
		foreach (var side in airlocks) {
			room.AddConnection(world.MakeAirlock(), side);
		}
		return room.ship;
	}

	public T One<T>() where T : UnityEngine.Object {
		return UnityEngine.Object.FindObjectsOfType<T>().First();
	}

	/// <summary>The station's room at the grid cell.</summary>
	public Room At(int x, int y) {
		return world.GetFixedRoom(new Vector2(x, y));
	}

	public Alien Soul(Room room) {
		var alien = world.MakeAlien(Color.white);
		room.AddAlien(alien);
		return alien;
	}

	/// <summary>Runs the game until done holds, fixing arriving ships in place where asked.</summary>
	public void Until(Func<bool> done, bool fixShips = false, float seconds = 90) {
		for (float t = 0; !done(); t += 0.25f) {
			Assert.True(t < seconds, "not done in time");
			if (fixShips) {
				world.ships.Where(s => !s.isFixed).ToList().ForEach(s => s.SetFixed(true));
			}
			Do("wait 0.25");
		}
	}

	public void Dispose() {
		File.Delete(prefs);
		Assert.Empty(Engine.errors);
	}
}
