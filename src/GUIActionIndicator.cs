using UnityEngine;

/// <summary>
/// The prompt shown over the hero when something can be used, e.g. "MAKE OFFERING".
/// </summary>
public class GUIActionIndicator : MonoBehaviour
{
    [SerializeField] GUIText m_text;

    string m_currentText;

    // Interface
    public void SetText(string text)
    {
        // The text is set only when it changes, since the hero sets it every frame.
        if (text == m_currentText)
        {
            return;
        }

        m_currentText = text;
        if (m_text == null)
        {
            m_text = GetComponentInChildren<GUIText>();
        }
        if (m_text != null)
        {
            m_text.SetText(text);
        }
    }

    // Unity
    void OnDisable()
    {
        // GUIText defers text set while inactive, so the next enable sets it again.
        m_currentText = null;
    }
}
