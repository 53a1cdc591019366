using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lays out a level's rooms from an Environment and links them door to door. The root room comes
/// from the starting group (or the hero battle group when a hero battle is due); rooms from the
/// environment's room group then grow out through free doors, each room leading on through at least
/// one door until the room count is reached. The stairs go in the deepest room, and the portal and
/// store rooms hang off the deepest rooms that have a free door. A new room is placed so its door
/// meets the door it grows from, and is dropped if it would overlap a room already placed.
/// The map is a tree: every room is reached from the root one way only, which the room searches rely
/// on. In manual mode (the tutorial) the caller places rooms with SpawnFromDoor and finishes with
/// OnManualGenerationComplete.
/// </summary>
[System.Serializable]
public class MapGenerator
{
    class PendingDoor
    {
        public DoorData m_data;
        public Room m_fromRoom;
        public Room m_toRoom;
    }

    [SerializeField] MinMaxRange m_numRooms = new MinMaxRange(8, 12);
    [Tooltip("Chance that a room leads on through each further free door")]
    [SerializeField] float m_branchChance = 0.35f;
    [SerializeField] int m_triesPerDoor = 4;
    [SerializeField] PowerupRoomManager m_powerupRoomData = new PowerupRoomManager();

    static readonly float ROOM_Z = 100f;
    static readonly float DOOR_Z_OFFSET = -10f;
    static readonly float STAIRS_Z = 80f;
    // Room boxes are shrunk by this much on each side, so rooms meeting at a door do not overlap.
    static readonly float OVERLAP_MARGIN = 2f;

    Environment m_environment;
    System.Action m_onMapBuilt;
    System.Action m_onFirstRoom;
    Room m_rootRoom;
    List<Room> m_rooms;
    List<eMapData.eBoxData> m_boxes;
    List<PendingDoor> m_pendingDoors;
    bool m_finished;
    bool m_generating;
    bool m_hasPowerupRoom;

    // Interface
    /// <summary>
    /// Automatic generation runs on SystemLevel: the root room now, then a frame later onFirstRoom,
    /// the rest of the map and onMapBuilt. Manual generation only clears the generator.
    /// </summary>
    public void Start(Environment environment, System.Action onMapBuilt = null, System.Action onFirstRoom = null, bool manual = false)
    {
        m_environment = environment;
        m_onMapBuilt = onMapBuilt;
        m_onFirstRoom = onFirstRoom;
        m_rootRoom = null;
        m_rooms = new List<Room>();
        m_boxes = new List<eMapData.eBoxData>();
        m_pendingDoors = new List<PendingDoor>();
        m_finished = false;
        m_generating = !manual;
        m_hasPowerupRoom = false;

        if (!manual)
        {
            Singleton<SystemLevel>.Get.StartCoroutine(CoroutineGenerate());
        }
    }

    public void OnManualGenerationComplete()
    {
        Finish();
    }

    public Room GetRootRoom()
    {
        return m_rootRoom;
    }

    public int GetNumRooms()
    {
        return m_rooms != null ? m_rooms.Count : 0;
    }

    public bool GetFinished()
    {
        return m_finished;
    }

    public bool GetHasPowerupRoom()
    {
        return m_hasPowerupRoom;
    }

    public PowerupRoomManager GetPowerupRoomData()
    {
        return m_powerupRoomData;
    }

