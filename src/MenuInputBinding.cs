/*
 * Drives an input-rebinding prompt. A StartBinding overload records the player or controller and a
 * completion callback, then starts binding in SystemInput. Each Update then polls SystemInput's
 * UpdateBinding. While it returns true, the reported button text and quantity fill the label and
 * the bar. When it returns false, polling stops and the callback runs once.
 */
using UnityEngine;

public class MenuInputBinding : MonoBehaviour
{
	[SerializeField] private bool m_narrow = true;
	[SerializeField] private TextMesh m_textHold;
	[SerializeField] private GUIBar m_barHold;

	private int m_playerId = -1;
	/// <summary>
	/// Update uses the controller-id overload of UpdateBinding whenever this is not None, and the
	/// player-id overload otherwise.
	/// </summary>
	private eController m_controllerId = eController.None;
	private bool m_active;
	private System.Action m_actionOnComplete;

	public void StartBinding(int playerId, System.Action actionOnComplete)
	{
		m_playerId = playerId;
		m_actionOnComplete = actionOnComplete;
		m_active = true;
		Singleton<SystemInput>.Get.StartBinding(m_playerId);
	}

	public void StartBinding(eController controllerId, System.Action actionOnComplete)
	{
		m_controllerId = controllerId;
		m_actionOnComplete = actionOnComplete;
		m_active = true;
		Singleton<SystemInput>.Get.StartBinding(m_controllerId);
	}

	private void Start()
	{
		// quantityOut values from UpdateBinding are drawn against a maximum of 1.
		m_barHold.SetMax(1.0f);
	}

	private void Update()
	{
		if (!m_active)
			return;

		string buttonOut = null;
		float quantityOut = 0.0f;

		bool updated = (m_controllerId == eController.None) ? Singleton<SystemInput>.Get.UpdateBinding(m_playerId, m_narrow, out buttonOut, out quantityOut) : Singleton<SystemInput>.Get.UpdateBinding(m_controllerId, m_narrow, out buttonOut, out quantityOut);
		if (updated)
		{
			m_textHold.text = buttonOut;
			m_barHold.SetValue(quantityOut);
		}
		else
		{
			m_active = false;
			System.Action action = m_actionOnComplete;
			// Cleared before the call, so a callback that starts another binding keeps its new
			// action.
			m_actionOnComplete = null;
			action();
		}
	}
}
