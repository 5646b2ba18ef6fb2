/*
 * Tests that drive a `Play` harness with scripted commands such as hover, scroll, key, drag,
 * button, wait and print, then assert on camera zoom and pan, time scale, pause and slow time,
 * ship pointers, warp effects, the sky camera, editor keys and corner colliders. Each test builds
 * its own `Play` in a using declaration, so nothing carries over between tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ViewTests {
	[Fact]
	public void WheelAndKeysZoomTowardThePointerWithinLimits() {
		using var play = new Play().Station();
		var cam = Camera.main;
		// With the pointer at x 30, scrolling out one step raises the size from 30 to 31 and moves
		// the camera x to -1, away from the pointer; scrolling back in moves x back above -1.
		play.Do("hover 30 0", "scroll -1");
		Assert.Equal(31, cam.orthographicSize);
		Assert.Equal(-1, cam.transform.position.x, 3);
		play.Do("scroll 1");
		Assert.Equal(30, cam.orthographicSize);
		Assert.True(cam.transform.position.x > -1);
		// Holding F for one second leaves zoomLevel at 1, and the camera keeps z at -10.
		play.Do("key F 1");
		Assert.Equal(1, play.world.cameraControl.zoomLevel);
		Assert.Equal(-10, cam.transform.position.z);
		// Holding R for a second reaches size 50; a further scroll out changes neither size nor
		// position, so 50 acts as the upper limit.
		play.Do("key R 1");
		Assert.Equal(50, cam.orthographicSize);
		var at = cam.transform.position;
		play.Do("scroll -1");
		Assert.Equal(50, cam.orthographicSize);
		Assert.Equal(at, cam.transform.position);
	}

	[Fact]
	public void KeysAndTheRightButtonPanTheCameraEvenInSlowTime() {
		using var play = new Play().Station();
		var cam = play.world.cameraControl.transform;
		// Half a second of W pans y to about 15. The same half second of LeftArrow in slow time
		// still pans about 15, so panning is not scaled down by the 0.1 time scale.
		play.Do("key W 0.5");
		Assert.Equal(15, cam.position.y, 0);
		play.Do("key Space", "key LeftArrow 0.5");
		Assert.True(play.world.inSlowTime);
		Assert.Equal(-15, cam.position.x, 0);
		// Dragging right from (0,0) to (10,5) moves the camera by (-10,-5), opposite to the drag:
		// x goes from -15 to -25 and y from 15 to 10.
		play.Do("rightdrag 0 0 10 5");
		Assert.Equal(-25, cam.position.x, 1);
		Assert.Equal(10, cam.position.y, 0);
	}

	[Fact]
	public void EscapeShowsTheMenuThatPausesTheWorldUntilHidden() {
		using var play = new Play().Party();
		var mission = play.world.mission;
		Assert.Contains("menu yes", play.Do("key Escape", "print"));
		Assert.True(play.world.isPaused);
		Assert.Equal(0, Time.timeScale);
		float time = mission.currentTime;
		// While paused, neither waiting nor holding W advances mission time or moves the camera.
		play.Do("wait 1", "key W 0.5");
		Assert.Equal(time, mission.currentTime);
		Assert.Equal(0, play.world.cameraControl.transform.position.y);
		Assert.Contains("menu no", play.Do("key Escape", "print"));
		Assert.False(play.world.isPaused);
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void SpaceTogglesSlowTimeButNotWhilePausedAndMissionTimeKeepsRealTime() {
		using var play = new Play().Party();
		var mission = play.world.mission;
		play.Do("key Space");
		Assert.Equal(0.1f, Time.timeScale);
		// Over one real second, mission time gains about 1 while Time.time gains only about 0.1 at
		// a scale of 0.1.
		float time = mission.currentTime, world = Time.time;
		play.Do("wait 1");
		Assert.Equal(1, mission.currentTime - time, 1);
		Assert.Equal(0.1f, Time.time - world, 2);
		// Space pressed while the menu is open does not clear slow time, so closing the menu
		// brings the scale back to 0.1.
		play.Do("key Escape", "key Space");
		Assert.Equal(0, Time.timeScale);
		Assert.True(play.world.inSlowTime);
		play.Do("key Escape");
		Assert.Equal(0.1f, Time.timeScale);
		play.Do("key Space");
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void AMissionChangeInSlowTimeGoesBackToNormalSpeed() {
		using var play = new Play();
		// Slow time is turned on before the mission is started again. After 5 seconds the print
		// shows scale 1 with no pause and no slow time.
		play.Do("wait 3", "button Start mission", "key Space", "button Start mission", "button Start mission", "wait 5");
		Assert.Contains("scale 1 paused no slow no", play.Do("print"));
		Assert.InRange(play.world.mission.currentTime, 4, 5);
	}

	[Fact]
	public void BestTimesAreReadPerMissionName() {
		using var play = new Play();
		// The key is "BestTime." plus the mission type name. It is set before the wait so a later
		// frame reads it, and a mission with no stored key reads 0.
		PlayerPrefs.SetFloat("BestTime.ShipCollisionMission", 42);
		play.Do("wait 0.1");
		Assert.Equal(42, play.world.missions.OfType<ShipCollisionMission>().Single().bestTime);
		Assert.Equal(0, play.world.missions.OfType<PartyRescueMission>().Single().bestTime);
	}

	[Fact]
	public void PointersShowShipsOutOfViewInTheirColour() {
		using var play = new Play().Station();
		var station = play.world.sanctuaryStation;
		var ship = play.Ship(-30, 0, Direction.Right);
		ship.SetColor(Color.red);
		play.Do("wait 0.05");
		Assert.True(ship.pointer.image.enabled);
		Assert.Equal(Color.red, ship.pointer.image.color);
		Assert.Same(ship, ship.pointer.hint.ship);
		Assert.True(ship.pointer.hint.gameObject.activeSelf);
		Assert.Equal(new Vector3(15, 360), ship.pointer.transform.position);
		Assert.False(station.pointer.image.enabled);
		// Only the off-view ship is printed with a pointer; the station, which is in view, is not.
		Assert.Equal(new[] { "pointer \"Ship 2\"" }, play.Do("print").Split('\n').Where(l => l.StartsWith("pointer")));
		ship.SetGridPos(new Vector2(-8, 0), false);
		play.world.cameraControl.SetPosition(new Vector2(500, 0));
		play.Do("wait 0.05");
		Assert.True(station.pointer.image.enabled);
		// A fixed ship shows neither a pointer nor a hint, even after the camera moves away from
		// it.
		ship.SetFixed(true);
		play.world.cameraControl.SetPosition(new Vector2(-500, 0));
		play.Do("wait 0.05");
		Assert.False(ship.pointer.image.enabled);
		Assert.False(ship.pointer.hint.gameObject.activeSelf);
		play.world.cameraControl.SetPosition(Vector2.zero);
		play.Do("wait 0.05");
		Assert.False(station.pointer.image.enabled);
	}

	[Fact]
	public void WarpEffectsGrowFadeAndGo() {
		using var play = new Play().Station();
		var warp = Object.Instantiate(play.world.warpPrefab);
		var spin = warp.GetComponentInChildren<ShipWarp>();
		var particles = warp.GetComponent<ParticleSystem>();
		play.Do("wait 0.5");
		// `spin == null` relies on Unity's equality for destroyed objects. The spin is destroyed
		// by about 1.05 s, particles stop by 1.55 s and the root is gone by 4.05 s.
		Assert.True(spin.transform.localScale.x > 2);
		Assert.Equal(0.5f, spin.GetComponent<SpriteRenderer>().color.a, 1);
		play.Do("wait 0.55");
		Assert.True(spin == null);
		Assert.True(particles.isPlaying);
		play.Do("wait 0.5");
		Assert.False(particles.isPlaying);
		Assert.True(warp);
		play.Do("wait 2.5");
		Assert.False(warp);
	}

	[Fact]
	public void TheSkyCameraMovesToItsTargetAtItsSpeedInRealTime() {
		using var play = new Play();
		var sky = play.world.skyCamera;
		// Space turns on slow time first. The field of view then changes by 40 per real second,
		// reaching 139 after one second, stopping at 100 without overshoot and later rising to
		// 120.
		play.Do("wait 3", "key Space");
		sky.targetFov = 100;
		sky.changeSpeed = 40;
		play.Do("wait 1");
		Assert.Equal(139, sky.cam.fieldOfView, 0);
		play.Do("wait 1.5");
		Assert.Equal(100, sky.cam.fieldOfView);
		sky.targetFov = 120;
		play.Do("wait 1");
		Assert.Equal(120, sky.cam.fieldOfView);
	}

	[Fact]
	public void EditorKeysOverARoomAddCargoAndAliens() {
		// The loop runs once without and once with the editor flag. Only editor mode adds one
		// non-alien object and one alien to the hovered room, and souls grow by one.
		for (int editor = 0; editor < 2; editor++) {
			using var play = new Play(1, editor == 1).Station();
			int souls = play.world.souls.Count;
			play.Do("hover -5 5", "key C", "key V");
			var objects = play.At(-1, 1).objects;
			Assert.Equal(editor, objects.Count(o => !(o is Alien)));
			Assert.Equal(editor, objects.Count(o => o is Alien));
			Assert.Equal(souls + editor, play.world.souls.Count);
		}
	}

	[Fact]
	public void TheScrollTestShowsTheWheelReadings() {
		using var play = new Play();
		play.Do("scroll -2");
		Assert.Equal("-0.2\n(0.0, -2.0)\n-0.2", play.One<TestMouseScroll>().text.text);
	}

	[Fact]
	public void CornersUseTheColliderOfTheirOpenSides() {
		using var play = new Play().Station();
		// Inverting corner-to-position into position-to-corner throws if two corners share a
		// position.
		var corners = play.At(-1, 1).corners.ToDictionary(c => c.Value, c => c.Key);
		Assert.True(corners[CornerPos.TopLeft].bothOpenCollider.enabled);
		Assert.True(corners[CornerPos.TopRight].leftOpenCollider.enabled);
		Assert.True(corners[CornerPos.BottomRight].fullCollider.enabled);
		Assert.True(corners[CornerPos.BottomLeft].rightOpenCollider.enabled);
		foreach (var corner in corners.Values) {
			var colliders = new[] { corner.fullCollider, corner.bothOpenCollider, corner.leftOpenCollider, corner.rightOpenCollider };
			// Each corner must have exactly one of its four colliders enabled.
			Assert.Single(colliders, c => c.enabled);
		}
	}
}
