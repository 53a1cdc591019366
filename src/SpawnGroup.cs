using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One weighted entry in a spawn group. The offset, angle and scale ranges are rolled again for
/// each spawned instance.
/// </summary>
[System.Serializable]
public class SpawnItem 
{
    [HideInInspector]
    public GameObject   m_object = null;

    [HideInInspector]
    public float        m_chance = 100;

    public MinMaxRange  m_offsetX   = new MinMaxRange(0);
    public MinMaxRange  m_offsetY   = new MinMaxRange(0);
    public MinMaxRange  m_angle     = new MinMaxRange(0);
    public MinMaxRange  m_scaleX    = new MinMaxRange(1);
    public MinMaxRange  m_scaleY    = new MinMaxRange(1);
}

public class SpawnGroup : MonoBehaviour 
{
    /// <summary>
    /// A detached copy of a group's item list, so items can be removed for repeat-free picks
    /// without changing the group.
    /// </summary>
    public class SpawnGroupList
    {
        private List<SpawnItem> m_items;
        private float           m_totalChance;

        public SpawnGroupList()
        {
            m_items = new List<SpawnItem>();
        }

        public SpawnGroupList(List<SpawnItem> items)
        {
            // Copies the list so that Remove and RemoveAll leave the source group's list
            // unchanged.
            m_items = new List<SpawnItem>(items);
        }

        public int Count
        {
            get { return (m_items.Count); }
        }

        /// <summary>
        /// Weighted pick that skips locked items. Nested SpawnGroup entries are resolved
        /// recursively. Returns null only when every item is locked or the list is empty.
        /// </summary>
        public GameObject GetObject()
        {
            UpdateChances();

            float randomSelect = Random.Range(0.0f, m_totalChance);
            float totalChance = 0;

            SpawnItem sgItem = null;
            for (int i = 0; i < m_items.Count; i++)
            {
                if (SystemUnlocks.GetLocked(m_items[i].m_object))
                    continue;

                sgItem = m_items[i];
                totalChance += sgItem.m_chance;

                // If float error leaves randomSelect just above the running total, the loop ends
                // on the last unlocked item, which is still returned.
                if (randomSelect <= totalChance)
                {
                    break;
                }
            }

            if (sgItem != null)
            {
                SpawnGroup sg = sgItem.m_object.GetComponent<SpawnGroup>();
                if (sg != null)
                {
                    return sg.GetObject();
                }
                else
                {
                    return sgItem.m_object;
                }
            }

            return null;
        }

        public void Add(SpawnItem item)
        {
            m_items.Add(item);
        }

        public void RemoveAll(GameObject obj)
        {
            // This also removes every entry with a chance of zero or less, not only entries
            // matching obj.
            m_items.RemoveAll(item => { return item.m_object == obj || item.m_chance <= 0; });
        }

        public void Remove(GameObject obj)
        {
            int index = m_items.FindIndex(item => { return item.m_object == obj; });
            if (index >= 0)
                m_items.RemoveAt(index);
        }

        public void UpdateChances()
        {
            m_totalChance = 0;
            foreach (SpawnItem item in m_items)
            {
                if (SystemUnlocks.GetLocked(item.m_object))
                    continue;

                m_totalChance += item.m_chance;
            }
            // A total of zero becomes 1, so Random.Range gets a valid range. With all chances at
            // zero, the first unlocked item is then picked.
            if (m_totalChance <= 0)
            {
                m_totalChance = 1;
            }
        }
    }

    public List<SpawnItem>  m_items;
    public MinMaxRange      m_numToSpawn = new MinMaxRange(1);
    public float            m_totalChance;
    public bool             m_spawnAll;
    public bool             m_snapToPixel;
    public AudioCue         m_soundOnSpawn;

    public int GetNumToSpawn()
    {
        return Mathf.RoundToInt(m_numToSpawn.GetRandom());
    }

    private void SpawnInternal(SpawnItem item)
    {
        Vector2 position = (Vector2)transform.position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());

        if (m_snapToPixel)
        {
            position = Utils.Snap(position);
        }

