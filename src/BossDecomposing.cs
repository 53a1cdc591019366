/*
 * Boss whose behaviour runs through MenuStateMachine delegates registered in Start. Entering the
 * boss room sets the Spawn state and starts the hero-enter coroutine, and leaving sets Wait.
 * Leaving Spawn reports spawn completion, and Idle queues Win once the base class flags m_won.
 * Update keeps the object under a named room root whenever it sits at the top of the hierarchy.
 */
using UnityEngine;
using System.Collections;

public class BossDecomposing : Boss 
{
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// private variables
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	private MenuStateMachine m_states;
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour functions
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	void Start()
	{
		m_states = GetComponent<MenuStateMachine>();
		// Registered in Start because OnEnterBossRoom drives m_states and relies on these
		// callbacks being in place.
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnExitState(OnExitState);
	}
	
	void Update()
	{
		// While the object is at the scene root it searches by name every frame, and it stops
		// searching once it has been reparented.
		if(transform == transform.root)
		{
			GameObject parent = GameObject.Find("Room (0, 0) RoomRoot");
			if(parent != null)
			{
				transform.parent = parent.transform;
			}
		}
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// public
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	public override void OnEnterBossRoom()
	{
		base.OnEnterBossRoom();
		m_states.SetState("Spawn");
		
		StartCoroutine(CoroutineHeroEnterSequence());
	}
	
	public override void OnExitBossRoom()
	{
		base.OnExitBossRoom();
		
		m_states.SetState("Wait");
	}
	
	public override void OnHeroKilled(Player killed, DamageInfo damage)
	{
		base.OnHeroKilled(killed, damage);
		
		// CoroutineWin ends at once, so a hero kill adds nothing beyond the base handling.
		StartCoroutine(CoroutineWin());
	}
	
	public override bool GetAttackable()
	{
		// Attackable only while the base class reports the hero in the room; vulnerability does
		// not depend on state.
		return m_inRoom;
	}
	
	public override bool GetVulnerable()
	{
		return true;
	}
	
	public override bool ShouldForceBotExitFodder(GameObject obj)
	{
		return true;
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// private
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	IEnumerator CoroutineWin()
	{
		yield break;
	}
	
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	// events
	/////////////////////////////////////////////////////////////////////////////////////////////////////////////
	
	void OnEnterState(int oldStateId, string oldStateName)
	{
		switch(m_states.GetStateName())
		{
			case "Spawn":
			break;

			case "Idle":
			break;
			
			case "Dead":
			break;
			
			case "Win":
			break;
			
			default:
			break;
		}
	}
	
	void UpdateState(int stateId, string stateName)
	{
		switch(stateName)
		{
			case "Idle":
			
				if(m_won)
				{
					// Queued rather than set, so the switch to Win goes through the state
					// machine's queue from inside this update callback.
					m_states.QueueState("Win");
				}
				
			break;
			
			default:
			break;
		}
	}
	
	void OnExitState(int newStateId, string newStateName)
	{
		// Matches on the machine's reported state name rather than the newStateName parameter.
		switch(m_states.GetStateName())
		{
			case "Spawn":
				OnSpawnComplete();
			break;

			default:
			break;
		}
	}
}