    /// <summary>
    /// Spawns prefab joined to fromRoom at door, through a door of the prefab facing the other way,
    /// replacing whatever the door led to before. Returns null when the prefab has no such door or,
    /// while the map is being generated, every such placement overlaps a placed room. Rooms placed
    /// by hand (the tutorial's, the boss's) are trusted to fit.
    /// </summary>
    public Room SpawnFromDoor(Room prefab, Room fromRoom, DoorData door)
    {
        if (prefab == null || fromRoom == null || door == null || prefab.m_doors == null)
        {
            return null;
        }

        if (m_rooms == null)
        {
            m_rooms = new List<Room>();
            m_boxes = new List<eMapData.eBoxData>();
            m_pendingDoors = new List<PendingDoor>();
        }
        if (!m_finished)
        {
            Record(fromRoom);
        }

        DoorData.eDirection facing = door.GetOppositeDirection();
        List<int> matches = new List<int>();
        for (int i = 0; i < prefab.m_doors.Count; ++i)
        {
            if (prefab.m_doors[i].m_direction == facing)
            {
                matches.Add(i);
            }
        }
        Shuffle(matches);

        Vector2 doorPosition = (Vector2)fromRoom.transform.position + door.m_position;
        foreach (int index in matches)
        {
            Vector2 position = doorPosition - prefab.m_doors[index].m_position;
            Rect rect = GetRoomRect(prefab, position);
            if (m_generating && m_boxes.Exists(box => box.Overlaps(rect)))
            {
                continue;
            }

            GameObject roomObject = ExtentionsMethodsPool.Spawn(prefab.gameObject, new Vector3(position.x, position.y, fromRoom.transform.position.z));
            Room room = roomObject.GetComponent<Room>();
            room.Depth = fromRoom.Depth + 1;
            Link(fromRoom, door, room, room.m_doors[index]);
            room.SetHidden(true);

            if (!m_finished)
            {
                m_boxes.Add(new eMapData.eBoxData(rect, room.m_corridor ? eMapData.eBoxType.Corridor : eMapData.eBoxType.Room, room));
                m_rooms.Add(room);
            }
            return room;
        }

        return null;
    }

    /// <summary>
    /// Stocks room as the store; the store's purchasables are then in GetPowerupRoomData.
    /// </summary>
    public bool SpawnPowerupRoom(Room room)
    {
        bool spawned = m_powerupRoomData.SpawnPowerupRoom(room);
        if (spawned)
        {
            m_hasPowerupRoom = true;
            SetBoxType(room, eMapData.eBoxType.Store);
        }
        return spawned;
    }

    /// <summary>
    /// Marks room as the portal room; its props come with the room, so it is not filled later.
    /// </summary>
    public void SetupPortalRoom(Room room)
    {
        room.m_isPortalRoom = true;
        room.m_hasContent = true;
        SetBoxType(room, eMapData.eBoxType.Portal);
    }

    // Local
    IEnumerator CoroutineGenerate()
    {
        m_rootRoom = SpawnRoot();
        if (m_rootRoom == null)
        {
            Debug.LogError("MapGenerator: no starting room in environment " + m_environment.GetDisplayName());
            yield break;
        }

        // The level finishes its own Start before the first room is reported.
        yield return null;

        if (m_onFirstRoom != null)
        {
            m_onFirstRoom();
        }

        GenerateRooms();
        SpawnStairs();
        SpawnPortalRoom();
        SpawnStoreRoom();
        Finish();

        if (m_onMapBuilt != null)
        {
            m_onMapBuilt();
        }
    }

    Room SpawnRoot()
    {
        SpawnGroup group = m_environment.GetRoomGroupStarting();
        HeroBattleManager heroBattle = SystemLevel.GetHeroBattleManager();
        if (heroBattle != null && heroBattle.GetShouldStartHeroBattle() && m_environment.GetRoomGroupHeroBattle() != null)
        {
            group = m_environment.GetRoomGroupHeroBattle();
        }
        if (group == null)
        {
            group = m_environment.GetRoomGroup();
        }

        GameObject prefab = group != null ? group.GetObject() : null;
        if (prefab == null || prefab.GetComponent<Room>() == null)
        {
            return null;
        }

        GameObject roomObject = ExtentionsMethodsPool.Spawn(prefab, new Vector3(0f, 0f, ROOM_Z));
        Room room = roomObject.GetComponent<Room>();
        room.Depth = 0;
        room.SetHidden(true);
        Record(room);
        return room;
    }

    void GenerateRooms()
    {
        SpawnGroup group = m_environment.GetRoomGroup();
        if (group == null)
        {
            return;
        }

        int target = Mathf.Max(1, Mathf.RoundToInt(m_numRooms.GetRandom()));
        List<Room> open = new List<Room> { m_rootRoom };
        while (open.Count > 0 && m_rooms.Count < target)
        {
            Room room = open[0];
            open.RemoveAt(0);

            bool ledOn = false;
            foreach (DoorData door in GetFreeDoors(room))
            {
                if (m_rooms.Count >= target)
                {
                    break;
                }
                if (ledOn && Random.value > m_branchChance)
                {
                    continue;
                }

                Room newRoom = SpawnFromGroup(group, room, door);
                if (newRoom != null)
                {
                    open.Add(newRoom);
                    ledOn = true;
                }
            }
        }
    }

