/*
 * Represents one grid cell of a ship. It keeps a connection per side, the neighbouring rooms it is
 * locked to, the corner hull pieces and its interior objects. SetPos converts grid coordinates
 * through World and then usually calls FindLocks. FindLocks scans nearby rooms whose facing side
 * also has a connection and hands them to AddLock, which joins the two connections, docks a
 * foreign ship and plays airlock animations. Hull corners are picked from which sides are
 * connected and are opened toward airlock sides. Pointer events drive the avatar glow, move arrows
 * and click forwarding to the ship, and 2D triggers pass aliens between rooms.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using EnumExtension;

public class Room : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public AudioClip warpSound;
    public Ship ship;
    /// <summary>
    /// Keyed by the Corner instance itself, so AddCorner throws if the same corner is added twice.
    /// </summary>
    public Dictionary<Corner, CornerPos> corners = new Dictionary<Corner, CornerPos>();
    /// <summary>
    /// At most one connection per side, because AddConnection uses Dictionary.Add.
    /// </summary>
    public Dictionary<Direction, Connection> connections = new Dictionary<Direction, Connection>();
    /// <summary>
    /// Neighbour room locked on each side; read by FindLocks, FixLocks and SetMoveArrow to walk the
    /// docking graph.
    /// </summary>
    public Dictionary<Direction, Room> roomLocks = new Dictionary<Direction, Room>();
    public List<InteriorObject> objects = new List<InteriorObject>();
    /// <summary>
    /// Grid coordinates from the last SetPos call, recorded even when the whole ship was moved.
    /// </summary>
    public Vector2 lastSetPos = Vector2.zero;
    public bool isHovered;
    public MoveArrow moveArrow;
    public Color defaultColor;

    public GameObject moveArrowPrefab;
    /// <summary>
    /// Set only while this room iterates its own locks, so recursion that returns to it stops
    /// instead of looping.
    /// </summary>
    protected bool fixLocksLooped;

    // Use this for initialization
    public void Start()
    {
        // Random.Range with ints excludes the maximum, so names run from 1 to 999 and two rooms
        // can share one.
        gameObject.name = "Room " + Random.Range(1, 1000);
    }

    // Update is called once per frame
    public void Update()
    {
        // Make the player's avatar glow while its room is hovered.
        if (World.inst.mainRoom == this)
        {
            // The light ramps at 10 units per second toward 2 while hovered and toward 0
            // otherwise. Steps stop only once a bound is crossed, so the final value can pass it
            // by one frame's step.
            var glow = World.inst.selfAvatar.GetComponentInChildren<Light>();
            if (isHovered && glow.intensity < (2.0f))
            {
                glow.intensity += Time.deltaTime * 10;
            }
            if (!isHovered && glow.intensity > 0.0f)
            {
                glow.intensity -= Time.deltaTime * 10;
            }
        }

        // Debug keys C and V spawn a cargo or an alien into the hovered room, tinted from the ship
        // colour.
        if (World.inst.isDebugging)
        {
            // Let's add a cargo object to the Ship
            if (isHovered && Input.GetKeyDown(KeyCode.C))
            {
                AddObject(World.inst.MakeCargo(ship.color * 0.6f, null, Random.Range(0.25f, 0.4f)));
            }

            // Let's add an Alien to the Ship
            if (isHovered && Input.GetKeyDown(KeyCode.V))
            {
                AddObject(World.inst.MakeAlien(ship.color, null, World.NormalDist(0.60f, 1.2f)));
            }
        }
    }

    public bool IsKindaEqual(Vector2 v1, Vector2 v2)
    {
        if (v1 == v2)
            return true;
        // A squared length under 0.0001 means the vectors are within 0.01 units of each other.
        if ((v1 - v2).sqrMagnitude < 0.0001f)
            return true;
        return false;
    }

    /// <summary>
    /// Returns at once for a fixed ship. Otherwise it walks every lock, snapping each locked room
    /// to this position plus that direction's offset whenever the measured difference isn't within
    /// IsKindaEqual's tolerance, then recurses. Example: A locks B and B locks A; A sets its flag
    /// and recurses into B, and B's call back into A returns immediately.
    /// </summary>
    public void FixLocks()
    {
        if (fixLocksLooped || ship.isFixed)
            return;
        fixLocksLooped = true;
        foreach (KeyValuePair<Direction, Room> kvp in roomLocks)
        {
            Vector2 diff = (Vector2) transform.position - (Vector2) kvp.Value.transform.position;
            if (!IsKindaEqual(diff, kvp.Key.ToOffset()))
            {
                kvp.Value.transform.position = (Vector2) transform.position + kvp.Key.ToOffset();
            }
            kvp.Value.FixLocks();
        }
        fixLocksLooped = false;
    }

    public bool Near(Vector3 v1, Vector3 v2) {
        // Tolerance of 0.2 world units, used to decide whether a room occupies the neighbouring
        // cell.
        return (v1 - v2).magnitude < 0.2f;
    }

    public void FindLocks()
    {
        foreach (Ship s in World.inst.ships)
        {
            // Ships farther than the combined room count times GRIDSIZE are skipped; with 3 and 2
            // rooms the cutoff is 5 grid sizes.
            if (s != this && (s.transform.position - transform.position).magnitude > (s.rooms.Count + ship.rooms.Count) * World.GRIDSIZE)
            {
                continue;
            }
            foreach (Room r in s.rooms)
            {
                if (r == this)
                {
                    continue;
                }

                // A second, fixed cutoff of 7 units per room keeps the four-direction test below
                // to rooms that could be adjacent.
                if ((r.transform.position - transform.position).magnitude > 7f)
                {
                    continue;
                }

                // A room already locked to this one is never locked again.
                if (roomLocks.ContainsValue(r))
                {
                    continue;
                }
                // Casting 0 to 3 tries only the first four Direction values, so Direction.None is
                // never probed.
                for (int direction = 0; direction < 4; direction++)
                {
                    Direction enumDirection = (Direction)direction;
                    if (connections.ContainsKey(enumDirection) && Near(r.transform.position, transform.position + (Vector3)enumDirection.ToOffset()))
                    {
                        // Both rooms need a connection on their facing sides before AddLock runs;
                        // AddLock indexes both without checking.
                        if (r.connections.ContainsKey(enumDirection.Opposite()))
                        {
                            AddLock(r, enumDirection);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Joins this room to every same-ship room in an adjacent cell where neither facing side has a
    /// connection yet. It creates a pair of open connections and links them. A side that is already
    /// connected on either room is left alone.
    /// </summary>
    public void MakeOpen()
    {
        foreach (Room r in ship.rooms)
        {
            for (int direction = 0; direction < 4; direction++)
            {
                Direction enumDirection = (Direction)direction;
                if (!connections.ContainsKey(enumDirection) && !r.connections.ContainsKey(enumDirection.Opposite()))
                {
                    if (Near(r.transform.position, transform.position + (Vector3)enumDirection.ToOffset()))
                    {
                        Connection c = AddConnection(World.inst.MakeOpenConnection(), enumDirection);
                        Connection cc = r.AddConnection(World.inst.MakeOpenConnection(), enumDirection.Opposite());
                        c.Connect(cc);
                    }
                }
            }
        }
    }

    public void AddLock(Room r, Direction direction)
    {
        // Skipped when either room already lists the other as a lock, so the two calls from a pair
        // of rooms produce one link.
        if (!roomLocks.ContainsValue(r) && !r.roomLocks.ContainsValue(this))
        {
            connections[direction].Connect(r.connections[direction.Opposite()]);
            // Docking happens only across ships; locks between rooms of the same ship just
            // connect.
            if (r.ship != ship)
            {
                ship.DockShip(r.ship);
            }

            // Special airlock animation
            if (connections[direction] is Airlock)
            {
                (connections[direction] as Airlock).PlayLock();
                // The door opens one second after the lock animation starts. The coroutine runs on
                // this room, so destroying or deactivating it cancels the opening.
                StartCoroutine(WaitAndOpenDoor(connections[direction] as Airlock, 1));
            }
            if (r.connections[direction.Opposite()] is Airlock)
            {
                (r.connections[direction.Opposite()] as Airlock).PlayLock();
                StartCoroutine(WaitAndOpenDoor(r.connections[direction.Opposite()] as Airlock, 1));
            }
        }
    }

    public IEnumerator WaitAndOpenDoor(Airlock a, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        a.SetDoor(true, true);
    }

    /// <summary>
    /// Maps each corner to its counter-clockwise side, for example BottomLeft to Down and TopRight
    /// to Up, and reports whether that side holds an airlock.
    /// </summary>
    protected bool HasLeftAirlock(CornerPos cornerPos)
    {
        if (cornerPos == CornerPos.BottomLeft)
            return connections.ContainsKey(Direction.Down) && (connections[Direction.Down] is Airlock);
        if (cornerPos == CornerPos.BottomRight)
            return connections.ContainsKey(Direction.Right) && (connections[Direction.Right] is Airlock);
        if (cornerPos == CornerPos.TopRight)
            return connections.ContainsKey(Direction.Up) && (connections[Direction.Up] is Airlock);
        if (cornerPos == CornerPos.TopLeft)
            return connections.ContainsKey(Direction.Left) && (connections[Direction.Left] is Airlock);
        return false;
    }
    /// <summary>
    /// Maps each corner to its clockwise side, for example BottomLeft to Left and TopLeft to Up,
    /// the partner of HasLeftAirlock's mapping.
    /// </summary>
    protected bool HasRightAirlock(CornerPos cornerPos)
    {
        if (cornerPos == CornerPos.BottomLeft)
            return connections.ContainsKey(Direction.Left) && (connections[Direction.Left] is Airlock);
        if (cornerPos == CornerPos.BottomRight)
            return connections.ContainsKey(Direction.Down) && (connections[Direction.Down] is Airlock);
        if (cornerPos == CornerPos.TopRight)
            return connections.ContainsKey(Direction.Right) && (connections[Direction.Right] is Airlock);
        if (cornerPos == CornerPos.TopLeft)
            return connections.ContainsKey(Direction.Up) && (connections[Direction.Up] is Airlock);
        return false;
    }

    public void AddCorner(Corner c, CornerPos cornerPos)
    {
        // A null corner is ignored, which covers a prefab without a Corner component.
        if (c == null)
        {
            return;
        }
        c.transform.parent = transform;
        // Set it in the center.
        c.transform.localPosition = new Vector2(0, 0);
        // Each CornerPos step turns the piece by -90 degrees, so one sprite serves all four
        // corners; a value of 2 gives -180.
        c.transform.localEulerAngles = new Vector3(0, 0, (int)cornerPos * -90);
        // The corner is opened on each of its two sides that holds an airlock; a plain open
        // connection leaves it closed.
        c.OpenBoth(connections.ContainsKey(cornerPos.LeftDirection()) && (connections[cornerPos.LeftDirection()] is Airlock),
                connections.ContainsKey(cornerPos.RightDirection()) && (connections[cornerPos.RightDirection()] is Airlock));
        corners.Add(c, cornerPos);
    }

    // Used by prefab creation.
    public void AddNewCorners(GameObject topLeft, GameObject topRight, GameObject bottomRight, GameObject bottomLeft)
    {
        if (topLeft != null)
            AddCorner(Instantiate(topLeft).GetComponent<Corner>(), CornerPos.TopLeft);

        if (topRight != null)
            AddCorner(Instantiate(topRight).GetComponent<Corner>(), CornerPos.TopRight);

        if (bottomRight != null)
            AddCorner(Instantiate(bottomRight).GetComponent<Corner>(), CornerPos.BottomRight);

        if (bottomLeft != null)
            AddCorner(Instantiate(bottomLeft).GetComponent<Corner>(), CornerPos.BottomLeft);
    }

    public void SetPos(float x, float y, bool doLock = true)
    {
        SetPos(new Vector2(x, y), doLock);
    }

    public Vector2 GetLocalPos()
    {
        return World.WorldToGridNearest(this.transform.localPosition);
    }

    /// <summary>
    /// The root room is rooms[0]. For it the ship's transform is moved rather than the room's own.
    /// </summary>
    public void SetPos(Vector2 gridPos, bool doLock = true)
    {
        // If it's the root room we want to move the Ship.
        if (ship.rooms[0] == this)
        {
            ship.transform.position = World.GridToWorld(gridPos);
        }
        else
        {
            transform.position = World.GridToWorld(gridPos);
        }

        lastSetPos = gridPos;

        // Passing false moves the room without searching for new locks.
        if (doLock)
            FindLocks();
    }

    public Vector2 GetPos()
    {
        return World.WorldToGridNearest(transform.position);
    }

    public Connection AddConnection(Connection c, Direction dir)
    {
        // Parenting happens before SetColor below, so a new airlock's sprites are children by then
        // and take the ship colour.
        c.transform.parent = transform;

        c.SetRoom(this, dir);

        // Throws if this side already has a connection; AddOpenConnections and MakeOpen check
        // first.
        connections.Add(dir, c);

        // Only airlocks change how corners open, so only they trigger a refresh of every existing
        // corner and a recolour.
        if (c is Airlock)
        {
            // Make sure the corners are set appropriately.
            foreach (KeyValuePair<Corner, CornerPos> kvp in corners)
            {
                kvp.Key.OpenBoth(connections.ContainsKey(kvp.Value.LeftDirection()) && (connections[kvp.Value.LeftDirection()] is Airlock),
                        connections.ContainsKey(kvp.Value.RightDirection()) && (connections[kvp.Value.RightDirection()] is Airlock));
            }
            SetColor(ship.color);
        }

        return c;
    }

    // Used by prefab creation.
    public void AddOpenConnections(GameObject prefab)
    {
        // Fills only the sides still empty, so it can run after airlocks are placed without
        // replacing them.
        for (int direction = 0; direction < 4; direction++)
        {
            Direction enumDirection = (Direction)direction;
            if (!connections.ContainsKey(enumDirection))
            {
                AddConnection(Instantiate(prefab).GetComponent<Connection>(), enumDirection);
            }
        }
    }

    public void AddObject(InteriorObject o)
    {
        // The object leaves its previous room before entering this one, so the two rooms never
        // both hold it as current.
        if (o.room != null)
        {
            o.ExitsRoom(o.room);
        }
        o.EntersRoom(this);
        o.transform.parent = transform;
        o.transform.position = transform.position;
        // The arrow is told about the object so it can act on it; null is passed as the second
        // argument.
        if (moveArrow != null)
        {
            moveArrow.OnObjectEnter(o, null);
        }
    }

    public void AddAlien(Alien a)
    {
        AddObject(a);
        // Random.insideUnitCircle gives a push of length under 1 in the alien's local frame,
        // scattering new aliens.
        a.GetComponent<Rigidbody2D>().AddRelativeForce(Random.insideUnitCircle);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button clears this room's arrow and cancels the ship's move, but every
        // click is forwarded to the ship.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // Only generate a new ship if it's your location that you clicked on.
            if (World.inst.mainRoom == this)
            {
                World.inst.mission.GenerateShip();
            }
            SetMoveArrow(Direction.None);
            ship.CancelMove(0);
        }
        // Trigger ship's OnPointerClick, too.
        ship.OnPointerClick(eventData);
    }

    public void AddCornerInst(GameObject prefab, CornerPos corner)
    {
        AddCorner(Instantiate(prefab).GetComponent<Corner>(), corner);
    }

    /// <summary>
    /// Reads connections, so it must run after the room's connections exist. For each corner: both
    /// adjacent sides connected gives noCornerPrefab, no side gives the hull prefab. Only the
    /// clockwise side (as in HasRightAirlock) gives sideCornerPrefab, and only the
    /// counter-clockwise side gives topCornerPrefab.
    /// </summary>
    public void AddHull(GameObject hullTypePrefab)
    {
        if (connections.ContainsKey(Direction.Up) && connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.noCornerPrefab, CornerPos.TopLeft);
        }
        else if (connections.ContainsKey(Direction.Up) && !connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.sideCornerPrefab, CornerPos.TopLeft);
        }
        else if (!connections.ContainsKey(Direction.Up) && connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.topCornerPrefab, CornerPos.TopLeft);
        }
        else
        {
            AddCornerInst(hullTypePrefab, CornerPos.TopLeft);
        }
        if (connections.ContainsKey(Direction.Up) && connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.noCornerPrefab, CornerPos.TopRight);
        }
        else if (!connections.ContainsKey(Direction.Up) && connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.sideCornerPrefab, CornerPos.TopRight);
        }
        else if (connections.ContainsKey(Direction.Up) && !connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.topCornerPrefab, CornerPos.TopRight);
        }
        else
        {
            AddCornerInst(hullTypePrefab, CornerPos.TopRight);
        }
        if (connections.ContainsKey(Direction.Down) && connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.noCornerPrefab, CornerPos.BottomRight);
        }
        else if (connections.ContainsKey(Direction.Down) && !connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.sideCornerPrefab, CornerPos.BottomRight);
        }
        else if (!connections.ContainsKey(Direction.Down) && connections.ContainsKey(Direction.Right))
        {
            AddCornerInst(World.inst.topCornerPrefab, CornerPos.BottomRight);
        }
        else
        {
            AddCornerInst(hullTypePrefab, CornerPos.BottomRight);
        }
        if (connections.ContainsKey(Direction.Down) && connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.noCornerPrefab, CornerPos.BottomLeft);
        }
        else if (!connections.ContainsKey(Direction.Down) && connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.sideCornerPrefab, CornerPos.BottomLeft);
        }
        else if (connections.ContainsKey(Direction.Down) && !connections.ContainsKey(Direction.Left))
        {
            AddCornerInst(World.inst.topCornerPrefab, CornerPos.BottomLeft);
        }
        else
        {
            AddCornerInst(hullTypePrefab, CornerPos.BottomLeft);
        }
    }

    public void SetColor(Color color)
    {
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
        {
            // Aliens keep their own colour; every other sprite in the room, including corners and
            // connections, is recoloured.
            if (sprite.GetComponent<Alien>() == null)
            {
                sprite.color = color;
            }
        }
    }

    public MoveArrow SetMoveArrow(Direction outDir)
    {
        // The arrow is created on first use and parented to the ship rather than the room.
        if (!moveArrow)
        {
            moveArrow = Instantiate(moveArrowPrefab).GetComponent<MoveArrow>();
            moveArrow.transform.SetParent(ship.transform);
            moveArrow.transform.position = transform.position;
            moveArrow.room = this;
        }
        // Any direction without a lock, Direction.None included, falls through to hiding the
        // arrow.
        if (roomLocks.ContainsKey(outDir))
        {
            moveArrow.gameObject.SetActive(true);
            moveArrow.outgoingDirection = outDir;
            // Incoming directions are rebuilt from the neighbours' current arrows instead of being
            // kept across calls.
            moveArrow.incomingDirections.Clear();
            foreach (KeyValuePair<Direction, Room> kvp in roomLocks)
            {
                if (kvp.Key == outDir)
                {
                    if (kvp.Value.moveArrow != null)
                    {
                        // Two rooms may not point at each other. Example: A locks B on the Right
                        // and B's arrow points Left; A.SetMoveArrow(Right) first clears B's arrow,
                        // then adds Left to B's incoming set.
                        if (kvp.Value.moveArrow.outgoingDirection == outDir.Opposite())
                        {
                            kvp.Value.SetMoveArrow(Direction.None);
                        }

                        kvp.Value.moveArrow.incomingDirections.Add(outDir.Opposite());
                        kvp.Value.moveArrow.RenderArrow();
                    }
                    continue;
                }
                if (kvp.Value.moveArrow != null)
                {
                    if (kvp.Value.moveArrow.outgoingDirection == kvp.Key.Opposite())
                    {
                        // A neighbour whose arrow points back into this room is recorded as
                        // incoming here.
                        moveArrow.incomingDirections.Add(kvp.Key);
                    }
                    // Removes any stale claim that this room flows into that neighbour, since the
                    // arrow now points elsewhere.
                    kvp.Value.moveArrow.incomingDirections.Remove(kvp.Key.Opposite());
                    kvp.Value.moveArrow.RenderArrow();
                }
            }
            moveArrow.RenderArrow();
            foreach (InteriorObject o in objects)
            {
                // Objects already inside are re-sent to the arrow so it picks up the new direction
                // for them.
                moveArrow.OnObjectEnter(o, null);
            }
        }
        else
        {
            foreach (KeyValuePair<Direction, Room> kvp in roomLocks)
            {
                if (kvp.Value.moveArrow)
                {
                    // Before hiding, this room's flow is withdrawn from every neighbour so their
                    // arrows stop drawing it as incoming.
                    kvp.Value.moveArrow.incomingDirections.Remove(kvp.Key.Opposite());
                    kvp.Value.moveArrow.RenderArrow();
                }
            }
            moveArrow.gameObject.SetActive(false);
            moveArrow.SetOutgoing(Direction.None);
        }
        return moveArrow;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
        // The ship's hover flag mirrors whichever room last raised an enter or exit event.
        ship.isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
        ship.isHovered = false;
    }

    // Triggered when an object enters the collider of the room, moves the object into correct room if one is found.
    public void OnTriggerEnter2D(Collider2D collider)
    {
        Alien alien = collider.GetComponent<Alien>();
        // Only concerned with moving alien objects around.
        if (alien != null)
        {
            // The room is passed so the alien can record which room it entered; other colliders
            // are ignored.
            alien.EntersRoom(this);
        }
    }

    // Triggered when an object exits the collider of the room, removes object from rooms.
    public void OnTriggerExit2D(Collider2D collider)
    {
        Alien alien = collider.GetComponent<Alien>();
        // Only concerned with moving alien objects around.
        if (alien != null)
        {
            alien.ExitsRoom(this);
        }
    }
}
