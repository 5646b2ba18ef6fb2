// The example doing the engine's part: it builds in code the scene that Unity would load, with every
// public field that the game's scripts read wired. Placeholders stand for art and sound.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects the game's scripts expect, wiring each public field they read. The
/// holder and canvas fields are set at the start of Build and used by the helpers, so the helpers
/// only work during or after Build.
/// </summary>
public static class Scene {
	/// <summary>
	/// Inactive parent of the templates, so they never wake. The templates are active themselves,
	/// so a copy made by Engine.Copy, which has no parent, comes out active.
	/// </summary>
	static Transform holder;
	static Transform canvas;

	static GameObject Make(string name, Transform parent, params Type[] types) {
		var go = new GameObject(name, types);
		// Passing false keeps the local position, rotation and scale, so a child starts at its
		// parent's origin.
		go.transform.SetParent(parent, false);
		return go;
	}

	static T Get<T>(GameObject go) {
		return go.GetComponent<T>();
	}

	static Text MakeText(string name, Transform parent) {
		return Get<Text>(Make(name, parent, typeof(RectTransform), typeof(Text)));
	}

	static BoxCollider2D Box(GameObject go, float w, float h, float x = 0, float y = 0) {
		var box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(w, h);
		box.offset = new Vector2(x, y);
		return box;
	}

	/// <summary>Builds the scene and returns its World.</summary>
	public static World Build() {
		// The holder is deactivated before anything is placed under it.
		holder = new GameObject("Prefabs").transform;
		holder.gameObject.SetActive(false);
		// No Awake runs while this builds: Engine.Load holds back waking until build returns. So
		// the order of wiring below does not matter to the scripts.
		var world = new GameObject("World").AddComponent<World>();
		var canvasObject = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		canvas = canvasObject.transform;
		world.mainCanvas = Get<Canvas>(canvasObject);
		world.roomRoot = new GameObject("Rooms");
		world.shipPointerRoot = Make("ShipPointers", canvas, typeof(RectTransform));
		world.lifeHintRoot = Make("LifeHints", canvas, typeof(RectTransform));

		var arrow = Make("MoveArrow", holder, typeof(MoveArrow), typeof(SpriteRenderer));
		var moveArrow = Get<MoveArrow>(arrow);
		moveArrow.spriteRenderer = Get<SpriteRenderer>(arrow);
		moveArrow.straightSprite = new Sprite { name = "straight" };
		moveArrow.cornerSprite = new Sprite { name = "corner" };
		moveArrow.tboneSprite = new Sprite { name = "tbone" };
		moveArrow.lboneSprite = new Sprite { name = "lbone" };
		moveArrow.allSprite = new Sprite { name = "all" };
		// Two trigger steps, 0.5 units square, sit at x 1.25 and 3.75 along the arrow (1.25 + 2.5
		// * i). They are added to the path in that order.
		for (int i = 0; i < 2; i++) {
			var step = Make("Step " + i, arrow.transform, typeof(MoveArrowTrigger));
			step.transform.localPosition = new Vector3(1.25f + 2.5f * i, 0);
			var trigger = Get<MoveArrowTrigger>(step);
			trigger.moveArrow = moveArrow;
			trigger.trigger = Box(step, 0.5f, 0.5f);
			trigger.trigger.isTrigger = true;
			moveArrow.path.Add(trigger.trigger);
		}

		var room = Make("Room", holder, typeof(Room), typeof(SpriteRenderer));
		// A 5 by 5 trigger. Contacts with it give trigger messages rather than collision ones in
		// Engine.Touch.
		Box(room, 5, 5).isTrigger = true;
		Make("Audio", room.transform, typeof(AudioSource));
		Get<Room>(room).moveArrowPrefab = arrow;
		Get<Room>(room).warpSound = new AudioClip { name = "warp" };

		var line = Make("ConnectLine", holder, typeof(ConnectLine));
		var connectLine = Get<ConnectLine>(line);
		connectLine.lineRenderer = Get<LineRenderer>(Make("Line", line.transform, typeof(LineRenderer)));
		connectLine.beginSprite = Get<SpriteRenderer>(Make("Begin", line.transform, typeof(SpriteRenderer)));
		var end = Make("End", line.transform, typeof(SpriteRenderer));
		connectLine.endSprite = Get<SpriteRenderer>(end);
		// The end collider is a 1.5 square trigger and starts disabled.
		connectLine.colliderEnd = Box(end, 1.5f, 1.5f);
		connectLine.colliderEnd.isTrigger = true;
		connectLine.colliderEnd.enabled = false;
		connectLine.defaultColor = new Color(0.4f, 0.8f, 1, 0.6f);

		var ship = Make("Ship", holder, typeof(Ship), typeof(Rigidbody2D));
		// The ship is its own life support pool. Game.Print prints this pool's name beside the
		// ship's.
		Get<Ship>(ship).lifeSupportSource = Get<Ship>(ship);
		Get<Ship>(ship).connectPrefab = line;

		var airlock = Make("Airlock", holder, typeof(Airlock), typeof(SpriteRenderer), typeof(AudioSource));
		// A 1 by 2.5 box that is not a trigger, so a touch with another solid collider gives
		// collision messages.
		Box(airlock, 1, 2.5f);
		var lockComponent = Get<Airlock>(airlock);
		lockComponent.door = Make("Door", airlock.transform, typeof(SpriteRenderer));
		lockComponent.isOpen = false;
		lockComponent.openSound = new AudioClip { name = "open" };
		lockComponent.closeSound = new AudioClip { name = "close" };
		lockComponent.lockSound = new AudioClip { name = "lock" };
		lockComponent.upSprite = new Sprite { name = "airlock up" };
		var open = Make("OpenConnection", holder, typeof(Connection), typeof(SpriteRenderer));
		Get<Connection>(open).upSprite = new Sprite { name = "open up" };

		var pointer = Make("ShipPointer", holder, typeof(RectTransform), typeof(ShipPointer), typeof(Image));
		Get<ShipPointer>(pointer).image = Get<Image>(pointer);
		// Each pointer carries its own hint, built the same way as the stand-alone life hint
		// template.
		LifeHint(Make("Hint", pointer.transform, typeof(RectTransform)));
		var warp = Make("Warp", holder, typeof(ParticleWarp), typeof(ParticleSystem));
		Make("Spin", warp.transform, typeof(ShipWarp), typeof(SpriteRenderer));

		world.roundCornerPrefab = Corner("RoundCorner");
		world.straightCornerPrefab = Corner("StraightCorner");
		world.topCornerPrefab = Corner("TopCorner");
		world.sideCornerPrefab = Corner("SideCorner");
		world.noCornerPrefab = Corner("NoCorner");
		world.airlockPrefab = airlock;
		world.openConnectionPrefab = open;
		world.shipPrefab = ship;
		world.roomPrefab = room;
		// Alien and AlienAI share one build, and Cargo is an InteriorObject only. Self gets no
		// collider, so Game.Under never finds it.
		world.alienPrefab = Alien("Alien", typeof(Alien), true);
		world.alienAiPrefab = Alien("AlienAI", typeof(Alien), true);
		world.cargoPrefab = Alien("Cargo", typeof(InteriorObject), true);
		world.selfPrefab = Alien("Self", typeof(Alien), false);
		// Self is tinted grey-blue to set it apart.
		Get<SpriteRenderer>(world.selfPrefab).color = new Color(0.5f, 0.55f, 0.6f);
		world.pointerPrefab = pointer;
		world.warpPrefab = warp;
		world.lifeHintPrefab = LifeHint(Make("LifeHint", holder, typeof(RectTransform)));

		// The menu starts inactive; Print reports it through cameraControl.mainMenu.activeSelf.
		var menu = Make("MainMenu", canvas, typeof(RectTransform), typeof(MainMenu));
		menu.SetActive(false);
		var cameraObject = new GameObject("Main Camera", typeof(Camera), typeof(CameraControl));
		// Camera.main finds a camera by this tag, and Game.ScreenPoint relies on it.
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0, 0, -10);
		// An orthographic half-height of 30 world units, with the camera 10 units back on z.
		Get<Camera>(cameraObject).orthographicSize = 30;
		world.cameraControl = Get<CameraControl>(cameraObject);
		world.cameraControl.mainMenu = menu;
		var sky = new GameObject("Sky Camera", typeof(Camera), typeof(Skybox), typeof(SkyCamera));
		world.skyCamera = Get<SkyCamera>(sky);
		world.skyCamera.cam = Get<Camera>(sky);
		world.skyCamera.skybox = Get<Skybox>(sky);
		var scroll = Make("TestMouseScroll", canvas, typeof(RectTransform), typeof(TestMouseScroll), typeof(Text));
		Get<TestMouseScroll>(scroll).text = Get<Text>(scroll);