    Room SpawnFromGroup(SpawnGroup group, Room fromRoom, DoorData door)
    {
        for (int i = 0; i < m_triesPerDoor; ++i)
        {
            GameObject prefab = group.GetObject();
            Room room = SpawnFromDoor(prefab != null ? prefab.GetComponent<Room>() : null, fromRoom, door);
            if (room != null)
            {
                return room;
            }
        }
        return null;
    }

    void SpawnStairs()
    {
        GameObject prefab = m_environment.GetStairs();
        if (prefab == null)
        {
            return;
        }

        // The deepest room other than the root, preferring rooms to corridors.
        Room best = m_rootRoom;
        foreach (Room room in m_rooms)
        {
            if (room == m_rootRoom)
            {
                continue;
            }
            if (best == m_rootRoom || (best.m_corridor && !room.m_corridor) || (best.m_corridor == room.m_corridor && room.Depth > best.Depth))
            {
                best = room;
            }
        }

        GameObject stairs = best.SpawnInRoom(prefab);
        if (stairs == null)
        {
            Vector2 centre = GetRoomRect(best, best.transform.position).center;
            stairs = best.SpawnInRoom(prefab, new Vector3(centre.x, centre.y, STAIRS_Z));
        }
        best.SetStairs(stairs.GetComponent<Stairs>());
    }

    void SpawnPortalRoom()
    {
        Room prefab = m_environment.GetRoomPortal();
        if (prefab == null)
        {
            return;
        }

        foreach (Room host in GetRoomsDeepestFirst())
        {
            foreach (DoorData door in GetFreeDoors(host))
            {
                Room room = SpawnFromDoor(prefab, host, door);
                if (room != null)
                {
                    SetupPortalRoom(room);
                    return;
                }
            }
        }
    }

