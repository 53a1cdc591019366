using UnityEngine;

/// <summary>
/// Spawning and despawning through SystemPool, callable as ExtentionsMethodsPool.Spawn(prefab, ...)
/// or prefab.Spawn(...). Spawn is SpawnBegin then SpawnFinalize; calling them apart lets the caller
/// set the object up between the two. Without a position the prefab's own position and rotation are
/// used, and a given position keeps the prefab's rotation. With no SystemPool these fall back to
/// instantiating and destroying.
/// </summary>
public static class ExtentionsMethodsPool
{
    // Interface
    public static GameObject Spawn(this GameObject prefab)
    {
        return SpawnFinalize(SpawnBegin(prefab, prefab.transform.position, prefab.transform.rotation, null));
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position)
    {
        return SpawnFinalize(SpawnBegin(prefab, position, prefab.transform.rotation, null));
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        return SpawnFinalize(SpawnBegin(prefab, position, rotation, parent));
    }

    public static GameObject SpawnBegin(this GameObject prefab, Vector3 position)
    {
        return SpawnBegin(prefab, position, prefab.transform.rotation, null);
    }

    public static GameObject SpawnBegin(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        if (prefab == null)
        {
            Debug.LogError("ExtentionsMethodsPool: spawning a missing prefab");
            return null;
        }

        if (SystemPool.HasInstance())
        {
            return SystemPool.Get.SpawnBegin(prefab, position, rotation, parent);
        }

        GameObject obj = (GameObject)Object.Instantiate(prefab, position, rotation);
        if (parent != null)
        {
            obj.transform.parent = parent;
        }
        return obj;
    }

    public static GameObject SpawnFinalize(this GameObject obj)
    {
        if (obj != null && SystemPool.HasInstance())
        {
            SystemPool.Get.SpawnFinalize(obj);
        }
        return obj;
    }

    public static void Despawn(this GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        if (SystemPool.HasInstance())
        {
            SystemPool.Get.Despawn(obj);
        }
        else
        {
            Object.Destroy(obj);
        }
    }
}
