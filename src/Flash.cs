/*
 * Blinks the renderer, on for m_timeOn and then off for m_timeOff seconds, on unscaled time, while
 * enabled. The phase comes from Time.unscaledTime modulo the cycle length, so it follows the
 * global clock rather than the moment of enabling. After each off period, both durations are
 * re-rolled from their ranges.
 */
using UnityEngine;
using System.Collections;

public class Flash : MonoBehaviour
{
    [SerializeField] MinMaxRange m_timeOn = new MinMaxRange(0.5f);
    [SerializeField] MinMaxRange m_timeOff = new MinMaxRange(0.5f);
    
    public void SetFlashTime(MinMaxRange timeOn, MinMaxRange timeOff)
    {
        m_timeOn = timeOn;
        m_timeOff = timeOff;
    }
    
    void OnEnable()
    {
        StartCoroutine(CoroutineFlash());
    }

    void OnDisable()
    {
        // Ends the blink loop and leaves the renderer in its current state.
        StopAllCoroutines();
    }

    IEnumerator CoroutineFlash()
    {
        while (true)
        {
            // Example: with on 0.5 and off 0.5, time 3.7 gives 0.7. That falls in the off part, so
            // the loop waits 0.3.
            float timeToFlash = Time.unscaledTime % ((float)m_timeOn + (float)m_timeOff);

            if (timeToFlash < (float)m_timeOn)
            {
                if (GetComponent<Renderer>() != null)
                {
                    GetComponent<Renderer>().enabled = true;
                }
                else if (Debug.isDebugBuild)
                {
                    Debug.Log("Flash component: no renderer yet");
                }


                yield return Wait.WaitForTimeUnscaled(this, (float)m_timeOn - timeToFlash);
            }
            else
            {
                if (GetComponent<Renderer>() != null)
                {
                    GetComponent<Renderer>().enabled = false;
                }
                else if (Debug.isDebugBuild)
                {
                    Debug.Log("Flash component: no renderer yet");
                }

                yield return Wait.WaitForTimeUnscaled(this, (float)m_timeOn + (float)m_timeOff - timeToFlash);

                m_timeOn.Randomise();
                m_timeOff.Randomise();
            }
        }
    }
}
