/*
 * Runs one room of a generated level: its wall geometry, prop placement, pathfinding polygons,
 * fading as the player comes and goes, and locking its doors during an encounter. Awake records
 * the rects of props already placed and precomputes data for non-square bounds. BuildWalls then
 * seals doorless openings and splits back walls around doors. Update fades sprites, locks doors
 * while spawners, live enemies, hero battles or door locks are active, and reopens them
 * afterwards. m_propRects and m_propRectObjects are parallel lists that every spawn and removal
 * keeps index-aligned. The Find and GetDoorTo methods recurse through each door's neighbouring
 * room and skip only the room the search came from.
 */
using UnityEngine;
using System.Collections.Generic;

public class Room : MonoBehaviour
{
	/// <summary>
	/// Read by Update to drive fading, top-wall and wall-collision visibility, and by SpawnInRoom
	/// to decide whether new props start transparent.
	/// </summary>
	public void SetPlayerInRoom(bool inRoom)
	{
		m_playerInRoom = inRoom;
	}
	/// <summary>
	/// Set by Update once the hero is judged to be past the door threshold, and cleared by
	/// OnEntered so each entry must be detected again.
	/// </summary>
	public bool IsFullyInRoom()
	{
		return m_fullyInRoom;
	}
	/// <summary>
	/// m_doorsLocked is recomputed every Update, while the override stays set from
	/// CloseDoorsOverride until RemoveCloseDoorsOverride.
	/// </summary>
	public bool GetDoorsLocked()
	{
		return m_doorsLocked || m_overrideDoorsLocked;
	}
	/// <summary>
	/// Doors without a door object are openings that BuildWalls seals with a collider, so they are
	/// not counted.
	/// </summary>
	public int GetNumActiveDoors()
	{
		int num = 0;
		foreach (DoorData d in m_doors)
		{
			if (d.m_doorObject != null)
				num++;
		}
		return num;
	}
	/// <summary>
	/// Bounds points are relative to the room origin, so the world point is moved into room space
	/// before the polygon test.
	/// </summary>
	public bool IsPointInRoom(Vector2 point)
	{
		point -= (Vector2)transform.position;
		return Utils.IsPointInPolygon(point, m_roomBounds.m_points);
	}
    public void SetStairs(Stairs stairs)
    {
        m_stairs = stairs;
    }
    public List<Vector2> GetRoomBounds()
    {
        return m_roomBounds.m_points;
    }
	/// <summary>
	/// Parenting with worldPositionStays true leaves the body where it fell but makes it belong to
	/// the room; OnRoomFadedOut later despawns it. SpawnStoreTeleporter runs one second later and
	/// checks the conditions again, because they can change during the delay.
	/// </summary>
	public void OnHeroDeath(Transform hero)
	{
		if (m_deadHeroes == null)
			m_deadHeroes = new List<Transform>();
		m_deadHeroes.Add(hero);
		hero.SetParent(transform, true);

		if (ShouldSpawnStoreTeleporter())
		{
			Invoke("SpawnStoreTeleporter", 1.0f);
		}
	}
	public Rect GetCameraRect()
	{
		return m_cameraBoundsFinal;
	}
	public int GetMaxEnemies()
	{
		// The serialized default has three entries, so SystemBalance.Index must stay within the
		// array the inspector provides.
		return m_maxEnemiesBalanced[SystemBalance.Index];
	}
	public bool HasContent()
	{
		return m_hasContent;
	}
	public bool HasStairs()
	{
		return m_stairs != null;
	}
	public bool HasPortal()
	{
		return m_isPortalRoom;
	}
	public bool HasPowerups()
	{
		return m_isPowerupRoom;
	}
	public bool HasTraps()
	{
		return m_hasTraps;
	}
	public bool HasStoreTeleporter()
	{
		return m_storeTeleporter != null;
	}
	public PropStoreTeleporter GetStoreTeleporter()
	{
		return m_storeTeleporter;
	}

	/// <summary>
	/// The room is marked connected before the built guard, so repeated calls still mark it, but
	/// walls are only ever created once. Each door with no door object gets a box collider just
	/// outside the opening. A horizontal door (direction |x| &gt; 0.5) gives a wall DOOR_WIDTH wide
	/// and 18 high, otherwise 14 wide and DOOR_WIDTH high, both 50 deep. Example: room at (100,50),
	/// door at (10,0) with direction (1,0) puts the wall at (113,50) with scale (6,18,50).
	/// </summary>
	public void BuildWalls()
	{
		if (RoomConnected == false)
		{
			OnRoomConnected();
		}

		if (m_wallsBuilt == true)
			return;

		m_wallsBuilt = true;
		//Doors have wallGameObjects so spawn door walls first
		foreach (DoorData d in m_doors)
		{
			if (d.m_doorObject == null)
			{
				GameObject wall = new GameObject("Wall", typeof(BoxCollider));
				wall.layer = d.m_direction == DoorData.eDirection.Up ? 24 : 9;
				wall.transform.localPosition = (Vector2)transform.position + d.m_position + d.GetDirectionVector() * DOOR_WIDTH * 0.5f;
				wall.transform.localScale = new Vector3(Mathf.Abs(d.GetDirectionVector().x) > 0.5f ? DOOR_WIDTH : 14f, Mathf.Abs(d.GetDirectionVector().x) > 0.5f ? 18f : DOOR_WIDTH, 50f);
				if (m_wallContainer != null)
					wall.transform.parent = m_wallContainer.transform;

				// Up doors also get a second wall inside the top-wall container, shifted by
				// TOP_WALL_OFFSET, so the opening is sealed there too.
				if (d.m_direction == DoorData.eDirection.Up && m_topWallContainer != null)
				{
					GameObject wallTop = new GameObject("Wall", typeof(BoxCollider));
					wallTop.layer = 9;
					wallTop.transform.localPosition = (Vector2)transform.position + d.m_position + d.GetDirectionVector() * DOOR_WIDTH * 0.5f + Constants.TOP_WALL_OFFSET;
					wallTop.transform.localScale = new Vector3(Mathf.Abs(d.GetDirectionVector().x) > 0.5f ? DOOR_WIDTH : 14f, Mathf.Abs(d.GetDirectionVector().x) > 0.5f ? 18f : DOOR_WIDTH, 50f);
					wallTop.transform.parent = m_topWallContainer.transform;
				}
			}
		}

		// For a split back wall whose door has an object, the original sprite is clipped to the
		// part left of the door and a copy is clipped to the part right of it. This leaves a
		// 12-unit gap centred on the door's x. Example: a sprite 40 wide at room-relative x 0 and
		// a door at x 5 keep -20..-1 and 11..20.
		foreach (BackWallData w in m_walls)
		{
			if (w.m_split && m_doors[w.m_door].m_doorObject != null)
			{
				GameObject otherSplitterObject = new GameObject("Splitter");
				exClipping myClipping = otherSplitterObject.AddComponent<exClipping>();
				myClipping.transform.parent = w.m_sprite.transform;							//Parent under sprite so clip plane uses sprite verts
				myClipping.transform.localPosition = Vector3.zero;

				Vector2 doorPosition = m_doors[w.m_door].m_position;
				myClipping.isDyanmic = true;
				float roomX = w.m_sprite.transform.position.x - transform.position.x;
				// The rect starts at y 0, so after the height is set its centre sits half the
				// sprite height above the clip's local origin.
				Rect newBounds = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
				newBounds.xMin = -w.m_sprite.width * 0.5f;
				newBounds.xMax = doorPosition.x - 6.0f - roomX;
				newBounds.height = w.m_sprite.height;			// Height same as original
				myClipping.transform.localPosition = newBounds.center;
				myClipping.width = newBounds.width;
				myClipping.height = newBounds.height;

				Vector3 wallPos = w.m_sprite.transform.position;
				wallPos.z = 0.0f;
				// The copy is expected to carry the Splitter child that was just parented under
				// the sprite, which is why its exClipping is looked up rather than added.
				GameObject otherSplitter = ExtentionsMethodsPool.Spawn(w.m_sprite.gameObject, wallPos, Quaternion.identity, transform);
				exClipping otherSplitterClipping = otherSplitter.GetComponentInChildren<exClipping>();

				newBounds.xMin = doorPosition.x + 6.0f - roomX;
				newBounds.xMax = w.m_sprite.width * 0.5f;
				otherSplitterClipping.transform.localPosition = newBounds.center;
				otherSplitterClipping.width = newBounds.width;
				otherSplitterClipping.height = newBounds.height;

				// Each clipping clips only its own sprite's plane, so the two halves do not cut
				// each other.
				myClipping.AddPlane((w.m_sprite.transform as Transform).GetComponent<exPlane>());
				otherSplitterClipping.AddPlane(otherSplitter.GetComponent<exPlane>());

				ColorTinterBase colorTinter = w.m_sprite.GetComponent<ColorTinterBase>();
				if (colorTinter != null)
				{
					colorTinter.ReapplyTint();
				}
			}
		}
		// Done here because the camera bounds depend on which doors have a connected room.
		CalculateCameraBoundsFinal();

	}

