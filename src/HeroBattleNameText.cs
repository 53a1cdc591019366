using UnityEngine;
using System.Collections;

/// <summary>
/// A player's name shown under the spotlight at the start of a hero battle. The name is typed out
/// one letter at a time, held, and the text despawns itself when its time is up.
/// </summary>
public class HeroBattleNameText : MonoBehaviour
{
    [SerializeField] GUIText m_text;
    [SerializeField] float m_timePerLetter = 0.05f;

    // Interface
    public void Initialise(string name, float timeShown)
    {
        if (m_text == null)
        {
            m_text = GetComponentInChildren<GUIText>();
        }

        StopAllCoroutines();
        StartCoroutine(CoroutineShow(name, timeShown));
    }

    // Local
    IEnumerator CoroutineShow(string name, float timeShown)
    {
        float timeLeft = timeShown;
        for (int i = 1; i <= name.Length; ++i)
        {
            SetText(name.Substring(0, i));
            if (i < name.Length && m_timePerLetter > 0f)
            {
                timeLeft -= m_timePerLetter;
                yield return Wait.ForTime(m_timePerLetter);
            }
        }

        if (timeLeft > 0f)
        {
            yield return Wait.ForTime(timeLeft);
        }

        ExtentionsMethodsPool.Despawn(gameObject);
    }

    void SetText(string text)
    {
        if (m_text != null)
        {
            m_text.SetText(text);
        }
    }
}
