/*
 * Manages tutorial overlays for SystemTutorial: at most one main message box, one top message box
 * and one black-bars object, each spawned lazily from a prefab and destroyed on hide. Repeated
 * Show calls reuse the existing box. The plain ShowMessage leaves placement to the box's
 * ScreenAlign with no arrow. The positioned form maps a world point into GUI-camera space, picks
 * the arrow corner from the point's quadrant, and aligns the box to it.
 */
using UnityEngine;

[System.Serializable]
public class TutorialGuiManager
{
	[SerializeField] private GuiTutorialMessageBox m_prefabMessageBox 			= null;
	[SerializeField] private GuiTutorialMessageBox m_prefabMessageBoxTop 		= null;
	[SerializeField] private GameObject m_prefabBlackBars						= null;

	private GameObject m_blackBars												= null;
	private GuiTutorialMessageBox m_messageBox									= null;
	private GuiTutorialMessageBox m_messageBoxTop								= null;

	[SerializeField] private float m_messageBoxTextWidthMax						= 80.0f;
	[SerializeField] private float m_zDepthGame									= -880.0f;
	[SerializeField] private float m_zDepthMenu									= -80.0f;

	public void ShowMessage(string text, string buttonText = null, exSpriteAnimClip anim = null, float textOffset = 0.0f)
	{
		InstantiateMessageBox();
		// Choosing no arrow keeps ScreenAlign enabled for the box's placement.
		m_messageBox.EnableArrow(GuiTutorialMessageBox.eAlign.None);
		m_messageBox.SetContent(text, m_messageBoxTextWidthMax, anim, textOffset);

		if (string.IsNullOrEmpty(buttonText))
		{
			m_messageBox.HideButton();
		}
		else
		{
			m_messageBox.ShowButton(buttonText);
		}
	}

	public void ShowMessageWithOffset(string text, Vector2 offset, string buttonText = null, exSpriteAnimClip anim = null, float textOffset = 0.0f)
	{
		ShowMessage(text, buttonText, anim, textOffset);
		// SetOffset comes after ShowMessage so the offset is added to the screen-aligned position.
		m_messageBox.SetOffset(offset);
	}

	public void ShowMessage(string text, string buttonText, Vector2 position, float margin, exSpriteAnimClip anim = null, float m_textOffset = 0.0f)
	{
		// The world point goes through the game camera to screen space and then through the GUI
		// camera back to GUI world space, and the margin is scaled by the ratio of orthographic
		// sizes; for example, a GUI size of 100 over a game size of 5 turns a margin of 1 into 20.
		Vector2 screenPosition = (Vector2)SystemLevel.GetCamera().GetComponent<Camera>().WorldToScreenPoint(position);
		screenPosition = SystemLevel.GetCameraGUI().ScreenToWorldPoint(screenPosition);
		margin *= SystemLevel.GetCameraGUI().orthographicSize / SystemLevel.GetCamera().GetComponent<Camera>().orthographicSize;

		// Width is capped at 38 percent of the GUI view width; for example, size 100 and aspect
		// 1.6 give 121.6, so the 80 maximum wins.
		float textWidth = Mathf.Min(
			m_messageBoxTextWidthMax,
			SystemLevel.GetCameraGUI().orthographicSize * 2.0f * SystemLevel.GetCameraGUI().aspect * 0.38f);

		GuiTutorialMessageBox.eAlign alignment = GuiTutorialMessageBox.eAlign.None;
		// The signs of the converted point pick the arrow corner; for example, (-3, 2) gives
		// TopLeft and (3, -2) gives BotRight.
		if (screenPosition.y < 0.0f)
		{
			alignment = (screenPosition.x < 0.0f) ? GuiTutorialMessageBox.eAlign.BotLeft : GuiTutorialMessageBox.eAlign.BotRight;
		}
		else
		{
			alignment = (screenPosition.x < 0.0f) ? GuiTutorialMessageBox.eAlign.TopLeft : GuiTutorialMessageBox.eAlign.TopRight;
		}

		InstantiateMessageBox();
		// Content is set before the arrow and alignment so that AlignTo measures the final box.
		m_messageBox.SetContent(text, textWidth, anim, m_textOffset);
		m_messageBox.EnableArrow(alignment);
		m_messageBox.AlignTo(screenPosition, alignment, margin);

		if (string.IsNullOrEmpty(buttonText))
		{
			m_messageBox.HideButton();
		}
		else
		{
			m_messageBox.ShowButton(buttonText);
		}
	}

	public void ShowMessageButton(string buttonText = "OK")
	{
		if (m_messageBox != null)
		{
			m_messageBox.ShowButton(buttonText);
		}
	}

	public void HideMessage()
	{
		if (m_messageBox != null)
		{
			Object.Destroy(m_messageBox.gameObject);
		}

		m_messageBox = null;
	}

	public void ShowMessageTop(string text, exSpriteAnimClip anim = null, float textOffset = 0.0f)
	{
		if (m_messageBoxTop == null)
		{
			GameObject messageBox = m_prefabMessageBoxTop.gameObject.Spawn();
			m_messageBoxTop = messageBox.GetComponent<GuiTutorialMessageBox>();
		}
		m_messageBoxTop.SetContent(text, -1.0f, anim, textOffset);
	}

	public void HideMessageTop()
	{
		if (m_messageBoxTop != null)
		{
			Object.Destroy(m_messageBoxTop.gameObject);
		}

		m_messageBoxTop = null;
	}
	
	public void ShowBlackBars()
	{
		if (m_blackBars == null)
		{
			m_blackBars = m_prefabBlackBars.Spawn();
		}
	}

	public void HideBlackBars()
	{
		if (m_blackBars != null)
		{
			Object.Destroy(m_blackBars);
		}

		m_blackBars = null;
	}

	private void InstantiateMessageBox()
	{
		if (m_messageBox == null)
		{
			// Depth depends on whether a game level is running when the box is first spawned, and
			// a reused box keeps its depth.
			float zDepth = SystemMain.GetIsGameLevel() ? m_zDepthGame : m_zDepthMenu;
			GameObject messageBox = m_prefabMessageBox.gameObject.Spawn(Vector2.zero.WithZ(zDepth));
			m_messageBox = messageBox.GetComponent<GuiTutorialMessageBox>();
		}
	}
}