	public void OnRoomConnected()
	{
		RoomConnected = true;
	}

	public Pathfinder GetPathfinder()
	{
		return m_pathfinder;
	}
	/// <summary>
	/// Builds a fresh pathfinder each call. The floor comes from the bounds or the override,
	/// shifted to world space. Then the temporary obstacle is added, then the world bounding box of
	/// each child collider on a masked layer, except the room-bounds collider and the two wall
	/// containers' walls. Links are calculated last.
	/// </summary>
	public void InitPathfinder()
	{
		m_pathfinder = new Pathfinder();

		//Add polygon points for floor
		Vector2[] points = m_pathfinderPointsOverride == null ? m_roomBounds.m_points.ToArray() : (Vector2[])m_pathfinderPointsOverride.Clone();
		// A copy of the override array is shifted, so running InitPathfinder again with the same
		// override adds the room offset only once.
		for (int i = 0; i < points.Length; ++i)
			points[i] += (Vector2)transform.position;
		// The floor polygon is the only one added with flag false; every later polygon uses true.
		m_pathfinder.AddPolygon(points, false);
		if (m_temporaryPathfindingObstacle != null)
			m_pathfinder.AddPolygon(m_temporaryPathfindingObstacle, true);

		//Add polygon points for colliders
		Collider[] colliders = transform.GetComponentsInChildren<Collider>();
		foreach (Collider c in colliders)
		{
			// Layer test example: a collider on layer 9 gives 1 << 9 = 512, which the default mask
			// includes.
			if (((1 << c.gameObject.layer) & m_pathfinderColliderMask) != 0 &&	// Check this collider's layer is on the mask
				c != m_roomBounds.GetComponent<Collider>() &&					// Hasn't be created from the room bounds (added above)
				(m_wallContainer == null || c.transform.parent != m_wallContainer.transform) &&				// Isn't a main room wall
				(m_topWallContainer == null || c.transform.parent != m_topWallContainer.transform))				// Isn't a top room wall
			{
				// Uses the collider's world-space bounding box, so a rotated collider contributes
				// its enclosing axis-aligned rect, with corners in min-min, min-max, max-max,
				// max-min order.
				m_pathfinder.AddPolygon(new Vector2[] { new Vector2(c.bounds.min.x, c.bounds.min.y), new Vector2(c.bounds.min.x, c.bounds.max.y), new Vector2(c.bounds.max.x, c.bounds.max.y), new Vector2(c.bounds.max.x, c.bounds.min.y) }, true);
			}
		}
		// Run after every polygon is in; AddTemporaryPathfindingObstacle runs it again after
		// adding to a live pathfinder.
		m_pathfinder.CalculateLinks(0);
	}

	/// <summary>
	/// Points must be room-relative because InitPathfinder adds the room position. The override
	/// takes effect on the next InitPathfinder.
	/// </summary>
	public void OverridePathfinderPoints(Vector2[] pointsOverride)
	{
		m_pathfinderPointsOverride = pointsOverride;
	}

	/// <summary>
	/// Takes effect on the next InitPathfinder; the default covers layers 4, 9, 22 and 24.
	/// </summary>
	public void OverridePathfinderColliderMask(int mask)
	{
		m_pathfinderColliderMask = mask;
	}

	/// <summary>
	/// Only one obstacle is stored, and its vertices are not offset, so they are used as world
	/// positions. A live pathfinder gets it at once. A replaced obstacle stays in the live
	/// pathfinder until the next rebuild.
	/// </summary>
	public void AddTemporaryPathfindingObstacle(Vector2[] verts)
	{
		m_temporaryPathfindingObstacle = verts;
		if (m_pathfinder != null)
		{
			m_pathfinder.AddPolygon(m_temporaryPathfindingObstacle, true);
			m_pathfinder.CalculateLinks(0);
		}
	}

	/// <summary>
	/// Instead of taking out one polygon, the whole pathfinder is rebuilt without the obstacle, and
	/// only if one was already built.
	/// </summary>
	public void RemoveTemporaryPathfindingObstacle()
	{
		m_temporaryPathfindingObstacle = null;
		if (m_pathfinder != null)
		{
			InitPathfinder();
		}
	}

	/// <summary>
	/// A null object is stored alongside the rect so both lists stay index-aligned.
	/// </summary>
	public void AddPropRect(Rect propRect)
	{
		m_propRects.Add(propRect);
		m_propRectObjects.Add(null);
	}

	/// <summary>
	/// Returns how many props were actually placed. Each of the num attempts draws a prefab from
	/// the group; a null prefab or a failed placement is not retried.
	/// </summary>
	public int SpawnProps(SpawnGroup group, int num)
	{
		int numSpawned = 0;
		if (group == null)
			return 0;
		for (int i = 0; i < num; ++i)
		{
			GameObject prefab = group.GetObject();
			if (prefab && SpawnInRoom(prefab) != null)
				++numSpawned;
		}
		return numSpawned;
	}


	/// <summary>
	/// The request is clamped to GetMaxEnemies, and each spawner is tried twice before it is
	/// skipped. Example: asking for 15 with a max of 10 makes 10 placement slots. Any success sets
	/// m_shouldSpawnEnemies, though Update recomputes that flag from the spawners each frame.
	/// </summary>
	public int SpawnEnemySpawners(int baseEnemyCount)
	{
		int spawnersSpawned = 0;
		baseEnemyCount = Mathf.Min(GetMaxEnemies(), baseEnemyCount);
		int spawnersToPlace = baseEnemyCount;
		for (int i = 0; i < spawnersToPlace; ++i)
		{
			GameObject obj = SpawnInRoom(SystemLevel.PrefabPropSpawner);
			if (obj == null)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Failed to spawn spawner, retrying");
				obj = SpawnInRoom(SystemLevel.PrefabPropSpawner);
			}
			if (obj == null && Debug.isDebugBuild)
				Debug.Log("Failed to spawn spawner.");
			if (obj != null)
			{
				obj.GetComponent<PropSpawner>().Initialise();
				m_activeSpawners.Add(obj.GetComponent<PropSpawner>());
				++spawnersSpawned;
			}
		}
		if (spawnersSpawned > 0)
		{
			m_shouldSpawnEnemies = true;
		}else if (spawnersToPlace > 0 && Debug.isDebugBuild)
			Debug.Log("Failed to spawn spawners - couldn't find position");

