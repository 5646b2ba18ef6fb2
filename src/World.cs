/*
 * Holds the prefabs and live lists for a game and builds ships, rooms, airlocks, aliens and cargo
 * from them. Awake publishes the instance in inst, which other scripts read for shared state such
 * as isPaused. Start gathers child missions, resets the lists and scene roots through Clear, then
 * runs the first mission as a coroutine; NextMission ends the current one and moves to the next.
 * The pause and slow time flags both feed SetTimeScale. Static helpers convert between world units
 * and grid cells.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// All the prefabs and data model objects need to create a playing World.
/// Some convenience methods for creating and configuring them.
/// </summary>
public class World : MonoBehaviour {
	
	/// <summary>
	/// World units per grid cell; grid position (2, -1) lies at world (10, -5).
	/// </summary>
	public const float GRIDSIZE = 5;

	public static World inst;

	public GameObject wallPrefab;
	public GameObject roundCornerPrefab;
	public GameObject straightCornerPrefab;
	public GameObject topCornerPrefab;
	public GameObject sideCornerPrefab;
	public GameObject noCornerPrefab;
	public GameObject airlockPrefab;
	public GameObject openConnectionPrefab;
	public GameObject shipPrefab;
	public GameObject roomPrefab;
	public GameObject alienPrefab;
	public GameObject alienAiPrefab;
	public GameObject cargoPrefab;
	public GameObject selfPrefab;
	public GameObject pointerPrefab;
	public GameObject warpPrefab;

	public GameObject roomRoot;
	public GameObject shipPointerRoot;

	public Canvas mainCanvas;

	public GameObject lifeHintPrefab;
	public GameObject lifeHintRoot;

	public SkyCamera skyCamera;
	public CameraControl cameraControl;
	
	/// <summary>
	/// Listed in the enum's own order, so an index here equals the Direction's int value.
	/// </summary>
	public static List<Direction> directions = new List<Direction>(){
		Direction.Right, 
		Direction.Down, 
		Direction.Left, 
		Direction.Up
	};

	// ships in game
	public List<Mission> missions = new List<Mission>();
	public List<Ship> ships = new List<Ship>();
	public List<Alien> souls = new List<Alien>();
	public Dictionary<Vector2, Room> fixedRooms = new Dictionary<Vector2, Room>();

	public int missionNr;
	public Mission mission;

	public bool inSlowTime = false;
	public bool isPaused = false;
	public bool isDebugging = false;

	public Ship sanctuaryStation;
	public Room mainRoom;
	public Alien selfAvatar;

	public Coroutine currentMissionCoroutine;

	public void Awake() {
		inst = this;
	}
	
	// Use this for initialization
	public void Start () {
		// Missions run in the order they are returned here.
		missions.AddRange(GetComponentsInChildren<Mission>());
		isDebugging = Application.isEditor;
		Clear();
		NextMission();
	}

	public void NextMission() {
		
		if (mission != null) {
			mission.End();
		}
		if (currentMissionCoroutine != null) {
			StopCoroutine(currentMissionCoroutine);
		}
			
		missionNr++;

		// Wraps after the last mission: with 3 missions, 3 becomes 4 and then 1, so missions[0]
		// runs again. With no missions the check below fails and nothing starts.
		if (missionNr > missions.Count) {
			missionNr = 1;
		}
		if (missions.Count >= missionNr) {
			mission = missions[missionNr-1];
			currentMissionCoroutine = StartCoroutine(mission.Run());
		}
	}

	public void Clear() {
		// Missions are not cleared, so a reset keeps the mission list and the current number.
		ships.Clear();
		souls.Clear();
		fixedRooms.Clear();
		selfAvatar = null;
		sanctuaryStation = null;
		mainRoom = null;
		
		inSlowTime = false;
		// Clears slow time only; a set pause flag still gives a time scale of 0.
		SetTimeScale();

		// Destroy takes effect at the end of the frame, so old ships and pointers stay in the
		// scene until then although the lists are already empty.
		foreach (Transform child in roomRoot.transform) {
			Destroy(child.gameObject);
		}
		
		foreach (Transform child in shipPointerRoot.transform) {
			Destroy(child.gameObject);
		}
	}

	public void MakeBase() {
		// Builds a 3 by 3 block of rooms at positions -1 to 1 on each axis; the centre room gets
		// airlocks on all four sides and the others on their outward sides.
		var ship = MakeShip("Base");
		sanctuaryStation = ship;
		ship.controlState = Ship.ControlState.Controlled;

		// Build classic room with airlocks
		var cmdRoom = MakeRoom(roundCornerPrefab, ship);
		cmdRoom.SetPos(0, 0);
		cmdRoom.AddNewCorners(noCornerPrefab, noCornerPrefab, noCornerPrefab, noCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Up);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Down);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Left);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Right);
		// Self avatar
		selfAvatar = Instantiate(selfPrefab).GetComponent<Alien>();
		// Kinematic, so physics forces do not move the avatar.
		selfAvatar.GetComponent<Rigidbody2D>().isKinematic = true;
		cmdRoom.AddAlien(selfAvatar);
		selfAvatar.transform.SetParent(cmdRoom.transform);
		mainRoom = cmdRoom;
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(-1, 1);
		cmdRoom.AddNewCorners(roundCornerPrefab, sideCornerPrefab, noCornerPrefab, topCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Up);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Left);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(0, 1);
		cmdRoom.AddNewCorners(topCornerPrefab, sideCornerPrefab, noCornerPrefab, noCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Up);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(1, 1);
		cmdRoom.AddNewCorners(topCornerPrefab, roundCornerPrefab, sideCornerPrefab, noCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Up);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Right);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(1, 0);
		cmdRoom.AddNewCorners(noCornerPrefab, topCornerPrefab, sideCornerPrefab, noCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Right);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(1, -1);
		cmdRoom.AddNewCorners(noCornerPrefab, topCornerPrefab, roundCornerPrefab, sideCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Right);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Down);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(0, -1);
		cmdRoom.AddNewCorners(noCornerPrefab, noCornerPrefab, topCornerPrefab, sideCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Down);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(-1, -1);
		cmdRoom.AddNewCorners(sideCornerPrefab, noCornerPrefab, topCornerPrefab, roundCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Left);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Down);
		
		cmdRoom = MakeRoom(null, ship);
		cmdRoom.SetPos(-1, 0);
		cmdRoom.AddNewCorners(sideCornerPrefab, noCornerPrefab, noCornerPrefab, topCornerPrefab);
		cmdRoom.AddConnection(MakeAirlock(), Direction.Left);
		
		mainRoom.FindLocks();
		
		// configure ship
		sanctuaryStation.MakeOpen();
		sanctuaryStation.SetFixed(true);
		
		// close open connections not blocked
		foreach (var conn in mainRoom.connections.Values) {
			if (conn is Airlock) {
				(conn as Airlock).CloseDoor();
			}
		}

		// get color
		var color = selfAvatar.GetComponent<SpriteRenderer>().color;
		// Multiplying a Color scales alpha as well, so alpha is reset to 1; a channel of 0.5
		// becomes 0.8.
		color *= 1.6f;
		color.a = 1;

		sanctuaryStation.SetColor(color);
		foreach (var r in ship.GetComponentsInChildren<Room>()) {
			r.SetColor(color);
		}
		sanctuaryStation.lifeSupportMax = 10000;
		sanctuaryStation.lifeSupport = 10000;
		sanctuaryStation.lifeSupportGen = 100;
		
		
		// warp flash
		Instantiate(warpPrefab).transform.position = mainRoom.transform.position;
		// Requires an AudioSource on the centre room or one of its children.
		mainRoom.GetComponentInChildren<AudioSource>().PlayOneShot(mainRoom.warpSound);
	}
	
	public Room MakeRoom(GameObject cornerPrefab, Ship ship = null) {

		if (ship == null) {
			// Without a ship, a new one is named from the count before it is added: with 2 ships
			// it is Ship 3.
			ship = MakeShip("Ship " + (ships.Count + 1));
		}
		
		var room = Instantiate(roomPrefab).GetComponent<Room>();
		ship.AddRoom(room);
		
		// A null cornerPrefab leaves the room without corners so the caller can add mixed ones, as
		// MakeBase does with AddNewCorners.
		if (cornerPrefab != null) {
			room.AddCornerInst(cornerPrefab, CornerPos.TopLeft);
			room.AddCornerInst(cornerPrefab, CornerPos.TopRight);
			room.AddCornerInst(cornerPrefab, CornerPos.BottomLeft);
			room.AddCornerInst(cornerPrefab, CornerPos.BottomRight);
		}
		
		return room;
	}

	public Connection MakeOpenConnection() {
		return Instantiate(openConnectionPrefab).GetComponent<Connection>();
	}
	
	public Airlock MakeAirlock() {
		return Instantiate(airlockPrefab).GetComponent<Airlock>();
	}

	public Ship MakeShip(string name) {
		var ship = Instantiate(shipPrefab).GetComponent<Ship>();
		ship.name = name;
		// Ships sit under roomRoot, so Clear destroys them along with their rooms.
		ship.transform.parent = roomRoot.transform;
		ships.Add(ship);
		
		var shipPointer = Instantiate(pointerPrefab).GetComponent<ShipPointer>();
		shipPointer.ship = ship;
		shipPointer.transform.SetParent(shipPointerRoot.transform);
		ship.pointer = shipPointer;
		
		return ship;
	}

	/// <summary>
	/// Create an AI that runs around
	/// </summary>
	public Alien MakeAlien(Color c, GameObject prefab = null, float size = 0.8f) {
		if (prefab == null) {
			prefab = alienPrefab;
		}
		var alien = Instantiate(prefab).GetComponent<Alien>();
		alien.SetColor(c);
		alien.transform.localScale = Vector3.one * size;
		// Aliens are recorded in souls; cargo from MakeCargo is not kept in any list.
		souls.Add(alien);
		
		return alien;
	}
	
	/// <summary>
	/// Create an object, inline with the others
	/// </summary>
	public InteriorObject MakeCargo(Color c, GameObject prefab = null, float size = 0.8f) {
		if (prefab == null) {
			prefab = cargoPrefab;
		}
		var cargo = Instantiate(prefab).GetComponent<InteriorObject>();
		cargo.SetColor(c);
		cargo.transform.localScale = Vector3.one * size;
		
		return cargo;
	}

	public LifeSupportHint MakeLifeSecondsLeft(Ship s) {
		var lifeHint = Instantiate(lifeHintPrefab).GetComponent<LifeSupportHint>();
		lifeHint.transform.SetParent(lifeHintRoot.transform);
		
		lifeHint.ship = s;
		// A null ship gives a hint with no room; otherwise the ship needs at least one room.
		lifeHint.room = s != null ? s.rooms[0] : null;
		
		return lifeHint;
	}
	
	/// <summary>
	/// The mean of three uniform draws stays in range but clusters near the middle, a rough bell
	/// curve.
	/// </summary>
	public static float NormalDist(float min, float max) {
		return (Random.Range (min, max) + Random.Range (min, max) + Random.Range (min, max)) / 3;
	}

	public static int NormalDist(int min, int max) {
		// Unity's integer Random.Range excludes max, so each draw is min to max-1; for 0 and 10
		// the rounded mean falls in 0 to 9.
		return Mathf.RoundToInt((Random.Range(min, max) + Random.Range (min, max) + Random.Range (min, max)) / 3f);
	}

	// Coordinate conversions
	
	public static Vector3 WorldSnapToGrid(Vector3 worldPos) {
		// Rounds each axis to the nearest cell and drops z: x of 7 gives 1.4, rounds to 1 and maps
		// back to 5, while 8 maps to 10.
		return new Vector3(
			Mathf.RoundToInt(worldPos.x / GRIDSIZE) * GRIDSIZE,
			Mathf.RoundToInt(worldPos.y / GRIDSIZE) * GRIDSIZE
		);
	}
	
	public static Vector2 WorldToGridNearest(Vector3 worldPos) {
		return new Vector2(
			Mathf.RoundToInt(worldPos.x / GRIDSIZE),
			Mathf.RoundToInt(worldPos.y / GRIDSIZE)
		);
	}
	
	public static Vector3 GridToWorld(Vector2 gridPos) {
		return gridPos * GRIDSIZE;
	}
	
	public Room GetFixedRoom(Vector3 worldPos) {
		// Divides without rounding, so world (12, 5) becomes (2.4, 1); only positions on exact
		// multiples of GRIDSIZE give whole grid keys.
		return GetFixedRoom((Vector2)(worldPos / GRIDSIZE));
	}
	
	public Room GetFixedRoom(Vector2 gridPos) {
		Room room = null;
		inst.fixedRooms.TryGetValue(gridPos, out room);
		return room;
	}
	
	// Update is called once per frame
	public void Update () {
		
		// Space is ignored while paused, so slow time cannot be toggled during a pause.
		if (Input.GetKeyUp(KeyCode.Space) && !isPaused) {
			ToggleSlowTime();
		}
	}
	
	public void ToggleSlowTime() {
		inSlowTime = !inSlowTime;
		SetTimeScale();
	}

	public void SetTimeScale() {
		// Pause wins over slow time: paused gives 0, slow time 0.1, otherwise 1.
		if (isPaused) {
			Time.timeScale = 0;
		} else if (inSlowTime) {
			Time.timeScale = 0.1f;
		} else {
			Time.timeScale = 1;
		}
	}

	public void TogglePause() {
		isPaused = !isPaused;
		SetTimeScale();
	}
	
	
}
