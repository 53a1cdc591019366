/*
 * Plays intro slides with fade transitions, driven by a MenuStateMachine whose state names are
 * matched as strings. Each entry into SlideIntro advances to the next slide and shows only that
 * one while the fade sprite's alpha eases from opaque to clear. Slide waits for the state machine
 * to move on, or in soak tests queues SlideOutro at once. SlideOutro fades back to opaque, then
 * loops to SlideIntro, or after the last slide goes to Finished, which loads the game scene.
 */
using UnityEngine;

public class MenuIntroAnimatic : MonoBehaviour
{
	[SerializeField] private exSprite m_fadeSprite;
	[SerializeField] private float m_transitionTime = 0.2f;
	[SerializeField] private float m_transitionTimeEnd = 0.6f;
	[SerializeField] private System.Collections.Generic.List<GameObject> m_slides = new System.Collections.Generic.List<GameObject>();

	private MenuStateMachine m_stateMachine;
	/// <summary>
	/// Starts at -1 so the first SlideIntro entry increments it to 0, the first slide.
	/// </summary>
	private int m_slideId = -1;
	
	private void Start()
	{
		m_stateMachine = GetComponent<MenuStateMachine>();
		m_stateMachine.SetDelegateOnEnterState(OnEnterState);
		m_stateMachine.SetDelegateUpdateState(OnUpdateState);
	}

	private void OnEnterState(int oldStateId, string oldState)
	{
		switch(m_stateMachine.GetStateName())
		{
		case "Finished":
			SystemMain.LoadLevel("SceneGame");
			break;
		case "SlideIntro":
			if (m_fadeSprite != null)
				m_fadeSprite.gameObject.SetActive(true);

			m_slideId++;
			// Every other slide is deactivated, so only the current one is visible.
			for(int i=0; i<m_slides.Count; ++i)
			{
				m_slides[i].SetActive(i == m_slideId);
			}
			break;
		case "Slide":
			if (m_fadeSprite != null)
				m_fadeSprite.gameObject.SetActive(false);

			if (SystemDebug.GetSoakTest())
			{
				m_stateMachine.QueueState("SlideOutro");
			}
			break;
		case "SlideOutro":
			if (m_fadeSprite != null)
				m_fadeSprite.gameObject.SetActive(true);
			break;
		}
	}

	private void OnUpdateState(int stateID, string state)
	{
		switch(m_stateMachine.GetStateName())
		{
		case "SlideIntro":
			// Alpha runs from 1 to 0 over m_transitionTime; with 0.2 s, at 0.1 s the Lerp gives
			// 0.5 before easing. Mathf.Lerp clamps its t, so alpha holds at 0 once the time is
			// past.
			if (m_fadeSprite != null)
				m_fadeSprite.color = m_fadeSprite.color.WithAlpha(Utils.EaseCubic(Mathf.Lerp(1.0f, 0.0f, m_stateMachine.GetStateTime()/m_transitionTime)));
			if (m_stateMachine.GetStateTime() > m_transitionTime)
			{
				m_stateMachine.QueueState("Slide");
			}
			break;
		case "SlideOutro":
			// With 3 slides, id 2 satisfies 2 >= 2 and is last, so it fades out over
			// m_transitionTimeEnd (0.6 s by default) instead of 0.2 s.
			bool lastSlide = m_slideId >= m_slides.Count-1;
			float transitionTime = lastSlide ? m_transitionTimeEnd : m_transitionTime;

			if (m_fadeSprite != null)
				m_fadeSprite.color = m_fadeSprite.color.WithAlpha(Utils.EaseCubic(Mathf.Lerp(0.0f, 1.0f, m_stateMachine.GetStateTime()/transitionTime)));
			if (m_stateMachine.GetStateTime() > transitionTime)
			{
				if (lastSlide)
				{
					m_stateMachine.QueueState("Finished");
				}
				else
				{
					m_stateMachine.QueueState("SlideIntro");
				}
			}
			break;
		}
	}
}
