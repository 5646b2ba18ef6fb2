/*
 * Runs a ship built from rooms: its physics body, docking into trees of ships, a shared
 * life-support pool, and drag-ordered movement. Docking uses connectedToShips plus
 * rootShip/subShips; a merged tree shares the root's Rigidbody2D. Life support uses
 * lifeSupportConnections plus lifeSupportSource/lifeSupportShips; the source ship keeps the summed
 * totals and runs the one-second tick in Update. Drag handlers build ConnectLine paths and queue
 * waypoints through SetTarget. FixedUpdate thrusts toward the first waypoint, and CompleteMove
 * pops it once the ship is inside lockInDistance. Many methods first forward to the root or source
 * ship, then edit other ships' fields directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Ship : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
    /// <summary>
    /// DockShip copies Controlled onto a Neutral partner; it leaves Uncontrolled ships unchanged.
    /// </summary>
    public enum ControlState {
        Neutral,
        Uncontrolled,
        Controlled
    }

    /// <summary>
    /// Drain per open space connection per tick. With two connections the source loses 200 a tick,
    /// which is twice the default lifeSupportMax.
    /// </summary>
    const int LIFESUPPORT_DRAIN_SPEED = 100;

    public List<Room> rooms = new List<Room>();
    public Color color = Color.white;

    public bool isFixed = false;

    public List<InteriorObject> objects = new List<InteriorObject>();

    /// <summary>
    /// When a ship is its own source, its lifeSupport, lifeSupportGen, lifeSupportMax and
    /// spaceConnections hold the sums for every ship in its lifeSupportShips. Other members keep
    /// only their own gen, max and space values here.
    /// </summary>
    public Ship lifeSupportSource;
    public HashSet<Ship> lifeSupportShips = new HashSet<Ship>();
    /// <summary>
    /// Number of live links to each neighbouring ship. An entry is removed when its count falls to
    /// zero, so a key being present means the two ships are linked.
    /// </summary>
    public Dictionary<Ship, int> lifeSupportConnections = new Dictionary<Ship, int>();
    /// <summary>
    /// Openings to space; each one drains LIFESUPPORT_DRAIN_SPEED per tick from the pool.
    /// </summary>
    public int spaceConnections = 0;
    public int lifeSupportMax = 100;
    public int lifeSupport = 100;
    public int lifeSupportAlienCount = 0;
    public int lifeSupportGen = 0;

    public List<ConnectLine> connectLines = new List<ConnectLine>();
    public List<Vector3> targetPositions = new List<Vector3>();
    public float maxThrustPerMass = 100;
    public float lockInDistance = 0.2f;
    public float arrivalSlowDownTime = 1.25f;
    public float desiredLockVelocity = 2f;
    public float maxVelocity = 20f;
    public float overShootKickInTime = 4;
    public float overShootMaxMultiplier = 10;
    public float overShootCorrectionMaxThrustMultiplier = 2.5f;

    /// <summary>
    /// Time.time of the last life-support tick.
    /// </summary>
    public float lastSecond;

    public ShipPointer pointer;

    public LifeSupportHint permaHint;

    /// <summary>
    /// Filled on root ships. SetRootShip and UndockShip move the entries so the root holds the
    /// whole tree in one level.
    /// </summary>
    public HashSet<Ship> subShips = new HashSet<Ship>();

    /// <summary>
    /// Direct docking neighbours. DockShip and UndockShip add and remove both directions, so the
    /// relation stays symmetric.
    /// </summary>
    public HashSet<Ship> connectedToShips = new HashSet<Ship>();

    public bool isHovered;

    public Room draggingRoom;
    public ConnectLine draggingFromConnect;
    public ConnectLine draggingConnect;
    public Room draggingPrevRoom;
    public GameObject connectPrefab;

    public Room sourceRoom;
    public ControlState controlState = ControlState.Neutral;

    public Rigidbody2D body;

    public Ship rootShip;

    public ShipGenerator shipGenerator;

    /// <summary>
    /// rootShip defaults to the ship itself, so every ship starts as the root of its own tree. The
    /// integer Random.Range excludes its upper bound, so names run from 1 to 999.
    /// </summary>
    public void Awake() {
        if(body == null) {
            body = GetComponent<Rigidbody2D>();
        }
        if(rootShip == null) {
            rootShip = this;
        }
        name = "Ship " + Random.Range(1, 1000);
    }

    public float GetLifeSupportDensity() {
        return lifeSupport / rooms.Count;
    }

    public void Update() {
        // The source lists itself, so the alien loop below also charges its own aliens.
        if(!lifeSupportShips.Contains(this)) {
            lifeSupportShips.Add(this);
        }

        // Ticks at most once a second and only on a source ship. Example: gen 2, lifeSupport 5,
        // three live aliens gives 5+2=7, then one point per alien leaves 4.
        if((Time.time - lastSecond) > 1 && lifeSupportSource == this) {
            lifeSupport += lifeSupportGen;
            int count = 0;
            foreach(Ship s in lifeSupportShips) {
                // Once the pool is empty, each ship has at most one alien take 1 damage per tick.
                // After that its other aliens are neither charged nor damaged, but they are still
                // counted if alive.
                int doToOne = 0;
                foreach(InteriorObject o in s.objects.Where(x => x is Alien)) {
                    Alien alien = o as Alien;
                    if(alien == null) {
                        continue;
                    }
                    if(doToOne < 1 && alien.isAlive) {
                        if(lifeSupport > 0) {
                            lifeSupport--;
                        } else {
                            alien.GetDamage(1, "life-support");
                            doToOne++;
                        }
                    }
                    if(alien.isAlive) {
                        count++;
                    }
                }
            }
            // LifeSupportSecondsLeft reads this count as the alien part of the drain.
            lifeSupportAlienCount = count;
            lastSecond = Time.time;
            // Space drain comes after the aliens, then the clamp keeps the pool in [0,
            // lifeSupportMax]. Example: one connection, pool 150, max 300 leaves 50.
            if(spaceConnections > 0) {
                lifeSupport -= spaceConnections * LIFESUPPORT_DRAIN_SPEED;
            }
            lifeSupport = Mathf.Clamp(lifeSupport, 0, lifeSupportMax);

        }
        // A value of -1 means the pool is not draining. The hint is made once, when 99 or fewer
        // seconds remain, and permaHint keeps it.
        float time = LifeSupportSecondsLeft();
        if(permaHint == null && time <= 99 && time != -1) {
            permaHint = World.inst.MakeLifeSecondsLeft(this);
        }
        // Only the main ship's light reacts. It moves 10 units a second toward 2 while hovered and
        // toward 0 otherwise.
        if(World.inst.mainRoom == this) {
            Light light = GetComponentInChildren<Light>();
            if(isHovered && light.intensity < 2) {
                light.intensity += Time.deltaTime * 10;
            }
            if(!isHovered && light.intensity > 0) {
                light.intensity -= Time.deltaTime * 10;
            }
        }
    }

    /// <summary>
    /// Clamps the change so the pool stays in [0, lifeSupportMax] and returns the amount actually
    /// applied. Example: pool 90, max 100, change +25 applies and returns 10. It acts on this
    /// ship's own fields, not on its source.
    /// </summary>
    public int ChangeLifeSupport(int change) {
        int diff = Mathf.Clamp(change, -lifeSupport, lifeSupportMax - lifeSupport);
        lifeSupport += diff;
        return diff;
    }

    /// <summary>
    /// Merges the pool that ship belongs to into this ship's pool. It returns false if ship is
    /// already pooled here. Otherwise it forwards to this ship's source and redirects to ship's
    /// source so whole pools merge. The sanctuary station stays the source because the call is
    /// reversed when ship is the station.
    /// </summary>
    public bool AddLifeSupportShip(Ship ship) {
        if(lifeSupportSource.lifeSupportShips.Contains(ship)) {
            return false;
        }
        if(lifeSupportSource != this) {
            return lifeSupportSource.AddLifeSupportShip(ship);
        }
        if(ship.lifeSupportSource != ship) {
            return AddLifeSupportShip(ship.lifeSupportSource);
        }

        if(ship == World.inst.sanctuaryStation) {
            return ship.AddLifeSupportShip(this);
        }

        // The absorbed source's totals move onto this source, so both pools' values add up here.
        lifeSupport += ship.lifeSupport;
        lifeSupportGen += ship.lifeSupportGen;
        lifeSupportMax += ship.lifeSupportMax;
        spaceConnections += ship.spaceConnections;
        lifeSupportShips.Add(ship);
        lifeSupportShips.UnionWith(ship.lifeSupportShips);
        ship.lifeSupportSource = this;
        // Each other member's contribution is taken back out of the absorbed source. Its fields
        // then hold only its own values, which RemoveLifeSupportShip later subtracts per ship.
        // Example: own gen 1 plus a member with gen 2 was 3, and ends at 1. Its lifeSupport is
        // zeroed because the amount now sits in this source.
        foreach(Ship s in ship.lifeSupportShips) {
            s.lifeSupportSource = this;
            ship.lifeSupport = 0;
            if(ship != s) {
                ship.lifeSupportGen -= s.lifeSupportGen;
                ship.lifeSupportMax -= s.lifeSupportMax;
                ship.spaceConnections -= s.spaceConnections;
            }
        }
        // The absorbed ship stops being a source, so its member list is emptied.
        ship.lifeSupportShips.Clear();

        return true;
    }

    /// <summary>
    /// Splits off the ships that can no longer reach the source through lifeSupportConnections.
    /// Calls made on a non-source ship are forwarded to the source.
    /// </summary>
    public bool RemoveLifeSupportShip(Ship ship) {
        if(lifeSupportSource != this && ship == lifeSupportSource) {
            return ship.RemoveLifeSupportShip(this);
        }
        if(lifeSupportSource != this) {
            // If ship can still be reached from the source, this ship's side is the part that
            // broke away, so this ship is removed instead of ship.
            return lifeSupportSource.RemoveLifeSupportShip(lifeSupportSource.IsLifeSupportConnectedTo(ship) ? this : ship);
        }
        // Nothing changes when ship is outside this pool or is still linked to the source by some
        // path.
        if(!lifeSupportShips.Contains(ship) || IsLifeSupportConnectedTo(ship)) {
            return false;
        }

        // splitOff is every ship reachable from ship. The first member in set order becomes the
        // new source.
        HashSet<Ship> splitOff = ship.GetLifeSupportConnectedShips();
        Ship newSource = splitOff.First();
        float splitOffRooms = splitOff.Sum(x => x.rooms.Count);
        float totalRooms = lifeSupportShips.Sum(x => x.rooms.Count);
        float remainingRooms = totalRooms - splitOffRooms;

        // The pool is shared by room count: floor for the split part, ceiling for the rest.
        // Example: pool 10, 2 of 6 rooms splitting gives floor(3.33)=3 and ceil(6.67)=7, so the
        // total of 10 is kept.
        newSource.lifeSupport = Mathf.FloorToInt(lifeSupport * (splitOffRooms / totalRooms));
        lifeSupport = Mathf.CeilToInt(lifeSupport * (remainingRooms / totalRooms));
        // Each member's own gen, max and space values leave this source's totals. They are added
        // to newSource, except newSource's own values, which its fields already hold.
        foreach(Ship s in splitOff) {
            s.lifeSupportSource = newSource;
            lifeSupportGen -= s.lifeSupportGen;
            lifeSupportMax -= s.lifeSupportMax;
            spaceConnections -= s.spaceConnections;
            if(s != newSource) {
                newSource.lifeSupportGen += s.lifeSupportGen;
                newSource.lifeSupportMax += s.lifeSupportMax;
                newSource.spaceConnections += s.spaceConnections;
            }
        }
        lifeSupportShips.ExceptWith(splitOff);
        // The new source's list is rebuilt to be exactly the split-off ships.
        newSource.lifeSupportShips.Clear();
        newSource.lifeSupportShips.UnionWith(splitOff);
        return true;
    }

    /// <summary>
    /// Uses the source's totals: drain per tick is live aliens plus 100 per space connection, and
    /// -1 means generation covers the drain. The division is integer division. Example: pool 50, 3
    /// aliens, gen 1 gives 50/2 = 25.
    /// </summary>
    public float LifeSupportSecondsLeft() {
        int drain = lifeSupportSource.lifeSupportAlienCount + lifeSupportSource.spaceConnections * LIFESUPPORT_DRAIN_SPEED;
        if(drain <= lifeSupportSource.lifeSupportGen) {
            return -1;
        }
        return lifeSupportSource.lifeSupport / (drain - lifeSupportSource.lifeSupportGen);
    }

    /// <summary>
    /// The first room sets the ship's position so the transform sits on a room. Each room adds 1000
    /// to the mass, the same rate UndockShip uses when it recomputes mass.
    /// </summary>
    public void AddRoom(Room r) {
        if(rooms.Count == 0) {
            transform.position = r.transform.position;
        }
        rooms.Add(r);
        r.transform.parent = transform;
        r.ship = this;
        r.SetColor(color);
        body.mass += 1000f;
    }

    public void SetColor(Color c) {
        color = c;
        foreach(Room r in rooms) {
            r.SetColor(c);
        }
    }

    /// <summary>
    /// Applies kinematic state to the whole tree through subShips and clears move arrows when the
    /// ship is unfixed. World.inst.fixedRooms changes only when the flag actually flips. A grid
    /// entry is removed only while it still points to this room, so another room at that cell is
    /// kept.
    /// </summary>
    public void SetFixed(bool isFixed) {
        bool diff = this.isFixed != isFixed;
        this.isFixed = isFixed;
        body.isKinematic = isFixed;
        foreach(Ship s in subShips) {
            s.SetFixed(isFixed);
        }
        if(!isFixed) {
            foreach(Room r in rooms) {
                r.SetMoveArrow(Direction.None);
            }
        }
        if(diff) {
            foreach(Room r in rooms) {
                if(isFixed) {
                    World.inst.fixedRooms[r.GetPos()] = r;
                } else if(World.inst.fixedRooms.ContainsKey(r.GetPos()) && World.inst.fixedRooms[r.GetPos()] == r) {
                    World.inst.fixedRooms.Remove(r.GetPos());
                }
            }
        }
    }

    /// <summary>
    /// Needs at least one room. Each room counts as a GRIDSIZE square around its position.
    /// </summary>
    public Bounds GetBounds() {
        Bounds roomBounds = new Bounds(rooms[0].transform.position, new Vector3(World.GRIDSIZE, World.GRIDSIZE, 1));
        foreach(Room r in rooms) {
            roomBounds.Encapsulate(new Bounds(r.transform.position, new Vector3(World.GRIDSIZE, World.GRIDSIZE, 1)));
        }
        return roomBounds;
    }

    public void SetGridPos(Vector2 gridPos, bool doLock = true) {
        rooms[0].SetPos(gridPos, doLock);
    }

    /// <summary>
    /// Makes s's tree root the root of this ship's tree. Calls are forwarded to this ship's root
    /// and s is resolved to its root first; the same root returns at once. The old root then
    /// destroys its own body, shares s's body, and repoints its objects' friction joints.
    /// </summary>
    public Ship SetRootShip(Ship s) {
        if(rootShip != this) {
            return rootShip.SetRootShip(s);
        }
        if(s.rootShip != s) {
            return rootShip.SetRootShip(s.rootShip);
        }
        if(s == this) {
            return this;
        }

        rootShip = s;
        s.subShips.Add(this);
        transform.SetParent(s.transform);
        Destroy(body);
        body = s.body;
        objects.ForEach(x => x.frictionJoint.connectedBody = body);

        // Subships move under s as well, and the list is cleared because only the root keeps one.
        foreach(Ship sub in subShips) {
            if(s == sub) {
                continue;
            }
            sub.rootShip = s;
            s.subShips.Add(sub);
            sub.transform.SetParent(s.transform);
            sub.body = s.body;
            sub.objects.ForEach(x => x.frictionJoint.connectedBody = body);
        }
        subShips.Clear();

        return this;
    }

    /// <summary>
    /// Records the link both ways and copies Controlled onto a Neutral partner. The two trees merge
    /// only when their roots differ.
    /// </summary>
    public bool DockShip(Ship s) {
        s.connectedToShips.Add(this);
        connectedToShips.Add(s);
        if(s.controlState == ControlState.Controlled && controlState == ControlState.Neutral) {
            this.controlState = ControlState.Controlled;
        } else if(controlState == ControlState.Controlled && s.controlState == ControlState.Neutral) {
            s.controlState = ControlState.Controlled;
        }

        if(rootShip == s.rootShip) {
            return true;
        }

        
        // The call is reversed so the sanctuary station's tree absorbs this ship's tree and keeps
        // its root.
        if(s.rootShip == World.inst.sanctuaryStation) {
            return s.DockShip(this);
        }

        // The other tree's root gives up its body and joins this tree. If either tree was fixed,
        // the merged tree becomes fixed.
        Ship bigRoot = s.rootShip;
        Destroy(bigRoot.body);
        bigRoot.SetRootShip(rootShip);
        if(bigRoot.isFixed || rootShip.isFixed) {
            rootShip.SetFixed(true);
        }

        return true;
    }

    /// <summary>
    /// Depth-first collection of subships into the given set. Roots normally hold a flat list, so
    /// this is usually one level.
    /// </summary>
    public HashSet<Ship> GetAllSubShips(HashSet<Ship> ships = null) {
        if(ships == null) {
            ships = new HashSet<Ship>();
        }
        foreach(Ship sub in subShips) {
            ships.Add(sub);
            sub.GetAllSubShips(ships);
        }
        return ships;
    }

    /// <summary>
    /// Removes the link and disconnects every room connection leading into s. If this ship then
    /// cannot reach its root, it becomes a new root: it gets its own body, adopts every ship still
    /// reachable from it, sets mass at 1000 per room, and is unfixed. Otherwise, if s lost its path
    /// to its own root, the call is repeated from s's side with lookAtConnected false, which stops
    /// it from bouncing back.
    /// </summary>
    public void UndockShip(Ship s, bool lookAtConnected = true) {
        connectedToShips.Remove(s);
        s.connectedToShips.Remove(this);

        foreach(Room r in rooms) {
            foreach(Connection c in r.connections.Values.Where(x => x.toRoom != null && x.toRoom.ship == s)) {
                c.Disconnect();
            }
        }

        if(!IsConnectedTo(rootShip)) {
            // size of root ship just decreased

            rootShip.subShips.Remove(this);
            rootShip = this;
            AddOwnBody();
            // Links were already removed above, so this covers only the part that split off.
            List<Ship> connectedShips = GetConnectedShips().ToList();
            connectedShips.Remove(this);

            objects.ForEach(x => x.frictionJoint.connectedBody = body);

            connectedShips.ForEach(x => {
                x.rootShip.subShips.Remove(x);
                x.rootShip = this;
                // Adopted ships drop their own lists because only the new root keeps subShips.
                x.subShips.Clear();
                subShips.Add(x);
                x.transform.SetParent(transform);
                x.body = body;
                x.objects.ForEach(o => o.frictionJoint.connectedBody = body);
            });

            // Example: two adopted ships with 2 rooms each plus 2 own rooms gives (4+2)*1000 =
            // 6000.
            body.mass = (connectedShips.Sum(x => x.rooms.Count) + rooms.Count) * 1000;

            transform.SetParent(World.inst.roomRoot.transform);
            SetFixed(false);
        } else if(lookAtConnected && !s.IsConnectedTo(s.rootShip)) {
            s.UndockShip(this, false);
        }
    }

    /// <summary>
    /// Depth-first walk over docking links. The set stops cycles, and the result includes this
    /// ship.
    /// </summary>
    public HashSet<Ship> GetConnectedShips(HashSet<Ship> ships = null) {
        if(ships == null) {
            ships = new HashSet<Ship>();
        }
        if(ships.Contains(this)) {
            return ships;
        }
        ships.Add(this);
        foreach(Ship s in connectedToShips) {
            s.GetConnectedShips(ships);
        }
        return ships;
    }

    /// <summary>
    /// Depth-first reachability over docking links. searched stops the walk from revisiting ships
    /// in a cycle.
    /// </summary>
    public bool IsConnectedTo(Ship s, HashSet<Ship> searched = null) {
        if(this == s || connectedToShips.Contains(s)) {
            return true;
        }
        if(searched == null) {
            searched = new HashSet<Ship>();
        }
        searched.Add(this);
        foreach(Ship ship in connectedToShips) {
            if(!searched.Contains(ship) && ship.IsConnectedTo(s, searched)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null otherShip means an opening to space. The count changes on this ship and also on its
    /// source, so the pooled total keeps pace, and the return is this ship's own count. For a ship,
    /// the call is mirrored once onto otherShip with doLifeSupport true, and only that mirrored
    /// call merges or splits pools. Both maps are updated before RemoveLifeSupportShip runs its
    /// reachability check.
    /// </summary>
    public int ChangeLifeSupportConnection(Ship otherShip, int difference, bool doLifeSupport = false) {
        if(otherShip == null) {
            spaceConnections += difference;
            if(lifeSupportSource != this) {
                lifeSupportSource.spaceConnections += difference;
            }
            return spaceConnections;
        }
        if(!lifeSupportConnections.ContainsKey(otherShip)) {
            lifeSupportConnections[otherShip] = 0;
        }
        lifeSupportConnections[otherShip] += difference;

        int count = lifeSupportConnections[otherShip];
        if(count <= 0) {
            lifeSupportConnections.Remove(otherShip);
        }
        if(doLifeSupport) {
            // Every increase calls AddLifeSupportShip, which returns false when the ship is
            // already pooled. A split is attempted only when the count reaches zero.
            if(count > 0 && difference > 0) {
                AddLifeSupportShip(otherShip);
            } else if(count <= 0 && difference < 0) {
                RemoveLifeSupportShip(otherShip);
            }
        } else {
            otherShip.ChangeLifeSupportConnection(this, difference, true);
        }
        return count;
    }

    /// <summary>
    /// Depth-first reachability over lifeSupportConnections keys, with searched stopping cycles.
    /// </summary>
    public bool IsLifeSupportConnectedTo(Ship s, HashSet<Ship> searched = null) {
        if(this == s || lifeSupportConnections.ContainsKey(s)) {
            return true;
        }
        if(searched == null) {
            searched = new HashSet<Ship>();
        }
        searched.Add(this);
        foreach(Ship ship in lifeSupportConnections.Keys) {
            if(!searched.Contains(ship) && ship.IsLifeSupportConnectedTo(s, searched)) {
                return true;
            }
        }
        return false;
    }

    public HashSet<Ship> GetLifeSupportConnectedShips(HashSet<Ship> ships = null) {
        if(ships == null) {
            ships = new HashSet<Ship>();
        }
        if(ships.Contains(this)) {
            return ships;
        }
        ships.Add(this);
        foreach(Ship s in lifeSupportConnections.Keys) {
            s.GetLifeSupportConnectedShips(ships);
        }
        return ships;
    }

    /// <summary>
    /// Copies physics settings from the shared body being left, which belongs to the old root's
    /// GameObject. Mass is not copied; the caller sets it.
    /// </summary>
    protected void AddOwnBody() {
        Rigidbody2D oldRB2d = body;
        body = gameObject.AddComponent<Rigidbody2D>();
        body.freezeRotation = oldRB2d.freezeRotation;
        body.collisionDetectionMode = oldRB2d.collisionDetectionMode;
        body.constraints = oldRB2d.constraints;
        body.drag = oldRB2d.drag;
        body.angularDrag = oldRB2d.angularDrag;
        body.gravityScale = oldRB2d.gravityScale;
        body.interpolation = oldRB2d.interpolation;
        body.inertia = oldRB2d.inertia;
    }

    /// <summary>
    /// Takes a snapshot first because the set is cleared before the loop that uses the neighbours.
    /// Links and outward room connections are removed, and then each former neighbour runs
    /// UndockShip, which re-checks its own root.
    /// </summary>
    public void UndockAll() {
        List<Ship> connectedShips = connectedToShips.ToList();
        foreach(Ship s in connectedToShips) {
            s.connectedToShips.Remove(this);
        }
        connectedToShips.Clear();
        foreach(Room r in rooms) {
            foreach(Connection c in r.connections.Values.Where(x => x.toRoom != null && x.toRoom.ship != this)) {
                c.Disconnect();
            }
        }
        foreach(Ship s in connectedShips) {
            s.UndockShip(this);
        }
    }

    public bool HasTarget() {
        return targetPositions.Count > 0;
    }

    /// <summary>
    /// Stores the ship position that puts the source room on target: the room's local grid offset,
    /// turned into world units, is subtracted. An existing waypoint at moveNr is replaced;
    /// otherwise the target is appended at the end.
    /// </summary>
    public void SetTarget(Room source, Vector2 target, int moveNr = 0) {
        this.sourceRoom = source;

        if(targetPositions.Count > moveNr) {
            targetPositions[moveNr] = (Vector3)target - World.GridToWorld(source.GetLocalPos());
        } else {
            targetPositions.Add((Vector3)target - World.GridToWorld(source.GetLocalPos()));
        }
    }

    /// <summary>
    /// Pops the first waypoint and its line. If the user is dragging a new line out from that first
    /// line, the new line is re-anchored to the source room and the old line's sprites are hidden
    /// instead of destroying it. The next line then starts at the room.
    /// </summary>
    public void CompleteMove() {
        if(draggingConnect != null && draggingFromConnect != null && draggingFromConnect == connectLines[0]) {
            draggingConnect.startTrans = sourceRoom.transform;
            draggingConnect.beginSprite.enabled = true;
            draggingFromConnect.beginSprite.enabled = false;
            draggingFromConnect.endSprite.enabled = false;
        } else {
            Destroy(connectLines[0].gameObject);
        }
        targetPositions.RemoveAt(0);
        connectLines.RemoveAt(0);
        if(connectLines.Count > 0) {
            connectLines[0].startTrans = sourceRoom.transform;
            connectLines[0].beginSprite.enabled = true;
        }
    }

    public void SetKinematic(bool isKinematic) {
        body.isKinematic = isKinematic;
    }

    /// <summary>
    /// Runs on the root after its final waypoint is reached, covering the rooms of this ship and of
    /// every subship.
    /// </summary>
    public void FindLocks() {
        List<Ship> allShips = subShips.ToList();
        allShips.Add(this);
        foreach(Ship s in allShips) {
            foreach(Room r in s.rooms) {
                r.FindLocks();
            }
        }
    }

    public void FixedUpdate() {
        if(HasTarget()) {
            Vector3 desiredDirection = targetPositions[0] - transform.position;
            if(desiredDirection.magnitude < lockInDistance) {
                // The body belongs to the root, so the root is moved, minus this ship's offset, to
                // land this ship on the target. Example: a ship 3 units right of the root with
                // target (10,0) moves the root to (7,0).
                Vector3 offsetToRoot = transform.position - rootShip.transform.position;
                body.MovePosition((targetPositions[0] - offsetToRoot));
                body.velocity = Vector2.zero;
                CompleteMove();
                if(targetPositions.Count == 0) {
                    rootShip.FindLocks();
                }
            } else {

                // Velocity is split into a part along the path and a sideways part.
                Vector3 absVel = Vector3.Project(body.velocity, desiredDirection.normalized);
                Vector2 wrongVel = body.velocity - new Vector2(absVel.x, absVel.y);

                Vector2 shipTargetVel = desiredDirection.normalized * maxVelocity;
                // These are seconds to arrival at the closing speed and at the full speed. A zero
                // speed gives infinity under float division.
                float distPerVel = desiredDirection.magnitude / absVel.magnitude;
                float distPerTrueVel = desiredDirection.magnitude / body.velocity.magnitude;

                // Sideways speed above maxVelocity/3 (6.67 by default) sets a zero target
                // velocity, so the thrust mainly brakes.
                if(wrongVel.magnitude > maxVelocity / 3) {
                    shipTargetVel = Vector2.zero;
                    Debug.DrawLine(transform.position, Vector3.zero);
                }

                // Within arrivalSlowDownTime seconds of arrival the ship aims for
                // desiredLockVelocity. A zero target vector stays zero when normalized.
                if(distPerVel < arrivalSlowDownTime) {
                    shipTargetVel = shipTargetVel.normalized * desiredLockVelocity;
                }

                // Subtracting twice the velocity damps the motion. Example: mass 2000, target
                // (20,0), velocity (5,0) gives impact (10,0) and thrust 20000, under the cap of
                // 200000.
                Vector2 impact = shipTargetVel - body.velocity * 2.0f;
                Vector2 thrust = impact * body.mass;
                thrust = Vector2.ClampMagnitude(thrust, body.mass * maxThrustPerMass);
                // When arrival at full speed is under overShootKickInTime seconds, thrust is
                // multiplied by the ratio, clamped to 1..10, and recapped at 2.5 times the normal
                // limit. Example: distance 2 at speed 4 is 0.5 s, and 4/0.5 = 8 times the thrust.
                if(overShootKickInTime > distPerTrueVel) {
                    float kickInMul = Mathf.Clamp(overShootKickInTime / distPerTrueVel, 1f, overShootMaxMultiplier);
                    if(kickInMul > 1) {
                        Debug.DrawLine(transform.position, Vector3.zero, Color.green);
                    }
                    thrust *= kickInMul;
                    thrust = Vector2.ClampMagnitude(thrust, body.mass * maxThrustPerMass * overShootCorrectionMaxThrustMultiplier);
                }

                body.AddForce(thrust);

                Debug.DrawLine(transform.position, transform.position + (Vector3)body.velocity, Color.white);
                Debug.DrawLine(transform.position, transform.position + (Vector3)(shipTargetVel), Color.blue);
                Debug.DrawLine(transform.position, transform.position + (Vector3)(thrust), Color.red);
                Debug.DrawLine(transform.position, transform.position + absVel, Color.yellow);
            }
        }
    }

    /// <summary>
    /// Drops waypoints and lines from index fromMove on and destroys those line objects. fromMove
    /// must not exceed connectLines.Count, or GetRange throws.
    /// </summary>
    public void CancelMove(int fromMove = 0) {
        connectLines.GetRange(fromMove, connectLines.Count - fromMove).ForEach(x => Destroy(x.gameObject));
        connectLines.RemoveRange(fromMove, connectLines.Count - fromMove);
        targetPositions.RemoveRange(fromMove, targetPositions.Count - fromMove);
    }

    /// <summary>
    /// Returns false if any open connection leads to space or to another ship's room.
    /// </summary>
    public bool IsClosed() {
        foreach(Room r in rooms) {
            foreach(Connection c in r.connections.Values) {
                if(c.isOpen && (c.toRoom == null || c.toRoom.ship != this)) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Checks only airlocks that face outside the ship, and requires both sides of each one to be
    /// closed.
    /// </summary>
    public bool IsSealed() {
        foreach(Room r in rooms) {
            foreach(Connection c in r.connections.Values.Where(x => x is Airlock && (x.toRoom == null || x.toRoom.ship != this))) {
                if(c.isOpen) {
                    return false;
                }
                if(c.toConnection != null && c.toConnection.isOpen) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Closes the open outward airlock doors on both sides, then re-checks, so the result is false
    /// if any door still reports open.
    /// </summary>
    public bool MakeSealed() {
        foreach(Room r in rooms) {
            foreach(Connection c in r.connections.Values.Where(x => x is Airlock && (x.toRoom == null || x.toRoom.ship != this))) {
                if(c.isOpen) {
                    (c as Airlock).CloseDoor();
                }
                if(c.toConnection != null && c.toConnection.isOpen) {
                    (c.toConnection as Airlock).CloseDoor();
                }
            }
        }
        return IsSealed();
    }

    /// <summary>
    /// Starts a drag only for the left button over a Room, and only when the mission enables pod
    /// pulsar or crowd orders. The red tint marks a fixed ship that is not closed.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
        if(eventData.button != PointerEventData.InputButton.Left) {
            return;
        }
        if(eventData.pointerCurrentRaycast.gameObject == null) {
            return;
        }

        Room r = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Room>();
        if(r == null) {
            return;
        }

        if(!(World.inst.mission.podPulsarEnabled || World.inst.mission.crowdOrdersEnabled)) {
            return;
        }

        draggingRoom = r;
        draggingConnect = Instantiate(connectPrefab).GetComponent<ConnectLine>();
        draggingConnect.connectedToShip = this;
        draggingConnect.transform.SetParent(World.inst.roomRoot.transform);
        draggingConnect.startTrans = r.transform;
        Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        draggingConnect.endPos = World.WorldSnapToGrid(target);
        draggingConnect.Update();
        if(isFixed && !IsClosed()) {
            draggingConnect.SetColor(new Color(1, 0, 0, 0.3f));
        }

    }

    /// <summary>
    /// Extends a path from an existing line's end. draggingRoom is set to sourceRoom so new targets
    /// stay relative to the same room. Fixed ships, or missions without pod pulsar, get a fully
    /// transparent red tint.
    /// </summary>
    public void OnBeginDragFromLine(PointerEventData eventData, ConnectLine line) {
        if(eventData.button != PointerEventData.InputButton.Left) {
            return;
        }
        draggingFromConnect = line;
        draggingRoom = this.sourceRoom;
        draggingConnect = Instantiate(connectPrefab).GetComponent<ConnectLine>();
        draggingConnect.transform.SetParent(World.inst.roomRoot.transform);
        draggingConnect.beginSprite.enabled = false;
        draggingConnect.startTrans = line.endSprite.transform;
        draggingConnect.connectedToShip = this;
        Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        draggingConnect.endPos = World.WorldSnapToGrid(target);
        draggingConnect.Update();
        if(isFixed || !World.inst.mission.podPulsarEnabled) {
            draggingConnect.SetColor(new Color(1, 0, 0, 0.0f));
        }
    }

    public void OnDrag(PointerEventData eventData) {
        if(eventData.button != PointerEventData.InputButton.Left) {
            return;
        }
        if(draggingConnect != null) {
            Room r = null;
            if(eventData.pointerCurrentRaycast.isValid) {
                r = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Room>();
            }
            Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            draggingConnect.endPos = World.WorldSnapToGrid(target);
            if(r == null) {
                r = World.inst.GetFixedRoom(draggingConnect.endPos);
            }

            // Default colour means a valid move: pod pulsar is on, the ship is free or is closed
            // and docked, and the room under the cursor is not on a fixed ship. Crowd orders over
            // a room on a fixed ship hide the line. Anything else shows red.
            if(World.inst.mission.podPulsarEnabled && (!isFixed || (IsClosed() && connectedToShips.Count > 0)) && (r == null || !r.ship.isFixed)) {
                draggingConnect.lineRenderer.enabled = true;
                draggingConnect.SetColor(draggingConnect.defaultColor);
            } else if(World.inst.mission.crowdOrdersEnabled && isFixed && r != null) {
                draggingConnect.lineRenderer.enabled = false;
                draggingConnect.SetColor(new Color(1, 1, 1, 0.3f));
            } else {
                draggingConnect.lineRenderer.enabled = true;
                draggingConnect.SetColor(new Color(1, 0, 0, 0.3f));
            }
            // Moving onto a room that is a lock neighbour of the previous room sets that room's
            // arrow toward it and advances. Rooms that are not neighbours are ignored, so the
            // previous room stays.
            if(World.inst.mission.crowdOrdersEnabled && isFixed && draggingPrevRoom != null && r != null && draggingPrevRoom != r) {
                KeyValuePair<Direction, Room> newLock = draggingPrevRoom.roomLocks.FirstOrDefault(x => x.Value == r);
                if(newLock.Value != null) {
                    draggingPrevRoom.SetMoveArrow(newLock.Key);
                    draggingPrevRoom = r;
                }
            }
            if(draggingPrevRoom == null) {
                draggingPrevRoom = r;
            }
        }  
    }

    public void OnEndDrag(PointerEventData eventData) {
        if(eventData.button != PointerEventData.InputButton.Left || draggingConnect == null) {
            return;
        }

        Room r = null;
        if(eventData.pointerCurrentRaycast.isValid) {
            r = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Room>();
        }

        Vector3 target = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        draggingConnect.endPos = World.WorldSnapToGrid(target);
        if(r == null) {
            r = World.inst.GetFixedRoom(draggingConnect.endPos);
        }

        // The sanctuary station never moves. A fixed ship moves only when closed, and the end
        // point must be empty, on this ship, or on an unfixed ship.
        bool didMove = false;
        if(World.inst.mission.podPulsarEnabled && this != World.inst.sanctuaryStation) {
            if(!isFixed || IsClosed()) {
                didMove = r == null || r.ship == this || !r.ship.isFixed;
            } else {
                didMove = false;
            }
        }

        if(!didMove) {
            Destroy(draggingConnect.gameObject);
        } else {
            // When extending from an existing line, waypoints up to and including it are kept.
            // Example: with three lines, dragging from the second gives fromMove 2, so the third
            // is replaced. A line missing from connectLines gives IndexOf -1, so fromMove is 0 and
            // the whole path is replaced.
            int fromMove = 0;
            if(draggingFromConnect != null) {
                fromMove = connectLines.IndexOf(draggingFromConnect) + 1;
            }
            CancelMove(fromMove);
            SetTarget(draggingRoom, draggingConnect.endSprite.transform.position, fromMove);
            connectLines.Add(draggingConnect);
            draggingConnect.colliderEnd.enabled = true;
            if(draggingFromConnect != null && !connectLines.Contains(draggingFromConnect)) {
                Destroy(draggingFromConnect.gameObject);
            }
            // A fixed, closed ship that is ordered to move seals its airlocks and undocks from
            // everything so it can leave.
            if(isFixed && IsClosed()) {
                MakeSealed();
                UndockAll();
            }
        }

        // Clears the drag state so the next drag starts fresh.
        draggingRoom = null;
        draggingConnect = null;
        draggingFromConnect = null;
        draggingPrevRoom = null;
    }

    public void MakeOpen() {
        foreach(Room r in rooms) {
            r.MakeOpen();
        }
    }

    /// <summary>
    /// A double-click passes the current IsClosed result to SetDoor on every airlock, so all doors
    /// receive the same value.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        if(eventData.clickCount == 2) {
            bool closedState = IsClosed();
            foreach(Room r in rooms) {
                foreach(Connection c in r.connections.Values) {
                    Airlock a = c as Airlock;
                    if(a != null) {
                        a.SetDoor(closedState);
                    }
                }
            }
        }
    }
}
