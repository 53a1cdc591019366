using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutine waits. The For* forms are yielded from inside a coroutine; the WaitFor* forms start the
/// wait on the given owner and return its coroutine. A wait does not advance while the game is paused
/// unless ignorePause is set; a ForTime wait that ignores the pause counts real time while paused.
/// </summary>
public static class Wait
{
    // Interface
    public static IEnumerator ForTime(float time, bool ignorePause = false)
    {
        float elapsed = 0f;
        while (elapsed < time)
        {
            yield return null;
            if (SystemTime.Paused)
            {
                if (ignorePause)
                {
                    elapsed += Time.unscaledDeltaTime;
                }
            }
            else
            {
                elapsed += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Counts real time, so slow motion does not stretch it.
    /// </summary>
    public static IEnumerator ForTimeUnscaled(float time, bool ignorePause = false)
    {
        float elapsed = 0f;
        while (elapsed < time)
        {
            yield return null;
            if (ignorePause || !SystemTime.Paused)
            {
                elapsed += Time.unscaledDeltaTime;
            }
        }
    }

    public static IEnumerator ForEndOfFrame(bool ignorePause = false)
    {
        do
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        while (!ignorePause && SystemTime.Paused);
    }

    public static Coroutine WaitForTime(MonoBehaviour owner, float time, bool ignorePause = false)
    {
        return owner.StartCoroutine(ForTime(time, ignorePause));
    }

    public static Coroutine WaitForTimeUnscaled(MonoBehaviour owner, float time, bool ignorePause = false)
    {
        return owner.StartCoroutine(ForTimeUnscaled(time, ignorePause));
    }

    public static Coroutine WaitForEndOfFrame(MonoBehaviour owner, bool ignorePause = false)
    {
        return owner.StartCoroutine(ForEndOfFrame(ignorePause));
    }

    public static Coroutine WaitForFixedUpdate(MonoBehaviour owner, bool ignorePause = false)
    {
        return owner.StartCoroutine(ForFixedUpdate(ignorePause));
    }

    // Local
    private static IEnumerator ForFixedUpdate(bool ignorePause)
    {
        do
        {
            yield return new UnityEngine.WaitForFixedUpdate();
        }
        while (!ignorePause && SystemTime.Paused);
    }
}