        GameObject go = ExtentionsMethodsPool.SpawnBegin(item.m_object, position, transform.rotation);
        go.transform.eulerAngles = go.transform.eulerAngles + Vector3.forward * item.m_angle.GetRandom();
        go.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);
        go.transform.parent = transform.parent;
        ExtentionsMethodsPool.SpawnFinalize(go);
    }

    void Start()
    {
        UpdateChances();
        if (m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++ )
            {
                SpawnInternal(m_items[i]);
            }
        }
        else
        {
            // m_numToSpawn is compared as a number here. UpdateChances rerolls it through
            // Randomise just before, so each Start uses a fresh count.
            for (int i = 0; i < m_numToSpawn; i++)
            {
                SpawnInternal(GetSpawnItemInternal());
            }
        }
    }

    GameObject InstaniateGroupInternal(SpawnItem item, Vector3 position, Quaternion rotation, Transform parent)
    {
        if (item == null || item.m_object == null)
            return null;

        Vector2 itemPos = (Vector2)position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());

        if (m_snapToPixel)
        {
            itemPos = Utils.Snap(itemPos);
        }

        GameObject go = ExtentionsMethodsPool.SpawnBegin(item.m_object, itemPos, rotation);
        if (go != null)
        {
            go.transform.eulerAngles = go.transform.eulerAngles + Vector3.forward * item.m_angle.GetRandom();
            go.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);
            if (parent)
                go.transform.parent = parent;
            ExtentionsMethodsPool.SpawnFinalize(go);
        }

        return go;
    }

    public GameObject InstantiateGroup(Vector3 position, Quaternion rotation, Transform parent)
    {
        UpdateChances();

        //Have a container if we want to spawn multiple items
        GameObject container = null;
        // A pooled container is created only when more than one object will spawn. Otherwise the
        // single object is returned directly, parented to nothing.
        if ((m_spawnAll && m_items.Count > 1) || (!m_spawnAll && m_numToSpawn > 1))
        {
            container = ExtentionsMethodsPool.Spawn(Constants.Get.m_spawnGroupContainer, position, rotation, parent);
        }

        if (m_soundOnSpawn && SingletonAuto<SystemAudio>.HasInstance())
            m_soundOnSpawn.Play();

        if (m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                GameObject go = InstaniateGroupInternal(m_items[i], position, rotation, container != null ? container.transform : null);
                // With no container, the first spawned object is returned right away, so at most
                // one is created.
                if (container == null)
                    return go;
            }
        }
        else
        {
            for (int i = 0; i < m_numToSpawn; i++)
            {
                GameObject go = InstaniateGroupInternal(GetSpawnItemInternal(), position, rotation, container != null ? container.transform : null);
                if (container == null)
                    return go;
            }
        }

        return container;
    }

    void Update()
    {
        // A group that had something to spawn removes itself once all its children are gone. A
        // group with a spawn count of zero and spawnAll off stays.
        if (m_spawnAll || !m_numToSpawn.IsZero())
        {
            if (transform.childCount == 0)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
            }
        }
    }

    public void UpdateChances()
    {
        m_numToSpawn.Randomise();

        m_totalChance = 0;

        if (m_items == null)
            return;

        foreach (SpawnItem item in m_items)
        {
            // The unlock check runs only in play mode, so in the editor locked items still count
            // toward the total.
            if (Application.isPlaying)
            {
                if (SystemUnlocks.GetLocked(item.m_object))
                    continue;
            }
            m_totalChance += item.m_chance;
        }
        if (m_totalChance <= 0)
        {
            m_totalChance = 1;
        }
    }

    public GameObject GetObject()
    {
        UpdateChances();

        float randomSelect = Random.Range(0.0f, m_totalChance);
        float totalChance = 0;

        SpawnItem sgItem = null;
        for (int i = 0; i < m_items.Count; i++)
        {
            if (SystemUnlocks.GetLocked(m_items[i].m_object))
                continue;

            sgItem = m_items[i];
            totalChance += sgItem.m_chance;

            if (randomSelect <= totalChance)
            {
                break;
            }
        }

        if (sgItem != null)
        {
            SpawnGroup sg = sgItem.m_object.GetComponent<SpawnGroup>();
            if (sg != null)
            {
                return sg.GetObject();
            }
            else
            {
                return sgItem.m_object;
            }
        }

        return null;
    }

    public SpawnItem GetSpawnItem()
    {
        UpdateChances();
        return GetSpawnItemInternal();
    }

    public GameObject[] InstantiateObjects(Vector3 position, Quaternion rotation)
    {
        UpdateChances();

        int count = Mathf.RoundToInt(m_numToSpawn.GetRandom());
        GameObject[] objectArray = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            SpawnItem item = GetSpawnItemInternal();

            // If any pick fails, the whole call returns null and drops the objects already spawned
            // in this batch.
            if (item == null)
                return null;

            Vector2 pos = (Vector2)position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom());

            if (m_snapToPixel)
            {
                pos = Utils.Snap(pos);
            }
            GameObject go = ExtentionsMethodsPool.Spawn(item.m_object, pos.WithZ(position.z), rotation);

            go.transform.eulerAngles = go.transform.eulerAngles + Vector3.forward * item.m_angle.GetRandom();
            go.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);

            objectArray[i] = go;
        }
        return objectArray;
    }

    public int Count
    {
        get { return (m_items.Count); }
    }

    /// <summary>
    /// Relies on m_totalChance from an earlier UpdateChances call; callers must refresh it first.
    /// </summary>
    private SpawnItem GetSpawnItemInternal()
    {
        float randomSelect = Random.Range(0.0f, m_totalChance);
        float totalChance = 0;

        SpawnItem sgItem = null;
        for (int i = 0; i < m_items.Count; i++)
        {
            if (SystemUnlocks.GetLocked(m_items[i].m_object))
                continue;

            sgItem = m_items[i];
            totalChance += sgItem.m_chance;

            if (randomSelect <= totalChance)
            {
                break;
            }
        }
        return sgItem;
    }

    public SpawnGroupList CopyToSpawnGroupList()
    {
        return new SpawnGroupList(m_items);
    }
}