		return spawnersSpawned;
	}

	public void AddEnemySpawner(PropSpawner spawner)
	{
		m_activeSpawners.Add(spawner);
	}

	public void MsgAddDoorLock(IDoorLock doorLock)
	{
		m_doorLocks.Add(doorLock);
	}

	/// <summary>
	/// With no locks or spawners left, Update sees no encounter and reopens the doors once the
	/// short wait timer runs out.
	/// </summary>
	public void DebugUnlockDoors()
	{
		m_doorLocks.Clear();
		m_activeSpawners.Clear();
		m_shouldSpawnEnemies = false;
	}

	/// <summary>
	/// Counts spawners whose Used flag is still false; Update treats any such spawner as an active
	/// encounter.
	/// </summary>
	public int GetNumUnspawnedEnemies()
	{
		int numAlive = 0;
		foreach (PropSpawner ps in m_activeSpawners)
		{
			if (ps.Used == false)
				numAlive++;
		}

		return numAlive;
	}

	/// <summary>
	/// Returns the first door facing that way, or null if there is none.
	/// </summary>
	public DoorData FindDoor(DoorData.eDirection direction)
	{
		foreach (DoorData d in m_doors)
			if (d.m_direction == direction)
				return d;
		return null;
	}


    public int Depth
    {
        get{ return m_depth; }
        // Corridors store one less than the given value for positive depths. Example: setting 3 on
        // a corridor stores 2, while setting 0 stores 0.
        set { m_depth = m_corridor && value > 0 ? value - 1 : value; }
    }
    public bool RoomConnected
    {
        get{ return m_roomConnected; }
        set { m_roomConnected = value; }
    }

	public bool GetSeenRoom()
	{
		return m_seenRoom;
	}

	public int GetTimesVisited()
	{
		return m_timesVisited;
	}

	/// <summary>
	/// Clearing m_fullyInRoom makes Update re-detect the hero crossing the threshold before doors
	/// can lock.
	/// </summary>
	public void OnEntered()
	{
		m_fullyInRoom = false;
		m_timesVisited++;
	}

	/// <summary>
	/// Runs its body only once per room. The visit count is reset to 0, so visits counted by
	/// OnEntered before the first sighting are dropped.
	/// </summary>
	public void OnEnteredFirstTime()
	{
		if (!m_seenRoom)
		{
			m_seenRoom = true;
			m_timesVisited = 0;
			gameObject.layer = 0;        // Room layer mask

            SetHidden(false);

			foreach (DoorData door in m_doors)
			{
				if (door.m_doorObject != null)
					door.m_doorObject.OnRoomSeen();
			}
		}
	}

	/// <summary>
	/// Includes inactive children, so every exSprite under the room is toggled. Revealing also
	/// activates door objects; hiding leaves them as they are.
	/// </summary>
	public void SetHidden(bool hidden)
	{
		gameObject.layer = hidden ? 12 : 0; // HiddenRoom : Level

		//Set renderers to disable
		exSprite[] sprites = transform.GetComponentsInChildren<exSprite>(true);
		foreach (exSprite sprite in sprites)
		{
			sprite.enabled = !hidden;
		}

		if (!hidden)
		{
			foreach (DoorData door in m_doors)
			{
				if (door.m_doorObject)
					door.m_doorObject.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// A temporary SpawnConstraints on this object reuses the placement search. Vector2.zero
	/// signals failure, and the second attempt ignores props, so the result can still be zero.
	/// Object.Destroy removes the component at the end of the frame.
	/// </summary>
	public Vector2 CalcRandomPointInRoom(float offsetFromWall = 10f)
	{
		SpawnConstraints sc = gameObject.AddComponent<SpawnConstraints>();
		sc.SetBounds(offsetFromWall);
		Vector2 p = sc.GetSpawnPosition(m_roomBounds, m_propRects, m_nonSquareBounds, m_boundsPointData);
		if (p == Vector2.zero)
		{
			//If we didn't find a valid position try again while ignoring props
			p = sc.GetSpawnPosition(m_roomBounds, null, m_nonSquareBounds, m_boundsPointData);
		}
		Object.Destroy(sc);
		return p;
	}

	public Vector2 CalcRandomPointInRoomIgnoreProps(float offsetFromWall)
	{
		SpawnConstraints sc = gameObject.AddComponent<SpawnConstraints>();
		sc.SetBounds(offsetFromWall);
		Vector2 p = sc.GetSpawnPosition(m_roomBounds, null, m_nonSquareBounds, m_boundsPointData);
		Object.Destroy(sc);
		return p;
	}

	/// <summary>
	/// Placement uses the prefab's own SpawnConstraints; a prefab without one cannot be spawned
	/// this way. When a duplicate cap is set, the tally in m_duplicateProps grows by 1 before the
	/// position search, so a failed placement still counts toward the cap.
	/// </summary>
	public GameObject SpawnInRoom(GameObject prefab)
	{
		SpawnConstraints sc = prefab.GetComponent<SpawnConstraints>();
		if (sc == null)
			return null;
		if (sc.GetMaxDuplicates() > 0)
		{
			if (m_duplicateProps.GetTimeRemaining(sc) >= sc.GetMaxDuplicates())
				return null;//Don't spawn our prop, it already has its max af duplicates
			m_duplicateProps.AddAdditive(sc, 1.0f);
		}

		Vector3 pos = (Vector3)sc.GetSpawnPosition(m_roomBounds, m_propRects, m_nonSquareBounds, m_boundsPointData);

		// A zero position is the search's failure signal.
		if (pos == Vector3.zero)
			return null;

		// The prefab's bounds rect is moved to the chosen position and recorded so later searches
		// avoid it. The spawned object is added to the parallel list at the same index.
		Rect propRect = sc.GetBoundsRect();
		propRect.center += (Vector2)pos;
		m_propRects.Add(propRect);
		pos.z = sc.GetZDepth();
		GameObject obj = ExtentionsMethodsPool.Spawn(prefab, pos, Quaternion.identity, transform);
		m_propRectObjects.Add(obj);

		// With the player elsewhere, every child sprite except the room's own is made transparent,
		// including the new prop, so it matches the faded walls. Update restores the alpha when
		// wall alpha next changes.
		if (!m_playerInRoom)
		{
			exSprite[] sprites = base.transform.GetComponentsInChildren<exSprite>(true);
			exSprite sprite = null;
			for (int i = 0; i < sprites.Length; ++i)
			{
				sprite = sprites[i];
				if (sprite != m_sprite)
				{
					sprite.color = sprite.color.WithAlpha(0.0f);
				}
			}
		}

		return obj;
	}

	/// <summary>
	/// No duplicate limit or free-space search applies here. The prop rect and the object are recorded
	/// only if the prefab has constraints, so the lists stay in step.
	/// </summary>
	public GameObject SpawnInRoom(GameObject prefab, Vector3 position)
	{
		SpawnConstraints sc = prefab.GetComponent<SpawnConstraints>();
		if (sc != null)
		{
			Rect propRect = sc.GetBoundsRect();
			propRect.center += (Vector2)position;
			m_propRects.Add(propRect);
		}
		GameObject obj = ExtentionsMethodsPool.Spawn(prefab, position, Quaternion.identity, transform);
		if (sc != null)
			m_propRectObjects.Add(obj);

		return obj;
	}

	/// <summary>
	/// Removes the rect and the object at the same index, so the lists stay aligned; an unknown
	/// instance is ignored.
	/// </summary>
	public void RemovePropRect(GameObject propInstance)
	{
		int index = m_propRectObjects.FindIndex( obj => { return obj == propInstance; });
		if (index >= 0)
		{
			m_propRects.RemoveAt(index);
			m_propRectObjects.RemoveAt(index);
		}
	}

	/// <summary>
	/// Depth-first search through neighbours. It returns this room's door on the first branch found
	/// to reach stairs, not necessarily the nearest one.
	/// </summary>
	public DoorData GetDoorToStairs(Room prevRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room.m_stairs != null)
				{
					return door;
				}
				else if (door.m_room.GetDoorToStairs(this) != null)
				{
					return door;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Starts with this room as the one to skip, so every neighbour is searched.
	/// </summary>
	public DoorData GetDoorTo(Room targetRoom)
	{
		return GetDoorTo(this, targetRoom);
	}

    /// <summary>
    /// Tests each neighbour and then that neighbour's own branch; this room itself is never tested.
    /// </summary>
    public Room FindRoomWithPoint(Vector2 point, Room fromRoom)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != fromRoom && door.m_room != null)
			{
				if (door.m_room.IsPointInRoom(point))
				{
					return door.m_room;
				}
				else
				{
					Room r = door.m_room.FindRoomWithPoint(point, this);
					if (r != null)
						return r;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Depth-first; returns the first powerup room reached, or null.
	/// </summary>
	public Room FindPowerupRoom(Room fromRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != fromRoom && door.m_room != null)
			{
				if (door.m_room.m_isPowerupRoom)
				{
					return door.m_room;
				}
				else
				{
					Room r = door.m_room.FindPowerupRoom(this);
					if (r != null)
						return r;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Looks only at direct neighbours, without recursion.
	/// </summary>
	public bool HasDoorToPowerupRoom(Room fromRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != fromRoom && door.m_room != null)
			{
				if (door.m_room.m_isPowerupRoom)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the door toward the first room found that has a powerup room as a direct neighbour.
	/// </summary>
	public DoorData GetDoorToPowerupRoomEntrance(Room prevRoom)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room.HasDoorToPowerupRoom(prevRoom))
				{
					return door;
				}
				else if (door.m_room.GetDoorToPowerupRoomEntrance(this) != null)
				{
					return door;
				}
			}
		}
		return null;
	}


	/// <summary>
	/// Same search as GetDoorToStairs, with a powerup room as the target.
	/// </summary>
	public DoorData GetDoorToPowerupRoom(Room prevRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room.m_isPowerupRoom)
				{
					return door;
				}
				else if (door.m_room.GetDoorToPowerupRoom(this) != null)
				{
					return door;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// A neighbour holding a teleporter is returned at once, leaving distance unchanged. Otherwise
	/// every branch is searched with distance + 1, and the smallest result wins. Example: called
	/// with 0, where neighbour B's neighbour C has the teleporter: B is given 1, returns at once,
	/// and distance becomes 0 + 1 = 1.
	/// </summary>
	public DoorData GetDoorToStoreTeleporter(Room prevRoom, ref int distance)
	{
		int minDistance = int.MaxValue;
		DoorData outDoor = null;
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room.HasStoreTeleporter())
				{
					return door;
				}
				else
				{
					int dist = distance + 1;
					if (door.m_room.GetDoorToStoreTeleporter(this, ref dist) != null)
					{
						if (dist < minDistance || outDoor == null)
						{
							outDoor = door;
							minDistance = dist;
						}
					}

				}
			}
		}
		if (outDoor != null)
		{
			distance += minDistance;
			return outDoor;
		}
		return null;
	}

	/// <summary>
	/// Depth-first; returns the first portal room reached, or null.
	/// </summary>
	public Room FindPortalRoom(Room fromRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != fromRoom && door.m_room != null)
			{
				if (door.m_room.m_isPortalRoom)
				{
					return door.m_room;
				}
				else
				{
					Room r = door.m_room.FindPortalRoom(this);
					if (r != null)
						return r;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetDoorToStairs, with a portal room as the target.
	/// </summary>
	public DoorData GetDoorToPortalRoom(Room prevRoom = null)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room.m_isPortalRoom)
				{
					return door;
				}
				else if(door.m_room.GetDoorToPortalRoom(this) != null)
				{
					return door;
				}
			}
		}
		return null;
	}


	/// <summary>
	/// First door that leads to a connected room, or null.
	/// </summary>
	public DoorData GetFirstDoor()
	{
		return m_doors.Find(door => { return door.m_room != null; });
	}

	/// <summary>
	/// Same shortest-branch scheme as GetDoorToStoreTeleporter. The target is a neighbour that has
	/// not been seen and is not a powerup room.
	/// </summary>
	public DoorData GetDoorToUnopenedDoor(Room prevRoom, ref int distance)
	{
		int minDistance = int.MaxValue;
		DoorData outDoor = null;
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (!door.m_room.m_seenRoom && !door.m_room.HasPowerups())
				{
					return door;
				}
				else
				{
					int dist = distance + 1;
					if (door.m_room.GetDoorToUnopenedDoor(this, ref dist) != null)
					{
						if (dist < minDistance || outDoor == null)
						{
							outDoor = door;
							minDistance = dist;
						}
					}

				}
			}
		}
		if (outDoor != null)
		{
			distance += minDistance;
			return outDoor;
		}
		return null;
	}

	/// <summary>
	/// While the override is set, GetDoorsLocked stays true and Update skips its reopening step,
	/// until RemoveCloseDoorsOverride.
	/// </summary>
	public void CloseDoorsOverride(bool instant = false)
	{
		m_overrideDoorsLocked = true;
		CloseDoors(instant);
	}

	public void RemoveCloseDoorsOverride()
	{
		m_overrideDoorsLocked = false;
	}

	/// <summary>
	/// Forced to be instant during a hero battle. Only one slam sound, the first door's, is played.
	/// Setting m_hasLockedDoors stops Update from slamming the doors again.
	/// </summary>
	public void CloseDoors(bool instant = false)
    {
		AudioCue slamSound = null;
		instant |= SystemLevel.GetHeroBattleActive();
		foreach (DoorData door in m_doors)
		{
			if (door.m_doorObject!=null)
			{
				door.m_doorObject.Slam(true, false, instant);
				if (slamSound == null && !instant)
					slamSound = door.m_doorObject.m_soundClose;
			}
		}
		if (m_stairs!=null)
		{
			m_stairs.Close();
		}
		if (slamSound && !instant)
			SystemAudio.Play(slamSound, transform);

		m_hasLockedDoors = true;
    }

	/// <summary>
	/// Same placement as SpawnStoreTeleporter, but without the ShouldSpawnStoreTeleporter checks,
	/// and it can link a powerup room.
	/// </summary>
	public void ManuallySpawnStoreTeleporter(Transform deadHero, Room powerupRoom)
	{
		// The offset depends on facing: a hero at (20,5) with non-negative x scale gives (17,6),
		// while a flipped hero gives (23,6).
		Vector2 position = deadHero.position + (deadHero.localScale.x >= 0.0f ? STORE_TELEPORTER_OFFSET : STORE_TELEPORTER_OFFSET_FLIPPED);
		position = FindClosestPointInRoom(position, Constants.Get.m_prefabStoreTeleporter.GetComponent<SpawnConstraints>());
		GameObject obj = ExtentionsMethodsPool.Spawn(Constants.Get.m_prefabStoreTeleporter, position, Quaternion.identity, transform);
		if (obj != null)
		{
			m_storeTeleporter = obj.GetComponent<PropStoreTeleporter>();
		}
		if (powerupRoom != null)
		{
			m_storeTeleporter.SetPowerupRoom(powerupRoom);
		}
	}
	/// <summary>
	/// Caches the sprite and bounds, starts camera bounds from the authored rect, hides the top
	/// walls, and records constraint rects of props already in the room with null objects. For
	/// non-square rooms it precomputes per-vertex data.
	/// </summary>
	void Awake()
    {
		m_sprite = GetComponent<exSprite>();

		m_roomBounds = gameObject.GetComponentInChildren<CollisionShape2D>();
		m_cameraBoundsFinal = m_cameraBounds;

		//Hide top room
		if(m_topWallContainer != null)
			m_topWallContainer.SetActive(false);

		//Register the bounds of spawn constraints already in the room
		SpawnConstraints[] constraintsFound = GetComponentsInChildren<SpawnConstraints>(true);
		foreach (SpawnConstraints sc in constraintsFound)
		{
			Rect r = sc.GetBoundsRect();
			// Moved by the prop's world position, matching SpawnInRoom, which offsets rects by the
			// spawn position.
			r.center += (Vector2)sc.transform.position;
			m_propRects.Add(r);
			m_propRectObjects.Add(null);
		}

		if (m_nonSquareBounds)
		{
			//Pre-Calculate verts
			m_boundsPointData = new BoundsPointData[m_roomBounds.m_points.Count];
			int numPoints = m_boundsPointData.Length;
			for (int i = 0; i < numPoints; ++i)
			{
				m_boundsPointData[i] = new BoundsPointData(m_roomBounds.m_points[i],
														   m_roomBounds.m_points[Utils.Repeat(i - 1, numPoints)],
														   m_roomBounds.m_points[Utils.Repeat(i + 1, numPoints)]);
				if (i > 0)
					m_boundsPointData[i].PreCalc(m_boundsPointData[i - 1]);

			}
			// Vertex 0 needs the last entry, which only exists after the loop finishes.
			m_boundsPointData[0].PreCalc(m_boundsPointData[numPoints - 1]);
		}
	}

    /// <summary>
    /// Runs in phases each frame: releasing lock barriers, fading, wall visibility, encounter
    /// detection, locking once the hero is fully inside, and reopening when the encounter ends.
    /// </summary>
    void Update()
    {
		//Handle door lock updates
		if (m_doorLockEffectPrefabFront)
		{
			// Only counts as blocked while the barrier in use is the standard front barrier. Once
			// the locks release, every effect plays Unlock, and clearing the prefab stops this
			// check.
			bool locksReleased = true;
			foreach (IDoorLock doorLock in m_doorLocks)
			{
				if (doorLock.GetLocked() && m_doorLockEffectPrefabFront == Constants.Get.m_prefabDoorLockBarrierFront)
				{
					locksReleased = false;
					break;
				}
			}
			if (locksReleased)
			{
				foreach (AnimStateMachine anim in m_doorLockEffects)
				{
					if (anim != null)
					{
						anim.SetStateIfFound("Unlock");
					}
				}
				m_doorLockEffectPrefabFront = null;
			}
		}


		// Grows every frame and is reset while the player is inside. It is used below to keep wall
		// collision for COLLISION_OFF_AFTER_TIME after the player leaves.
		m_timeOutsideRoom += Time.deltaTime;

		//Handle fading
		float prevWallAlpha = m_wallAlpha;
		float prevFloorAlpha = m_floorAlpha;
		// The alphas start at -1, so the first frame with the player inside clamps them to 0.
		// Example: a 0.5 s fade-in at 0.02 s per frame adds 0.04 per frame, reaching 1 in 25
		// frames. Fading out stops at 0 for walls and at the floor fade-out alpha for the floor.
		if (m_seenRoom)
		{
			if (m_playerInRoom)
			{
				m_timeOutsideRoom = 0.0f;
				m_floorAlpha += Time.deltaTime * 1.0f / SystemLevel.GetRoomFadeInTime();
				m_wallAlpha += Time.deltaTime * 1.0f / SystemLevel.GetRoomFadeInTime();
				m_floorAlpha = Mathf.Clamp01(m_floorAlpha);
				m_wallAlpha = Mathf.Clamp01(m_wallAlpha);
			}
			else if (m_wallAlpha > 0.0f || m_floorAlpha > SystemLevel.GetFloorFadeOutAlpha())
			{
				m_wallAlpha -= Time.deltaTime * 1.0f / SystemLevel.GetWallFadeOutTime();
				m_floorAlpha -= Time.deltaTime * 1.0f / SystemLevel.GetFloorFadeOutTime();
				m_wallAlpha = Mathf.Clamp01(m_wallAlpha);
				m_floorAlpha = Mathf.Clamp(m_floorAlpha, SystemLevel.GetFloorFadeOutAlpha(), 1.0f);
				// Runs on every fading frame once wall alpha is 0, until the floor also reaches
				// its lowest alpha.
				if (m_wallAlpha == 0)
					OnRoomFadedOut();
			}
		}
		else
		{
			m_wallAlpha = 0.0f;
			m_floorAlpha = 0.0f;
		}
		// The third argument is this room's floor alpha if it is at least as opaque as the
		// neighbour's floor, otherwise 1. Doors with no neighbour always use the floor alpha, and
		// doors without sprites are skipped.
		if (m_floorAlpha != prevFloorAlpha)
		{
			foreach (DoorData door in m_doors)
			{
				bool doorOver = true;
				if (door.m_room != null)
				{
					doorOver = m_floorAlpha >= door.m_room.m_floorAlpha;
				}
				if (door.m_doorObject && door.m_doorObject.GetComponentsInChildren<exSprite>(true).Length > 0)
				{
					door.m_doorObject.SetDoorAlpha(this, m_floorAlpha, doorOver ? m_floorAlpha : 1.0f);
				}
			}
		}

		// The room's own sprite takes the floor alpha, and every other child sprite takes the wall
		// alpha and is disabled at zero. Tinters are forced to reapply, and depth handlers are
		// switched off while invisible. The floor sprite is only updated here, when wall alpha
		// changes.
		if (m_wallAlpha != prevWallAlpha)
		{
			Color col = m_sprite.color;
			col.a = m_floorAlpha;
			m_sprite.color = col;
			col.a = m_wallAlpha;

			exSprite[] sprites = GetComponentsInChildren<exSprite>(true);
			exSprite sprite = null;
			for (int i = 0; i < sprites.Length; ++i)
			{
				sprite = sprites[i];
				if (sprite != m_sprite)
				{
					if (sprite.enabled != m_wallAlpha > 0.0f)
						sprite.enabled = m_wallAlpha > 0.0f;
					sprite.color = sprite.color.WithAlpha(m_wallAlpha);
				}
			}
			ColorTinterBase[] tints = GetComponentsInChildren<ColorTinterBase>(true);
			for (int i = 0; i < tints.Length; ++i)
			{
				ColorTinterBase tinter = tints[i];
				if (tinter.enabled)
				{
					//Must force an update
					tints[i].OnSpriteColorChange();
				}
			}

			//Disable/Enable depth handlers 
			foreach (DepthHandler dh in GetComponentsInChildren<DepthHandler>(true))
			{
				if (dh.enabled != m_wallAlpha > 0.0f)
					dh.enabled = m_wallAlpha > 0.0f;
			}

		}

		//Handle showing top wall
		if (m_topWallContainer != null &&
			m_playerInRoom != m_topWallContainer.activeSelf)
		{
			m_topWallContainer.SetActive(m_playerInRoom);
		}

		//Handle Show Walls
		if (m_wallContainer != null && SystemLevel.MapGenerator.GetFinished() &&
			m_playerInRoom != m_wallContainer.activeSelf)
		{
			m_wallContainer.SetActive(m_timeOutsideRoom < COLLISION_OFF_AFTER_TIME);
		}

		//Handle door locks
		m_shouldSpawnEnemies = GetNumUnspawnedEnemies() > 0;
		bool enemiesAlive = GetNumUnspawnedEnemies() + SystemLevel.GetEnemiesAlive()> 0;
		bool encounterActive = enemiesAlive || SystemLevel.GetHeroBattleActive() || m_shouldSpawnEnemies;
		if (encounterActive)
		{
			m_noEnemiesRemainTimer = ENCOUNTER_OVER_WAIT_TIME;
		}
		else
		{
			m_noEnemiesRemainTimer -= Time.deltaTime;
			encounterActive = m_noEnemiesRemainTimer > 0.0f;
		}

		//Handle doors themselves being locked
		bool doorsLocked = GetDoorsLocksActive();

		bool lockDoors = encounterActive || doorsLocked || m_bossRoom || m_overrideDoorsLocked;
		// Rooms with no door objects (unless a boss room), or already locked during an encounter,
		// count as fully entered at once. Otherwise the nearest door is found, with boss rooms
		// including doors without objects.
		if (m_seenRoom && m_playerInRoom)
		{
			//Set this room to fullyInRoom if it has no doors...
			bool hasNoDoors = true;
			foreach (DoorData door in m_doors)
			{
				if (door.m_doorObject != null)
				{
					hasNoDoors = false;
					break;
				}
			}
			if ((m_hasLockedDoors && encounterActive) ||
				(hasNoDoors && !m_bossRoom))
			{
				m_fullyInRoom = true;
			}
			else
			{
				//If not fully in the room, check if we've moved fully into one
				float shortestDist = float.MaxValue;
				DoorData closestDoor = null;
				GameObject heroObj = SystemLevel.GetHeroObject();
				if (heroObj != null)
				{
					foreach (DoorData door in m_doors)
					{
						//Find shortest dist from any lockedDoor
						if (door.m_doorObject != null || m_bossRoom)
						{
							float dist = ((Vector2)heroObj.transform.position - (door.m_position + (Vector2)transform.position)).sqrMagnitude;
							if (dist < shortestDist)
							{
								shortestDist = dist;
								closestDoor = door;
							}
						}
					}
				}

				if (closestDoor != null && heroObj != null)
				{
					// Rechecked while not yet fully in, or, outside boss rooms, while within 10
					// units of a door (100 is the squared distance).
					if (m_fullyInRoom == false || (shortestDist < 100.0f && !m_bossRoom))
					{
						bool horizontal = closestDoor.m_direction == DoorData.eDirection.Left || closestDoor.m_direction == DoorData.eDirection.Right;
						float requiredDist = horizontal ? SLAM_DOOR_AT_DIST_HORIZ : SLAM_DOOR_AT_DIST_VERT;
						// The dot measures how far past the door the hero stands along the negated
						// direction vector. Example: 5 units in through a horizontal door exceeds
						// the required 4, so the hero is fully in.
						float dot = Vector2.Dot(-closestDoor.GetDirectionVector(), (Vector2)heroObj.transform.position - (closestDoor.m_position + (Vector2)transform.position));
						m_fullyInRoom = dot > requiredDist;
						if (lockDoors && !m_hasLockedDoors)
						{
							// Sent on each checked frame while the doors are due to lock but have
							// not yet locked, carrying the negated door direction.
							heroObj.SendMessage("MsgEnterRoom", -closestDoor.GetDirectionVector());
						}
					}
				}
			}
		}
		// Happens once per lock cycle. Boss rooms set the flag but skip slamming, stairs and
		// barriers.
		if (m_fullyInRoom && lockDoors && !m_hasLockedDoors)
		{
			m_hasLockedDoors = true;
			if (!m_bossRoom)
			{
				bool instantEffect = SystemLevel.GetHeroBattleActive();
				foreach (DoorData door in m_doors)
				{
					if (door.m_doorObject != null)
					{
						door.m_doorObject.Slam(encounterActive, doorsLocked, instantEffect);
					}
				}
				if(m_stairs!=null)
				{
					m_stairs.Close();
				}

				//Spawn locked door barriers
				m_doorLockEffectPrefabFront = null;
				// Barriers are chosen only if some lock is currently locked, and both prefabs are
				// set together from the first one. Up and down doors use the front barrier, left
				// and right doors the side barrier. Right doors are mirrored with a negative x
				// scale.
				GameObject doorLockEffectPrefabSide = null;
				foreach (IDoorLock lockObject in m_doorLocks)
				{
					if (lockObject.GetLocked())
					{
						if (m_doorLockEffectPrefabFront == null)
						{
							m_doorLockEffectPrefabFront = Constants.Get.m_prefabDoorLockBarrierFront;
						}
						if (doorLockEffectPrefabSide == null)
						{
							doorLockEffectPrefabSide = Constants.Get.m_prefabDoorLockBarrierSide;
						}
					}
					if (m_doorLockEffectPrefabFront != null && doorLockEffectPrefabSide != null)
					{
						break;//We've got all we need
					}
				}

				foreach(DoorData door in m_doors)
				{
					if (door.m_room != null)
					{
						GameObject prefab = door.m_direction == DoorData.eDirection.Down || door.m_direction == DoorData.eDirection.Up ? m_doorLockEffectPrefabFront : doorLockEffectPrefabSide;
						if (prefab != null)
						{
							GameObject doorLockEffect = ExtentionsMethodsPool.SpawnBegin(prefab, (Vector2)transform.position + door.m_position, Quaternion.identity);
							doorLockEffect.transform.parent = this.transform;
							if (door.m_direction == DoorData.eDirection.Right)
							{
								doorLockEffect.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
							}
							// Stored so the release check above can play Unlock on each effect.
							m_doorLockEffects.Add(doorLockEffect.GetComponent<AnimStateMachine>());
							ExtentionsMethodsPool.SpawnFinalize(doorLockEffect);
						}
					}
				}
			}
		}

		//Handle opening doors at end of encounter
		bool encounterEnded = false;
		// Skipped for boss rooms and while the override holds. Doors are reopened only where the
		// neighbour is not holding its own locked doors with the player inside. Opening requires
		// the encounter to be over, and unblocking requires the locks to be released.
		if (m_seenRoom && m_hasLockedDoors && !m_bossRoom && !m_overrideDoorsLocked)
		{
			if (!encounterActive || !doorsLocked)
			{
				AudioCue doorOpenSound = null;
				//Open connected doors which aren't held locked by the neighbouring room
				foreach (DoorData door in m_doors)
				{
					if (door.m_doorObject)
					{
						if (door.m_room == null || !door.m_room.m_playerInRoom || !door.m_room.GetDoorsLocked())
						{
							if (!encounterActive && !door.m_doorObject.GetOpen())
							{
								door.m_doorObject.Open();
								doorOpenSound = door.m_doorObject.m_soundOpen;
								encounterEnded = true;
							}
							if (!doorsLocked && door.m_doorObject.GetBlocked())
							{
								door.m_doorObject.Unblock();
							}
						}
					}
				}
				if(m_stairs != null && !encounterActive)
				{
					m_stairs.Open();
				}
				// One sound, from the last door opened, plays only if the player is in this room.
				if (encounterEnded && m_playerInRoom)
					SystemAudio.Play(doorOpenSound, transform);
			}
		}

		//Actually set doors locked
		m_doorsLocked = (m_shouldSpawnEnemies && !m_hasLockedDoors) || doorsLocked || encounterActive;

		// Fires only on the frame a door actually reopens.
		if (m_playerInRoom && encounterEnded)
		{
			OnEncounterEnded();
		}
	}

	/// <summary>
	/// Clearing is reported once, and only for rooms that had spawners. Unlike OnHeroDeath, the
	/// teleporter check runs here without a delay.
	/// </summary>
	void OnEncounterEnded()
	{
		if (m_activeSpawners.Count > 0 && !m_clearedRoom)
		{
			m_clearedRoom = true;
			SystemLevel.OnEncounterEnded();
		}

		if (ShouldSpawnStoreTeleporter())
		{
			SpawnStoreTeleporter();
		}
	}

	/// <summary>
	/// The teleporter reference is dropped whatever DespawnIfNotInUse does. Dead heroes are
	/// despawned and the list is emptied.
	/// </summary>
	void OnRoomFadedOut()
	{
		if (m_storeTeleporter != null)
		{
			m_storeTeleporter.DespawnIfNotInUse();
		}
		m_storeTeleporter = null;

		if (m_deadHeroes != null)
		{
			for (int i = 0; i < m_deadHeroes.Count; ++i)
			{
				Transform heroTransform = m_deadHeroes[i];
				if (heroTransform != null)
					ExtentionsMethodsPool.Despawn(heroTransform.gameObject);
			}
			m_deadHeroes.Clear();
		}
	}

	bool ShouldSpawnStoreTeleporter()
	{
		// All of these must hold: player inside, at least one dead hero, doors unlocked, no
		// teleporter yet, and the level has a powerup room.
		return m_playerInRoom && m_deadHeroes != null && m_deadHeroes.Count > 0 && GetDoorsLocked() == false && m_storeTeleporter == null && SystemLevel.MapGenerator.GetHasPowerupRoom();
	}

	void SpawnStoreTeleporter()
	{
		// Rechecked because Invoke runs this a second after the death, when the conditions may
		// have changed.
		if (!ShouldSpawnStoreTeleporter())
			return;

		// Takes the first entry that is not null, skipping despawned hero transforms.
		Transform deadTransform = m_deadHeroes.Find(item => { return item != null; });

		if (deadTransform != null)
		{
			Vector2 position = deadTransform.position + (deadTransform.localScale.x >= 0.0f ? STORE_TELEPORTER_OFFSET : STORE_TELEPORTER_OFFSET_FLIPPED);
			position = FindClosestPointInRoom(position, Constants.Get.m_prefabStoreTeleporter.GetComponent<SpawnConstraints>());
			GameObject obj = ExtentionsMethodsPool.Spawn(Constants.Get.m_prefabStoreTeleporter, position, Quaternion.identity, transform);
			if (obj != null)
			{
				m_storeTeleporter = obj.GetComponent<PropStoreTeleporter>();
			}
		}
	}

	/// <summary>
	/// Converts the point to room space at the prefab's bounds centre, then makes two passes over
	/// the bounds edges. Each pass takes the edge with the smallest signed distance along
	/// GetTangentR, among edges the point projects onto. If that is less than half the bounds
	/// extent along the tangent, the point moves along it by the shortfall. The second pass handles
	/// corners where one push leaves it too close to another edge.
	/// </summary>
	Vector2 FindClosestPointInRoom(Vector2 pos, SpawnConstraints constraints)
	{
		Rect constraintsBounds = constraints.GetBoundsRect();
		pos += constraintsBounds.center - (Vector2)transform.position;		//Move based on the bottom of the prefab
		for (int i = 0; i < 2; ++i)
		{
			float shortestDistance = float.MaxValue;
			Vector2 shortestTangent = Vector2.zero;
			Vector2 prevVert = m_roomBounds.m_points[m_roomBounds.m_points.Count - 1];
			foreach (Vector2 vert in m_roomBounds.m_points)
			{
				Vector2 relPos = pos - prevVert;
				Vector2 edge = (vert - prevVert);
				Vector2 edgeNormalised = edge;
				float edgeMag = Utils.NormalizeMag(ref edgeNormalised);				
			
				float dot = Vector2.Dot(edgeNormalised, relPos);
				if (dot >= 0.0f && dot <= edgeMag)
				{
					float dist = Vector2.Dot(edgeNormalised.GetTangentR(), relPos);
					if (dist < shortestDistance)
					{
						shortestDistance = dist;
						shortestTangent = edgeNormalised.GetTangentR();
					}
				}
				prevVert = vert;
			}
			// Example: bounds size (4,2), tangent (0,1) and distance 0.5 give minDist 1, so the
			// point moves 0.5. If no edge was in range the tangent stays zero and nothing moves.
			float minDist = Mathf.Abs(Vector2.Dot(shortestTangent, constraintsBounds.size))*0.5f;
			if (minDist > shortestDistance)
			{
				pos += shortestTangent * (minDist - shortestDistance);
			}
		}

		pos -= constraintsBounds.center - (Vector2)transform.position ;		//Move based on the bottom of the prefab
		return pos;
	}

	bool GetDoorsLocksActive()
	{
		// True if any non-null lock reports locked.
		return m_doorLocks.Find(item => { return item != null && item.GetLocked(); }) != null;
	}

	/// <summary>
	/// Depth-first through neighbours, skipping prevRoom. Returns this room's door on the first
	/// branch that reaches targetRoom.
	/// </summary>
	DoorData GetDoorTo(Room prevRoom, Room targetRoom)
	{
		foreach (DoorData door in m_doors)
		{
			if (door.m_room != prevRoom && door.m_room != null)
			{
				if (door.m_room == targetRoom)
				{
					return door;
				}
				else if (door.m_room.GetDoorTo(this, targetRoom) != null)
				{
					return door;
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Boss rooms keep the authored bounds. Any direction not listed falls to the default case and
	/// counts as a left door. Example: x -20..20 becomes -36..36 with a side door, or -22..22
	/// without one. An up door leading to a powerup room adds 3 more on top.
	/// </summary>
	void CalculateCameraBoundsFinal()
	{
		m_cameraBoundsFinal = m_cameraBounds;
		if (!m_bossRoom)
		{
			bool hasDoorL = false, hasDoorR=false, hasDoorU=false, hasDoorD=false, hasDoorUSpecial=false;
			for (int i = 0; i < m_doors.Count; ++i)
			{
				DoorData door = m_doors[i];
				if (door.m_room == null)
					continue;
				switch (door.m_direction)
				{
					case DoorData.eDirection.Left:
					default: hasDoorL = true; break;
					case DoorData.eDirection.Right: hasDoorR = true; break;
					case DoorData.eDirection.Up: hasDoorU = true; if (door.m_room.HasPowerups()) hasDoorUSpecial = true; break;
					case DoorData.eDirection.Down: hasDoorD = true; break;
				}
			}
			//Expand cam bounds into doors
			if (hasDoorU)
				m_cameraBoundsFinal.yMax += BOUNDS_DOOR_OFFSET_TOP;
			if (hasDoorD)
				m_cameraBoundsFinal.yMin -= BOUNDS_DOOR_OFFSET_BOTTOM;
			else if (SystemMain.GetGUIHidden())
			{
				m_cameraBoundsFinal.yMin -= BOUNDS_OFFSET_BOTTOM_GUIOFF;
			}
			if (hasDoorL || hasDoorR)
			{
				m_cameraBoundsFinal.xMin -= BOUNDS_DOOR_OFFSET_LEFTRIGHT;
				m_cameraBoundsFinal.xMax += BOUNDS_DOOR_OFFSET_LEFTRIGHT;
			}
			else
			{
				m_cameraBoundsFinal.xMin -= BOUNDS_OFFSET_LEFTRIGHT;
				m_cameraBoundsFinal.xMax += BOUNDS_OFFSET_LEFTRIGHT;
			}

			if (hasDoorUSpecial)
				m_cameraBoundsFinal.yMax += 3.0f;
		}
	}

	public void EditorConstraintsTest()
	{

	}
	static public readonly float DOOR_WIDTH = 6.0f;
	static public readonly float DOOR_WIDTH_HALF = DOOR_WIDTH*0.5f;
	static public readonly float COLLISION_OFF_AFTER_TIME = 4.0f;
	static public readonly float SLAM_DOOR_AT_DIST_HORIZ = 4.0f;
	static public readonly float SLAM_DOOR_AT_DIST_VERT = 2.0f;
	static public readonly float ENCOUNTER_OVER_WAIT_TIME = 0.3f;
	/// <summary>
	/// Authored camera area; CalculateCameraBoundsFinal expands a copy of it, and GetCameraRect
	/// returns that copy.
	/// </summary>
	[HideInInspector]
	public Rect m_cameraBounds = new Rect();
	/// <summary>
	/// One cap per balance setting, picked by SystemBalance.Index.
	/// </summary>
	[SerializeField] int[] m_maxEnemiesBalanced = new int[] { 10, 10, 10 };

	//Fields for procedural prop spawning
	public int m_maxTraps = 10;
	public int m_maxCrystals = 10;
	public int m_maxStatues = 10;
	public float m_maxDifficulty = 6.0f;
	public MinMaxRange m_maxDecalProps = new MinMaxRange(4.0f, 10.0f);
	public MinMaxRange m_maxSmallProps = new MinMaxRange(4.0f, 10.0f);
	public MinMaxRange m_maxLargeProps = new MinMaxRange(2.0f, 5.0f);
	public MinMaxRange m_maxFeatureProps = new MinMaxRange(0.0f, 2.0f);

	/// <summary>
	/// Per-constraint tally that SpawnInRoom compares with each prop's duplicate cap.
	/// </summary>
	TimedList<SpawnConstraints> m_duplicateProps = new TimedList<SpawnConstraints>();

	/// <summary>
	/// Each entry may link a neighbouring room and may hold a door object; an entry without an
	/// object is sealed by BuildWalls.
	/// </summary>
	[HideInInspector]
	public List<DoorData> m_doors;

	[HideInInspector][SerializeField] private CollisionShape2D m_roomBounds;
	public bool m_corridor = false;
    [SerializeField] private bool m_nonSquareBounds = false;

    [SerializeField] private List<BackWallData> m_walls;

	public bool m_bossRoom = false;
    public GameObject m_wallContainer;
	public GameObject m_topWallContainer;

	/// <summary>
	/// Starting below zero means the first fading frame always differs from the previous value, so
	/// sprites are updated.
	/// </summary>
	float m_floorAlpha = -1.0f;
	float m_wallAlpha = -1.0f;


	Rect m_cameraBoundsFinal;

	float m_timeOutsideRoom = 0.0f;
	bool m_fullyInRoom = false;
	[HideInInspector]
	bool m_playerInRoom = false;
	float m_noEnemiesRemainTimer = 0.0f;
	
	List<PropSpawner> m_activeSpawners = new List<PropSpawner>();

	/// <summary>
	/// Parallel lists: index i of each refers to the same prop, and a null object marks a rect
	/// recorded without an instance.
	/// </summary>
	List<Rect> m_propRects = new List<Rect>();
	List<GameObject> m_propRectObjects = new List<GameObject>();

	List<IDoorLock> m_doorLocks = new List<IDoorLock>();
	List<AnimStateMachine> m_doorLockEffects = new List<AnimStateMachine>();
	/// <summary>
	/// Set when barriers spawn, and cleared when their locks release.
	/// </summary>
	GameObject m_doorLockEffectPrefabFront = null;

	Stairs m_stairs = null;

	BoundsPointData[] m_boundsPointData = null;
	[HideInInspector]
	public bool m_hasContent = false;
	[HideInInspector]
	public bool m_hasEnemies = false;
	[HideInInspector]
	public bool m_isPowerupRoom = false;
	[HideInInspector]
	public bool m_isPortalRoom = false;
	[HideInInspector]
	public bool m_hasTraps = false;

	int m_depth = 0;
	bool m_roomConnected = false;
	bool m_wallsBuilt = false;
	bool m_seenRoom = false;
	bool m_clearedRoom = false;
	bool m_doorsLocked = false;
	bool m_hasLockedDoors = false;
	bool m_shouldSpawnEnemies = false;
	bool m_overrideDoorsLocked = false;
	int m_timesVisited = 0;
	exSprite m_sprite;
	[System.NonSerialized]
	Pathfinder m_pathfinder = null;
	/// <summary>
	/// Layers 4, 9, 22 and 24, whose colliders InitPathfinder adds as obstacles.
	/// </summary>
	const int DEFAULT_PATHFINDER_MASK = ((1<<24) |
										 (1<<22) |
										 (1<<9) |
										 (1<<4));
	int m_pathfinderColliderMask = DEFAULT_PATHFINDER_MASK;
	Vector2[] m_pathfinderPointsOverride = null;
	Vector2[] m_temporaryPathfindingObstacle = null;

	List<Transform> m_deadHeroes = null;

	PropStoreTeleporter m_storeTeleporter = null;
	/// <summary>
	/// Offsets from the dead hero, mirrored in x by its facing.
	/// </summary>
	static readonly Vector3 STORE_TELEPORTER_OFFSET = new Vector3(-3.0f, 1.0f, 0.0f);
    static readonly Vector3 STORE_TELEPORTER_OFFSET_FLIPPED = new Vector3(3.0f, 1.0f, 0.0f);
	static readonly float BOUNDS_DOOR_OFFSET_TOP = 3.0f;
	static readonly float BOUNDS_DOOR_OFFSET_BOTTOM = 7.0f;
	static readonly float BOUNDS_OFFSET_BOTTOM_GUIOFF = 2.0f;
	static readonly float BOUNDS_OFFSET_LEFTRIGHT = 2.0f;
	static readonly float BOUNDS_DOOR_OFFSET_LEFTRIGHT = 16.0f;

}