		// Four missions are built, each with an intro window. The party, collision and battle
		// missions also get end windows, a counter and ship generators under themselves.
		var start = Mission<StartMenuMission>(world, "StartIntro");
		start.firstIntroWindow = Window("StartFirstIntro", MissionWindowResult.StartMission);
		var party = Mission<PartyRescueMission>(world, "PartyIntro");
		party.endWindow = Window("PartyEnd", MissionWindowResult.RetryMission, MissionWindowResult.NextMission);
		// The party mission gets its own PartyShipCounter. Collision and battle each get a
		// separate SoulCounter from Souls.
		party.shipCounter = Counter<PartyShipCounter>((c, n, t) => { c.numberText = n; c.timeText = t; });
		party.shipGenerator = Make("RandomShipGenerator", party.transform, typeof(RandomShipGenerator)).GetComponent<RandomShipGenerator>();
		var collision = Mission<ShipCollisionMission>(world, "CollisionIntro");
		collision.endWindow = Window("CollisionEnd", MissionWindowResult.RetryMission, MissionWindowResult.NextMission);
		collision.endBadWindow = Window("CollisionEndBad", MissionWindowResult.RetryMission, MissionWindowResult.NextMission);
		collision.shipCounter = Souls();
		collision.shipGenerator = Make("RandomShipGenerator", collision.transform, typeof(RandomShipGenerator)).GetComponent<RandomShipGenerator>();
		var battle = Mission<BattleRescueMission>(world, "BattleIntro");
		battle.endWindow = Window("BattleEnd", MissionWindowResult.RetryMission, MissionWindowResult.NextMission);
		battle.endBadWindow = Window("BattleEndBad", MissionWindowResult.RetryMission, MissionWindowResult.NextMission);
		battle.shipCounter = Souls();
		battle.agavanShipGenerator = Make("AgavanShipGenerator", battle.transform, typeof(AgavanShipGenerator)).GetComponent<AgavanShipGenerator>();
		battle.truaianShipGenerator = Make("TruaianShipGenerator", battle.transform, typeof(TruaianShipGenerator)).GetComponent<TruaianShipGenerator>();
		return world;
	}

	/// <summary>
	/// Four boxes at the room's top-left corner. The full one, 1 square at (-2, 2), covers x -2.5
	/// to -1.5 and y 1.5 to 2.5. The both-open one is the outer 0.5 square of it. The left-open one
	/// is its top 1 by 0.5 strip, and the right-open one is its left 0.5 by 1 strip.
	/// </summary>
	static GameObject Corner(string name) {
		var go = Make(name, holder, typeof(Corner), typeof(SpriteRenderer));
		var corner = Get<Corner>(go);
		corner.fullCollider = Box(go, 1, 1, -2, 2);
		corner.bothOpenCollider = Box(go, 0.5f, 0.5f, -2.25f, 2.25f);
		corner.leftOpenCollider = Box(go, 1, 0.5f, -2, 2.25f);
		corner.rightOpenCollider = Box(go, 0.5f, 1, -2.25f, 2);
		return go;
	}

	static GameObject Alien(string name, Type type, bool collider) {
		var go = Make(name, holder, type, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(FrictionJoint2D));
		var body = Get<Rigidbody2D>(go);
		// Mass 0.5, drag 1 and no rotation. defaultLinearDrag copies the drag just set, so it is
		// 1.
		body.mass = 0.5f;
		body.drag = 1;
		body.freezeRotation = true;
		var thing = Get<InteriorObject>(go);
		thing.frictionJoint = Get<FrictionJoint2D>(go);
		thing.defaultLinearDrag = body.drag;
		Make("Light", go.transform, typeof(Light));
		if (collider) {
			Box(go, 1, 1);
		}
		// Only Alien objects get the dead colour; cargo has none.
		if (thing is Alien alien) {
			alien.deathColor = new Color(0.3f, 0.3f, 0.3f);
		}
		return go;
	}

	/// <summary>
	/// Adds the hint, its text and background to the given object, with colours for ok, alert,
	/// danger and death.
	/// </summary>
	static GameObject LifeHint(GameObject go) {
		var hint = go.AddComponent<LifeSupportHint>();
		hint.text = go.AddComponent<Text>();
		hint.background = go.AddComponent<Image>();
		hint.okColor = new Color(0.4f, 1, 0.4f);
		hint.alertColor = new Color(1, 0.72f, 0);
		hint.dangerColor = new Color(1, 0.2f, 0.2f);
		hint.deathColor = new Color(0.5f, 0.5f, 0.5f);
		return go;
	}

	static T Mission<T>(World world, string introName) where T : Mission {
		// The mission is named after its type and placed under the World. The intro is the only
		// window with no skip button, so the first mission cannot be skipped from it.
		var mission = Make(typeof(T).Name, world.transform, typeof(T)).GetComponent<T>();
		mission.skybox = new Material { name = "Stars" };
		mission.introWindow = introName == "StartIntro"
			? Window(introName, MissionWindowResult.StartMission)
			: Window(introName, MissionWindowResult.StartMission, MissionWindowResult.SkipMission);
		return mission;
	}

	/// <summary>
	/// One button per result, in the order given, each with a RightText child that Game.Label
	/// reads. The window starts inactive.
	/// </summary>
	static MissionWindow Window(string name, params MissionWindowResult[] results) {
		var window = Make(name, canvas, typeof(RectTransform), typeof(MissionWindow));
		foreach (var result in results) {
			var button = Make("Button", window.transform, typeof(RectTransform), typeof(MissionWindowButton));
			Get<MissionWindowButton>(button).result = result;
			MakeText("RightText", button.transform);
		}
		window.SetActive(false);
		return Get<MissionWindow>(window);
	}

	static T Counter<T>(Action<T, Text, Text> wire) where T : Component {
		var go = Make(typeof(T).Name, canvas, typeof(RectTransform), typeof(T));
		// Numbers is made before Time, which is the order Game.Print reads them in as texts[0] and
		// texts[1]. The counter starts inactive.
		wire(Get<T>(go), MakeText("Numbers", go.transform), MakeText("Time", go.transform));
		go.SetActive(false);
		return Get<T>(go);
	}

	static SoulCounter Souls() {
		// Each call builds a new counter, so no two missions share one.
		return Counter<SoulCounter>((c, n, t) => { c.numberText = n; c.timeText = t; });
	}
}
