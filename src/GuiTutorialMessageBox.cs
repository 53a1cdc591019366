/*
 * Shows a tutorial message box with wrapped text, an optional animated image beside it, an
 * optional button and one of four corner arrows. SetContent fills in the text and image, then
 * forces the surrounding GUIContainAll to refit. ShowButton and AlignTo re-run every child
 * container and ObjectAlign so the arrows follow the resized box. EnableArrow shows at most one
 * arrow and switches the ScreenAlign component off whenever an arrow is chosen, which leaves
 * AlignTo or SetOffset to place the box.
 */
using UnityEngine;

public class GuiTutorialMessageBox : MonoBehaviour
{
    /// <summary>
    /// Values 0 to 3 index both m_arrows and DIRECTION_MULT, and None is -1, which matches no arrow
    /// index.
    /// </summary>
    public enum eAlign
    {
        None = -1,
        TopLeft = 0,
        TopRight,
        BotLeft,
        BotRight
    }

    [SerializeField] private GUIText m_textMessage = null;
    [SerializeField] private GUIText m_textButton = null;
    [SerializeField] private GameObject m_button = null;
    [SerializeField] private GUIContainAll m_box = null;
    [SerializeField] private exSpriteAnimation m_image = null;
    [SerializeField] private GameObject[] m_arrows = null;
    [SerializeField] private ScreenAlign m_alignment; 

    /// <summary>
    /// Captured once in Awake so SetContent always sets the padding from this base value instead of
    /// adding to the previous one.
    /// </summary>
    private Vector2 m_messageBoxPaddingDefault = Vector2.zero;

    private static readonly float ARROW_WIDTH = 6.5f;
    /// <summary>
    /// Only the x sign is read, in AlignTo: left corners push by -1 and right corners by +1.
    /// </summary>
    private static readonly Vector2[] DIRECTION_MULT = new Vector2[]
    {
        new Vector2(-1, 1),
        new Vector2(1, 1),
        new Vector2(-1, -1),
        new Vector2(1, -1)
    };

    public void Awake()
    {
        if (m_box != null)
        {
            m_messageBoxPaddingDefault = m_box.GetPadding();
        }

        m_alignment = GetComponent<ScreenAlign>();
    }

    public void SetContent(string text, float defaultTextWidth = -1, exSpriteAnimClip anim = null, float textOffset = 0.0f)
    {       
        // With an image, the text loses textOffset of wrap width and shifts right by half of it;
        // for example, width 80 and offset 20 give a wrap of 60, padding plus 20 in x, and the
        // text at x 10.
        float m_defaultTextWidthEdit = defaultTextWidth;
        // handle anim
        if (m_image != null)
        {
            if (anim == null)
            {
                // disable
                m_box.SetPadding(m_messageBoxPaddingDefault);
                m_image.gameObject.SetActive(false);
                m_textMessage.transform.localPosition = m_textMessage.transform.localPosition.WithX(0.0f);
            }
            else
            {
                // show
                m_box.SetPadding(m_messageBoxPaddingDefault + new Vector2(textOffset, 0.0f));
                m_defaultTextWidthEdit -= textOffset;
                m_image.gameObject.SetActive(true);
                m_image.Play(anim);
                m_textMessage.transform.localPosition = m_textMessage.transform.localPosition.WithX(textOffset * 0.5f);
            }
        }

        // Zero or negative widths, such as the default -1, leave the current wrap width untouched.
        if (m_defaultTextWidthEdit > 0.0f)
        {
            m_textMessage.SetWrapWidth(m_defaultTextWidthEdit);
        }

        m_textMessage.SetText(text);
        if (m_box != null)
        {
            m_box.ForceUpdate();
        }
    }

    public void SetOffset(Vector2 offset)
    {
        // ScreenAlign is run once to get its base position and then disabled again, and the offset
        // is added to the position it produced.
        m_alignment.enabled = true;
        m_alignment.ForceUpdateImmediate();
        m_alignment.enabled = false;

        transform.localPosition = transform.localPosition + offset.WithZ(0.0f);
        
    }

    public void HideButton()
    {
        if (m_button != null)
        {
            m_button.SetActive(false);
        }
    }

    public void ShowButton(string buttonText = "")
    {
        if (m_button != null && m_textButton != null)
        {
            if (string.IsNullOrEmpty(buttonText))
            {
                m_button.gameObject.SetActive(false);
            }
            else
            {
                m_button.gameObject.SetActive(true);
                m_textButton.SetText(buttonText);
                UpdateInternalAlignment();
            }
        }
    }

    public void EnableArrow(eAlign alignment = eAlign.None)
    {
        for (int i = 0; i < m_arrows.Length; i++)
        {
            m_arrows[i].SetActive((int)alignment == i);
        }

        m_alignment.enabled = alignment == eAlign.None;
    }

    public void AlignTo(Vector2 position, eAlign alignment, float margin)
    {
        if (alignment == eAlign.None)
        {
            return;
        }

        // Refreshing the layout first means the arrow's world position read below matches the
        // current box size.
        UpdateInternalAlignment();

        // Subtracts the chosen arrow's world position, pushed sideways by ARROW_WIDTH plus margin,
        // from the target; for example, TopLeft with margin 2 uses an x push of -8.5.
        Vector2 arrowOffset = (Vector2)m_arrows[(int)alignment].transform.position + 
            new Vector2((ARROW_WIDTH + margin) * DIRECTION_MULT[(int)alignment].x, 0.0f);
        transform.position = position - arrowOffset;
    }

	private void UpdateInternalAlignment()
	{
		GUIContainAll[] containAlls = GetComponentsInChildren<GUIContainAll>();
		foreach (GUIContainAll containAll in containAlls)
		{
			containAll.ForceUpdate();
		}

		// align each arrow to the box
		ObjectAlign[] aligns = GetComponentsInChildren<ObjectAlign>();
		foreach (ObjectAlign align in aligns)
		{
			align.ForceUpdate();
		}
	}
}
