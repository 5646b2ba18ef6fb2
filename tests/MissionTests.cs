/*
 * Drives the menus and missions with wait and button commands and reads the state back through
 * print. Missions run from the start menu through PartyRescueMission, ShipCollisionMission and
 * BattleRescueMission, and then wrap around. The tests check each mission's goals, its end
 * windows, best times kept in PlayerPrefs, and the counter texts.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests {
	[Fact]
	public void StartZoomsTheSkyThenShowsTheFirstIntroThenTheMenu() {
		using var play = new Play();
		var sky = play.world.skyCamera;
		// One second in, the sky is partway through its zoom and no window is up yet. By three
		// seconds it aims at a field of view of 160, and the first intro appears.
		play.Do("wait 1");
		Assert.InRange(sky.cam.fieldOfView, 100, 120);
		Assert.DoesNotContain("window", play.Do("print"));
		play.Do("wait 2");
		Assert.Equal(160, sky.targetFov);
		Assert.Equal(0.25f, sky.changeSpeed);
		Assert.Same(play.world.mission.skybox, sky.skybox.material);
		Assert.Contains("window StartFirstIntro: [Start mission]", play.Do("print"));
		play.Do("button Start mission");
		Assert.Contains("window StartIntro: [Start mission]", play.Do("print"));
		play.Do("button Start mission");
		Assert.Contains("mission 2 PartyRescueMission", play.Do("print"));
	}

	[Fact]
	public void QuitInTheStartMenuEndsTheGame() {
		using var play = new Play();
		play.Do("wait 3");
		Assert.False(play.game.quit);
		play.Do("quit");
		Assert.True(play.game.quit);
	}

	[Fact]
	public void IntroStartsOrSkipsAndTheLastMissionWrapsWithoutTheFirstIntro() {
		using var play = new Play();
		// The first Start answers the first intro and the second answers StartIntro. Skipping the
		// party intro then leads to the collision intro, which offers both buttons.
		play.Do("wait 3", "button Start mission", "button Start mission", "button Skip mission");
		Assert.Contains("window CollisionIntro: [Start mission] [Skip mission]", play.Do("print"));
		// Skipping the last two missions wraps to mission 1, whose StartIntro now shows without
		// the first intro.
		play.Do("button Skip mission", "button Skip mission", "wait 3");
		Assert.Equal(1, play.world.missionNr);
		var shown = play.Do("print");
		Assert.Contains("window StartIntro", shown);
		Assert.DoesNotContain("StartFirstIntro", shown);
		play.Do("button Start mission", "button Start mission", "wait 1");
		Assert.True(play.world.mission is PartyRescueMission && play.world.mission.started);
		Assert.NotNull(play.world.sanctuaryStation);
	}

	/// <summary>
	/// Fixes arriving ships until there are three, checking that at most one is free at a time. It
	/// then waits 12 seconds without fixing, which leaves three ships free, and fixes ships again
	/// until the end window opens with 11 ships.
	/// </summary>
	static void FinishParty(Play play) {
		var mission = (PartyRescueMission)play.world.mission;
		var ships = play.world.ships;
		play.Until(() => {
			Assert.InRange(ships.Count(s => !s.isFixed), 0, 1);
			return ships.Count >= 3;
		}, fixShips: true);
		play.Do("wait 12");
		Assert.Equal(3, ships.Count(s => !s.isFixed));
		play.Until(() => mission.endWindow.IsActive(), fixShips: true);
		Assert.Equal(11, ships.Count);
	}

	[Fact]
	public void PartyEndsWhenElevenShipsAreFixedAndRetryOrNextFollow() {
		using var play = new Play().Party();
		var mission = (PartyRescueMission)play.world.mission;
		Assert.True(mission.shipCounter.IsActive());
		Assert.Equal(9, play.world.sanctuaryStation.rooms.Count);
		Assert.Equal(0, mission.lifeSupportDanger);
		FinishParty(play);
		Assert.True(play.world.isPaused);
		Assert.False(mission.started);
		Assert.Equal(mission.currentTime, mission.bestTime);
		float best = mission.bestTime;
		// The best time is saved under a key built from the mission's type name.
		Assert.Equal(best, PlayerPrefs.GetFloat("BestTime.PartyRescueMission"));
		Assert.Contains("window PartyEnd: [Retry mission] [Next mission]", play.Do("print"));

		// Retry restarts the same mission without showing its intro again, and a second run keeps
		// the lower of the two times.
		play.Do("button Retry mission", "wait 0.1");
		Assert.DoesNotContain("PartyIntro", play.Do("print"));
		play.Do("wait 2");
		Assert.Same(mission, play.world.mission);
		Assert.True(mission.started);
		Assert.False(play.world.isPaused);
		FinishParty(play);
		Assert.Equal(System.Math.Min(best, mission.currentTime), mission.bestTime);
		play.Do("button Next mission");
		Assert.IsType<ShipCollisionMission>(play.world.mission);
	}

	[Fact]
	public void CollisionEndsBadAtFifteenLostAndWellAtHundredFiftySaved() {
		using var play = new Play();
		play.Do("wait 3", "button Start mission", "button Start mission", "button Skip mission", "button Start mission");
		var mission = (ShipCollisionMission)play.world.mission;
		play.Until(() => play.world.ships.Count >= 4, fixShips: true);
		play.Do("wait 0.1");
		Assert.Equal(150, mission.shipCounter.goalSavedSouls);
		Assert.Equal(15, mission.shipCounter.lostSoulsMax);
		Assert.Equal(0.5f, mission.lifeSupportDanger);
		// Fifteen souls dying on the station reach the loss limit. The bad end window opens and no
		// best time is recorded.
		for (int i = 0; i < 15; i++) {
			play.Soul(play.At(1, 1)).GetDamage(3);
		}
		play.Do("wait 0.1");
		Assert.True(mission.endBadWindow.IsActive());
		Assert.False(mission.endWindow.IsActive());
		Assert.Equal(0, mission.bestTime);

		play.Do("button Retry mission", "wait 2");
		Assert.Same(mission, play.world.mission);
		play.Until(() => play.world.ships.Count >= 4, fixShips: true);
		// i % 3 - 1 spreads the 150 souls over cells -1, 0 and 1 of row 1, which meets the save
		// goal.
		for (int i = 0; i < 150; i++) {
			play.Soul(play.At(i % 3 - 1, 1));
		}
		play.Do("wait 0.1");
		Assert.True(mission.endWindow.IsActive());
		Assert.NotEqual(0, mission.bestTime);
		play.Do("button Next mission");
		Assert.IsType<BattleRescueMission>(play.world.mission);
	}

	[Fact]
	public void BattleBringsBothRacesInBalanceAsMortalEnemies() {
		using var play = new Play();
		play.Do("wait 3", "button Start mission", "button Start mission", "button Skip mission", "button Skip mission", "button Start mission");
		var mission = (BattleRescueMission)play.world.mission;
		play.Until(() => play.world.ships.Count >= 9, fixShips: true);
		Assert.Equal(125, mission.shipCounter.goalSavedSouls);
		Assert.Equal(20, mission.shipCounter.lostSoulsMax);
		Assert.NotEmpty(mission.agavanShips);
		Assert.NotEmpty(mission.truaianShips);
		// The two races differ by at most two ships. Every ship carries its race's generator and
		// colour range, with red high and blue low, while green is low for agavan and high for
		// truaian.
		Assert.InRange(mission.agavanShips.Count - mission.truaianShips.Count, -2, 2);
		foreach (var ship in mission.agavanShips.Concat(mission.truaianShips)) {
			bool agavan = mission.agavanShips.Contains(ship);
			Assert.Same(agavan ? mission.agavanShipGenerator : (ShipGenerator)mission.truaianShipGenerator, ship.shipGenerator);
			Assert.InRange(ship.color.r, 0.8f, 1);
			Assert.InRange(ship.color.g, agavan ? 0 : 0.8f, agavan ? 0.1f : 1);
			Assert.InRange(ship.color.b, 0, 0.1f);
			// Hull corners ignore the open and side pieces: agavan hulls are all round, truaian
			// hulls all straight, and every alien aboard hunts the other race.
			var hull = ship.rooms.SelectMany(r => r.corners.Keys).Select(c => c.name).Where(n => n != "NoCorner" && n != "SideCorner" && n != "TopCorner");
			Assert.All(hull, n => Assert.Equal(agavan ? "RoundCorner" : "StraightCorner", n));
			foreach (var alien in ship.objects.OfType<Alien>()) {
				var enemy = alien.GetComponent<MortalEnemy>();
				Assert.Same(agavan ? mission.truaianShipGenerator : (ShipGenerator)mission.agavanShipGenerator, enemy.mortalEnemyGenerator);
			}
		}
	}

	[Fact]
	public void WindowButtonsAreLabelledByResultAndAClickRecordsItAndHides() {
		using var play = new Play();
		play.Do("wait 3", "button Start mission", "button Start mission");
		var intro = play.world.mission.introWindow;
		var labels = intro.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text);
		Assert.Equal(new[] { "[Start mission]", "[Skip mission]" }, labels);
		// Clicking the second button records SkipMission and hides the window.
		intro.GetComponentsInChildren<MissionWindowButton>()[1].OnClick();
		Assert.Equal(MissionWindowResult.SkipMission, intro.result);
		Assert.False(intro.IsActive());
	}

	[Fact]
	public void CountersShowSoulsAgainstGoalsAndTimesAgainstTheBest() {
		using var play = new Play();
		play.Do("wait 3", "button Start mission", "button Start mission", "button Skip mission");
		var mission = play.world.mission;
		mission.inNeedSouls = 4;
		mission.savedSouls = 150;
		mission.lostSouls = 12;
		mission.currentTime = 65.5f;
		play.Do("wait 0.1");
		// print escapes newlines as \n. The text lists souls in need, saved against the goal and
		// lost against the limit, then the current time, with 65.5 s shown as 1:05 and ? while no
		// best time exists.
		Assert.Contains("counter SoulCounter: 4\\n<color=#00ff00>150</color> / 150\\n<color=#ffffff>12</color> / 20 | 1:05\\n?", play.Do("print"));
		var counter = ((ShipCollisionMission)mission).shipCounter;
		mission.savedSouls = 149;
		mission.lostSouls = 15;
		mission.bestTime = 65.5f;
		play.Do("wait 0.1");
		// 149 saved falls short of the goal and loses the goal mark, and 15 lost takes another
		// colour code. A current time equal to the best is marked.
		Assert.Equal("4\n<color=#ffffff>149</color> / 150\n<color=#FFB800>15</color> / 20", counter.numberText.text);
		Assert.Equal("<color=#FBFF00>1:05</color>\n1:05", counter.timeText.text);
		mission.lostSouls = 20;
		mission.bestTime = 61;
		play.Do("wait 0.1");
		// Twenty lost takes the last colour code. The 61 s best is below the current time, so the
		// current time goes unmarked and the best reads 1:01.
		Assert.EndsWith("<color=#D00000>20</color> / 20", counter.numberText.text);
		Assert.Equal("1:05\n1:01", counter.timeText.text);
	}

	[Fact]
	public void PartyCounterShowsActiveShipsAndTheRestWithoutTheStation() {
		using var play = new Play().Party();
		var counter = ((PartyRescueMission)play.world.mission).shipCounter;
		Assert.Equal("0\n0", counter.numberText.text);
		play.Until(() => play.world.ships.Count >= 4, fixShips: true);
		play.Do("wait 0.1");
		var ships = play.world.ships;
		int active = ships.Count(s => !s.isFixed);
		// The counter shows the free ships, then the fixed ships other than the station.
		Assert.Equal(active + "\n" + (ships.Count - active - 1), counter.numberText.text);
	}
}
