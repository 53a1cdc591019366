/*
 * Waits for the sibling menu state machine to enter its "Finished" state, then loads the
 * "SceneMenuLose" scene.
 */
using UnityEngine;

public class MenuBoss : MonoBehaviour
{
	private MenuStateMachine m_stateMachine = null;

	private void Start()
	{
		m_stateMachine = GetComponent<MenuStateMachine>();
		m_stateMachine.SetDelegateOnEnterState(OnEnterState);
	}

	private void OnEnterState(int oldStateId, string oldState)
	{
		if (m_stateMachine.GetStateName() == "Finished")
		{
			SystemMain.LoadLevel("SceneMenuLose");
		}
	}
}
