/*
 * Holds one environment's settings, including display name, music, room and prop spawn groups,
 * doors, floor names and fade colour, exposed through getters. GetRoomGroup picks a room group
 * from SystemBalance.Index: above 1 gives the 4p group, exactly 1 the 3p group and anything else
 * the 2p group. The remaining methods copy floor names from another object or sort and log them.
 */
using UnityEngine;
using System;

public class Environment : MonoBehaviour
{
	[SerializeField] private string m_displayName;
	[SerializeField] private AudioCue m_music;
	[SerializeField] private SpawnGroup m_roomGroupHeroBattle;
	[SerializeField] private SpawnGroup m_roomGroupStarting;
	[SerializeField] private SpawnGroup m_roomGroup2p;
	[SerializeField] private SpawnGroup m_roomGroup3p;
	[SerializeField] private SpawnGroup m_roomGroup4p;
	[SerializeField] private Room m_roomStore;
	[SerializeField] private Room m_roomPortal;
	[SerializeField] private GameObject[] m_doors;
	[SerializeField] private GameObject m_stairs;
	[SerializeField] private SpawnGroup m_traps;
	[SerializeField] private SpawnGroup m_locks;
	[SerializeField] private SpawnGroup m_propsDecal;
	[SerializeField] private SpawnGroup m_propsSmall;
	[SerializeField] private SpawnGroup m_propsLarge;
	[SerializeField] private SpawnGroup m_propsFeature;
	[SerializeField] private GameObject m_storeTeleporter;
	[SerializeField] private GameObject m_signTips;
	[SerializeField] private string[] m_floorNames;
	[SerializeField] private Color m_fadeToFloorColour = Color.magenta;

	public string GetDisplayName() { return m_displayName; }
	public AudioCue GetMusic() { return m_music; }
	public Color GetFadeToFloorColour() { return m_fadeToFloorColour; }
	public string[] GetFloorNames() { return m_floorNames; }

	public void ShufflePrefabFloorNames()
	{
		// Shuffles the serialized array in place, so later GetFloorNames calls see the new order.
		m_floorNames.Shuffle();
	}

	public SpawnGroup GetRoomGroupHeroBattle() { return m_roomGroupHeroBattle; }
	public SpawnGroup GetRoomGroupStarting() { return m_roomGroupStarting; }
	public SpawnGroup GetRoomGroup2p() { return m_roomGroup2p; }
	public SpawnGroup GetRoomGroup3p() { return m_roomGroup3p; }
	public SpawnGroup GetRoomGroup4p() { return m_roomGroup4p; }
	public Room GetRoomStore() { return m_roomStore; }
	public Room GetRoomPortal() { return m_roomPortal; }
	public GameObject[] GetDoors() { return m_doors; }
	public GameObject GetStairs() { return m_stairs; }
	public SpawnGroup GetTraps() { return m_traps; }
	public SpawnGroup GetLocks() { return m_locks; }
	public SpawnGroup GetPropsDecal() { return m_propsDecal; }
	public SpawnGroup GetPropsSmall() { return m_propsSmall; }
	public SpawnGroup GetPropsLarge() { return m_propsLarge; }
	public SpawnGroup GetPropsFeature() { return m_propsFeature; }
	public GameObject GetStoreTeleporter() { return m_storeTeleporter; }
	public GameObject GetSignTips() { return m_signTips; }

	public SpawnGroup GetRoomGroup()
	{
		int change = SystemBalance.Index;

		if (change > 1)
		{
			return m_roomGroup4p;
		}
		else if (change == 1)
		{
			return m_roomGroup3p;
		}
		else
		{
			return m_roomGroup2p;
		}
	}

	public void MsgEditorCopyFrom(GameObject from)
	{
		Environment fromEnv = from.GetComponent<Environment>();

		if (fromEnv != null)
		{
			// Assigns the same array reference, so the two components share one floor name list.
			m_floorNames = fromEnv.m_floorNames;
		}
		else
		{
			LevelTitle fromTitle = from.GetComponent<LevelTitle>();

			if (fromTitle)
			{
				m_floorNames = fromTitle.EditorGetStringFloorNames();
			}
		}
	}

	public bool DBG_BatchProcess()
	{
		// Sorts the stored array in place before logging one name per line; the method returns
		// true in every case.
		System.Array.Sort<string>(m_floorNames);

		string log = string.Empty;

		for (int i = 0; i < m_floorNames.Length; ++i)
		{
			log += m_floorNames[i] + "\n";
		}

		Debug.Log(log);

		return true;
	}
}
