/*
 * Returns this container to the pool once it holds no active child.
 */
using UnityEngine;
using System.Collections;

public class SpawnGroupContainer : MonoBehaviour 
{
    void OnEnable()
    {
        StartCoroutine(CoroutineCheckChildren());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Checks every two seconds while enabled, with the first check after the initial wait.
    /// Children whose activeSelf is false count as gone. After despawning, the coroutine ends;
    /// OnEnable starts a fresh one if the object is enabled again.
    /// </summary>
    IEnumerator CoroutineCheckChildren()
    {
        while (true)
        {
            yield return Wait.WaitForTime(this, 2);
            if (transform.childCount == 0)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
                yield break;
            }
            bool hasActiveChild = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                hasActiveChild = transform.GetChild(i).gameObject.activeSelf;
                if (hasActiveChild)
                    break;
            }
            if (!hasActiveChild)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
                yield break;
            }
        }
    }
}