    void SpawnStoreRoom()
    {
        Room prefab = m_environment.GetRoomStore();
        if (prefab == null)
        {
            return;
        }

        // Rooms far enough from the start come first, in random order; the rest follow as a
        // fallback, deepest first. The store is entered from below where the room allows.
        List<Room> far = new List<Room>();
        List<Room> near = new List<Room>();
        foreach (Room host in GetRoomsDeepestFirst())
        {
            bool farEnough = host.Depth + 1 >= m_powerupRoomData.GetMinDepth() && m_rooms.IndexOf(host) >= m_powerupRoomData.GetMinRoomsFromStart();
            (farEnough ? far : near).Add(host);
        }
        Shuffle(far);
        far.AddRange(near);

        foreach (Room host in far)
        {
            if (host.m_isPortalRoom)
            {
                continue;
            }

            List<DoorData> doors = GetFreeDoors(host);
            doors.Sort((a, b) => (b.m_direction == DoorData.eDirection.Up ? 1 : 0) - (a.m_direction == DoorData.eDirection.Up ? 1 : 0));
            foreach (DoorData door in doors)
            {
                Room room = SpawnFromDoor(prefab, host, door);
                if (room != null)
                {
                    SpawnPowerupRoom(room);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Doors are given their rooms once every room is placed and flagged, so a door into the store
    /// takes the store look. Walls then seal every door slot that leads nowhere.
    /// </summary>
    void Finish()
    {
        if (m_pendingDoors != null)
        {
            foreach (PendingDoor pending in m_pendingDoors)
            {
                if (pending.m_data.m_doorObject != null)
                {
                    pending.m_data.m_doorObject.SetData(pending.m_data, pending.m_fromRoom, pending.m_toRoom);
                }
            }
            m_pendingDoors.Clear();
        }

        if (m_rooms != null)
        {
            foreach (Room room in m_rooms)
            {
                room.BuildWalls();
            }
        }

        m_finished = true;
        m_generating = false;
    }

    void Link(Room fromRoom, DoorData fromDoor, Room toRoom, DoorData toDoor)
    {
        fromDoor.m_room = toRoom;
        toDoor.m_room = fromRoom;

        GameObject prefab = GetDoorPrefab(fromDoor.m_direction);
        if (prefab == null)
        {
            Debug.LogWarning("MapGenerator: no door prefab, so the way into " + toRoom.name + " will be walled up");
            return;
        }

        Vector2 position = (Vector2)fromRoom.transform.position + fromDoor.m_position;
        GameObject doorObject = ExtentionsMethodsPool.Spawn(prefab, new Vector3(position.x, position.y, fromRoom.transform.position.z + DOOR_Z_OFFSET), Quaternion.identity, fromRoom.transform);
        Door door = doorObject.GetComponent<Door>();
        fromDoor.m_doorObject = door;
        toDoor.m_doorObject = door;

        if (m_finished)
        {
            door.SetData(fromDoor, fromRoom, toRoom);
        }
        else
        {
            m_pendingDoors.Add(new PendingDoor { m_data = fromDoor, m_fromRoom = fromRoom, m_toRoom = toRoom });
        }
    }

    /// <summary>
    /// The environment lists one door per direction (Left, Right, Up, Down), or a single door for
    /// every direction.
    /// </summary>
    GameObject GetDoorPrefab(DoorData.eDirection direction)
    {
        Environment environment = m_environment != null ? m_environment : (SystemLevel.HasInstance() ? SystemLevel.GetEnvironment() : null);
        GameObject[] doors = environment != null ? environment.GetDoors() : null;
        if (doors == null || doors.Length == 0)
        {
            return null;
        }
        return doors[(int)direction % doors.Length];
    }

    /// <summary>
    /// Counts a room placed from outside, such as the tutorial's first room, into the map; the
    /// first one is the root.
    /// </summary>
    void Record(Room room)
    {
        if (!m_boxes.Exists(box => box.m_room == room))
        {
            m_boxes.Add(new eMapData.eBoxData(GetRoomRect(room, room.transform.position), eMapData.eBoxType.Room, room));
        }
        if (!m_rooms.Contains(room))
        {
            if (m_rooms.Count == 0 && m_rootRoom == null)
            {
                m_rootRoom = room;
            }
            m_rooms.Add(room);
        }
    }

    void SetBoxType(Room room, eMapData.eBoxType type)
    {
        if (m_boxes == null)
        {
            return;
        }
        eMapData.eBoxData box = m_boxes.Find(item => item.m_room == room);
        if (box != null)
        {
            box.m_type = type;
        }
    }

    /// <summary>
    /// The box the room's floor covers with the room at position, from the floor shape's points or,
    /// failing that, the camera bounds.
    /// </summary>
    static Rect GetRoomRect(Room room, Vector2 position)
    {
        CollisionShape2D[] shapes = room.GetComponentsInChildren<CollisionShape2D>(true);
        Rect rect;
        if (shapes.Length > 0 && shapes[0].m_points != null && shapes[0].m_points.Count > 0)
        {
            List<Vector2> points = shapes[0].m_points;
            float xMin = points[0].x, xMax = points[0].x, yMin = points[0].y, yMax = points[0].y;
            foreach (Vector2 point in points)
            {
                xMin = Mathf.Min(xMin, point.x);
                xMax = Mathf.Max(xMax, point.x);
                yMin = Mathf.Min(yMin, point.y);
                yMax = Mathf.Max(yMax, point.y);
            }
            rect = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
        else
        {
            rect = new Rect(room.m_cameraBounds);
        }

        rect.center += position;
        if (rect.width > OVERLAP_MARGIN * 2f && rect.height > OVERLAP_MARGIN * 2f)
        {
            rect = Rect.MinMaxRect(rect.xMin + OVERLAP_MARGIN, rect.yMin + OVERLAP_MARGIN, rect.xMax - OVERLAP_MARGIN, rect.yMax - OVERLAP_MARGIN);
        }
        return rect;
    }

    static List<DoorData> GetFreeDoors(Room room)
    {
        List<DoorData> doors = room.m_doors != null ? room.m_doors.FindAll(door => door.m_room == null) : new List<DoorData>();
        Shuffle(doors);
        return doors;
    }

    List<Room> GetRoomsDeepestFirst()
    {
        List<Room> rooms = new List<Room>(m_rooms);
        Shuffle(rooms);
        rooms.Sort((a, b) => b.Depth - a.Depth);
        return rooms;
    }

    static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }
}
