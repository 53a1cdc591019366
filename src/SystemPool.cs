using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps despawned instances of prefabs for reuse (ExtentionsMethodsPool is the way in). A reused
/// instance is reactivated where it is asked for and told so through messages to it and its
/// children: "Recycle" (with the prefab) and "PreSpawn" straight away, "OnSpawn" at SpawnFinalize. A
/// new instance gets none of these, since its own Awake and Start do that work. Despawned instances
/// wait, inactive, under this object; an object the pool did not make is destroyed instead.
/// </summary>
public class SystemPool : Singleton<SystemPool>
{
    private static readonly string MSG_RECYCLE = "Recycle";
    private static readonly string MSG_PRESPAWN = "PreSpawn";
    private static readonly string MSG_ONSPAWN = "OnSpawn";

    // Instance to the prefab it was made from, for every instance the pool made.
    private Dictionary<GameObject, GameObject> m_prefabOf = new Dictionary<GameObject, GameObject>(ReferenceEqualityComparer.Instance);
    // Prefab to its despawned instances.
    private Dictionary<GameObject, List<GameObject>> m_despawned = new Dictionary<GameObject, List<GameObject>>(ReferenceEqualityComparer.Instance);
    // Reused instances waiting for SpawnFinalize.
    private HashSet<GameObject> m_recycled = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

    // Interface
    /// <summary>
    /// Forgets every instance, destroying the despawned ones, when a game level is unloaded.
    /// </summary>
    public static void OnGameLevelDeload()
    {
        if (!HasInstance())
        {
            return;
        }

        foreach (List<GameObject> list in m_instance.m_despawned.Values)
        {
            foreach (GameObject obj in list)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
        }
        m_instance.m_despawned.Clear();
        m_instance.m_prefabOf.Clear();
        m_instance.m_recycled.Clear();
    }

    public GameObject SpawnBegin(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject obj = TakeDespawned(prefab);
        if (obj != null)
        {
            Transform tran = obj.transform;
            tran.parent = parent;
            tran.position = position;
            tran.rotation = rotation;
            tran.localScale = prefab.transform.localScale;
            obj.SetActive(true);
            obj.BroadcastMessage(MSG_RECYCLE, prefab, SendMessageOptions.DontRequireReceiver);
            obj.BroadcastMessage(MSG_PRESPAWN, SendMessageOptions.DontRequireReceiver);
            m_recycled.Add(obj);
        }
        else
        {
            obj = (GameObject)Instantiate(prefab, position, rotation);
            if (parent != null)
            {
                obj.transform.parent = parent;
            }
            m_prefabOf[obj] = prefab;
        }
        return obj;
    }

    public void SpawnFinalize(GameObject obj)
    {
        if (m_recycled.Remove(obj))
        {
            obj.BroadcastMessage(MSG_ONSPAWN, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void Despawn(GameObject obj)
    {
        GameObject prefab;
        // Players' bodies, props and challenge notices are not kept: the game reads them as gone (null)
        // once despawned. Nor are spawn groups: a group spawns its items in Start, which a kept one would
        // not run again.
        if (!m_prefabOf.TryGetValue(obj, out prefab) || obj.GetComponent<Player>() != null || obj.GetComponent<Prop>() != null
            || obj.GetComponent<SpawnGroup>() != null || obj.GetComponent<GUIChallengeLevel>() != null)
        {
            m_prefabOf.Remove(obj);
            Destroy(obj);
            return;
        }

        // Despawning twice keeps a single entry.
        if (!obj.activeSelf && obj.transform.parent == transform)
        {
            return;
        }

        m_recycled.Remove(obj);
        obj.SetActive(false);
        obj.transform.parent = transform;

        List<GameObject> list;
        if (!m_despawned.TryGetValue(prefab, out list))
        {
            list = new List<GameObject>();
            m_despawned[prefab] = list;
        }
        list.Add(obj);
    }

    // Unity
    private void Awake()
    {
        SetSingleton();
    }

    // Local
    private GameObject TakeDespawned(GameObject prefab)
    {
        List<GameObject> list;
        if (!m_despawned.TryGetValue(prefab, out list))
        {
            return null;
        }

        // Instances destroyed while waiting (with their scene, say) are dropped on the way.
        while (list.Count > 0)
        {
            GameObject obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            if (obj != null)
            {
                return obj;
            }
            m_prefabOf.Remove(obj);
        }
        return null;
    }
}
