/*
 * Shows a modal prompt built from a template object. CreateInstance clones the template and sets
 * up the clone with a title, body text, one or two menu choices and a callback for each. Picking a
 * choice runs its callback and then asks SystemMenu to hide the popup. The game is paused when the
 * prompt is set up and unpaused in OnDestroy.
 */
using UnityEngine;
using System;

public class MenuPrompt : MonoBehaviour
{
	[SerializeField]
	GUIText m_textTitle;
	[SerializeField]
	GUIText m_textText;
	[SerializeField]
	MenuTextMenu m_menu;
	[SerializeField]
	GameObject m_background;

	Action m_actionAction;
	Action m_altAction;


	/// <summary>
	/// Call this on the template. The returned clone is the object that gets set up.
	/// </summary>
	public GameObject CreateInstance(string title, string text, string actionText, Action actionAction, string altText, Action altAction, int playerId)
	{
		GameObject obj = Instantiate(gameObject) as GameObject;
		obj.GetComponent<MenuPrompt>().Initialise(title, text, actionText, actionAction, altText, altAction, playerId);
		return obj;
	}

	void Initialise(string title, string text, string actionText, Action actionAction, string altText, Action altAction, int playerId)
	{
		m_textTitle.SetText(title);
		m_textText.SetText(text);

		m_actionAction = actionAction;
		m_altAction = altAction;

		m_menu.SetPlayerId(playerId);
		// The m_message strings match the names of the OnAction and OnAlt methods below, so
		// renaming either method breaks that link.
		m_menu.AddItem(new MenuTextMenuItemData{ m_text = actionText, m_message = "OnAction", m_enabled = true });
		// The alt choice is added only when altText has content, so a null or empty altText leaves
		// the prompt with a single choice.
		if (!string.IsNullOrEmpty(altText))
		{
			m_menu.AddItem(new MenuTextMenuItemData{ m_text = altText, m_message = "OnAlt", m_enabled = true });
		}

		// Grows the background's height by half the body text's rendered height plus half the
		// menu's approximate height, and forces z to 1. For example, y 2, text height 1 and menu
		// height 0.6 give 2 + 0.5 + 0.3 = 2.8.
		m_background.transform.localScale = new Vector3(m_background.transform.localScale.x, m_background.transform.localScale.y + 0.5f * m_textText.GetComponent<Renderer>().bounds.size.y + 0.5f * m_menu.GetHeightApprox(), 1.0f);

		// Puts the prompt 10 units beyond the menu camera's near clip plane.
		transform.position = transform.position.WithZ(SystemMenu.GetCamera().transform.position.z + SystemMenu.GetCamera().nearClipPlane + 10.0f);

		SystemTime.PauseGame();
	}


	void OnAction()
	{
		if (m_actionAction != null)
		{
			m_actionAction();
		}

		Dismiss();
	}

	void OnAlt()
	{
		if (m_altAction != null)
		{
			m_altAction();
		}

		Dismiss();
	}

	void Dismiss()
	{
		SystemMenu.Get.HideModalPopup(gameObject);
	}

	void OnDestroy()
	{
		// Nothing is unpaused during shutdown. HasInstance guards against SystemTime already being
		// gone.
		if (SystemMain.GetShutdownInProgress())
		{
			return;
		}
		if (SystemTime.HasInstance())
		{
			SystemTime.UnPauseGame();
		}
	}
}
