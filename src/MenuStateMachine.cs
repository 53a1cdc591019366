/*
 * Runs a state machine for a menu, where each state is an entry in m_states and is referred to by
 * its index. A state gives its next and back targets, its triggers (animation end, elapsed time or
 * input) and its entry work: enabling objects, playing sprite clips, sending MsgSetState to other
 * objects and playing a sound. Start resolves name links into indices and registers clips, then
 * enters a state. Each Update advances m_stateTime, checks the current state's triggers and
 * applies any queued state. SetState runs the exit callback, switches the index, runs the entry
 * work and resets the timer.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// One entry step. m_setState goes to m_object when that is set, and otherwise to m_animatedObject.
/// </summary>
[System.Serializable]
public class MenuStateAction
{
	public GameObject m_object;
	public bool m_enableObject;
	public exSpriteAnimation m_animatedObject;
	public exSpriteAnimClip m_playAnimation;
	public string m_setState;
}
	
/// <summary>
/// m_animatedObject is filled in at Start from m_object's exSpriteAnimation.
/// </summary>
[System.Serializable]
public class MenuStateActionAnimate
{
	public GameObject m_object;
	[HideInInspector]
	public exSpriteAnimation m_animatedObject;
	public exSpriteAnimClip m_animation;
	public string m_state;
}


[System.Serializable]
public class MenuState
{
	public string m_name = string.Empty;
	public exSpriteAnimation m_transitionOnAnimFinishObject;
	/// <summary>
	/// Resolved into m_nextStateId at Start. An empty or unknown name gives -1, which means the
	/// next index.
	/// </summary>
	public string m_nextState = string.Empty;
	public bool m_transitionOnInput;
	/// <summary>
	/// A value of 0 or less turns off the time trigger.
	/// </summary>
	public float m_transitionOnTime;
	public string m_backState = string.Empty;
	public bool m_backTransitionOnInput;
	public float m_backTransitionOnTime;
	/// <summary>
	/// When this state is entered from a higher index, the machine moves straight on to its back
	/// target.
	/// </summary>
	public bool m_backTransitionInstant;
	public AudioCue m_sound;
	public List<GameObject> m_turnOn;
	public List<GameObject> m_turnOff;
	public List<MenuStateActionAnimate> m_animate;
	public List<MenuStateAction> m_actions = new List<MenuStateAction>();

	[HideInInspector]
	public int m_nextStateId = -1;
	[HideInInspector]
	public int m_backStateId = -1;
}


public class MenuStateMachine : MonoBehaviour
{
	static readonly string STR_MSGSETSTATE = "MsgSetState";

	public delegate void DelegateUpdateState(int stateId, string stateName);
	public delegate void DelegateOnEnterState(int oldStateId, string oldStateName);
	public delegate void DelegateOnExitState(int newStateId, string newStateName);

	int m_state = -1;
	/// <summary>
	/// -1 means nothing is queued. SetState clears it.
	/// </summary>
	int m_stateQueued = -1;
	DelegateUpdateState m_delegateUpdateState;
	DelegateOnEnterState m_delegateOnEnterState;
	DelegateOnExitState m_delegateOnExitState;
	float m_stateTime;
	/// <summary>
	/// The animation being watched for the end-of-animation trigger. Update captures it lazily.
	/// </summary>
	exSpriteAnimState m_stateTransitionOnAnimEndAnimation;
	/// <summary>
	/// A value of -1 means input from any player counts.
	/// </summary>
	int m_playerId = -1;

	[SerializeField]
	public List<MenuState> m_states = new List<MenuState>();


	public void SetPlayerId(int playerId)
	{
		m_playerId = playerId;
	}

	public void SetDelegateUpdateState(DelegateUpdateState delegateUpdateState)
	{
		m_delegateUpdateState = delegateUpdateState;
	}

	public void SetDelegateOnEnterState(DelegateOnEnterState delegateOnEnterState)
	{
		m_delegateOnEnterState = delegateOnEnterState;
	}

	public void SetDelegateOnExitState(DelegateOnExitState delegateOnExitState)
	{
		m_delegateOnExitState = delegateOnExitState;
	}

	//	Get current state
	public int GetState()
	{
		return m_state;
	}

	public string GetStateName()
	{
		// Stays -1 until the first SetState.
		return (m_state == -1)? string.Empty: m_states[m_state].m_name;
	}

	public float GetStateTime()
	{
		return m_stateTime;
	}

	//	Get state from name - returns -1 if not found
	public int GetStateId(string stateName)
	{
		for (int i = 0; i < m_states.Count; i++)
		{
			if (stateName == m_states[i].m_name)
			{
				return i;
			}
		}
		return -1;
	}

	//	Immediately set the state from state name if it is found
	public void SetStateIfFound(string stateName)
	{
		int state = GetStateId(stateName);
		if (state != -1)
		{
			SetState(state);
		}
	}

	//	Immediately set the state or writes an error if the state name is not found
	public void SetState(string stateName)
	{
		int state = GetStateId(stateName);
		if (state != -1)
		{
			SetState(state);
		}
		else
		{
			Debug.LogError("Tried to set invalid state name: " + stateName, gameObject);
		}
	}

	/// <summary>
	/// Steps one index at a time, so the entry work of every state in between runs. For example,
	/// going from 1 to 4 enters 2, 3 and then 4. An unknown name does nothing.
	/// </summary>
	public void TraverseToState(string state)
	{
		int stateId = GetStateId(state);
		if (stateId != -1)
		{
			while (m_state < stateId)
			{
				SetState(m_state + 1);
			}
			while (m_state > stateId)
			{
				SetState(m_state - 1);
			}
		}
	}

	public void MsgSetState(string stateName)
	{
		SetState(stateName);
	}

	public void MsgQueueState(string stateName)
	{
		// An unknown name queues -1, which also cancels any state already queued.
		QueueState(GetStateId(stateName));
	}

	public void QueueState(int state)
	{
		m_stateQueued = state;
	}

	public void QueueState(string stateName)
	{
		QueueState(GetStateId(stateName));
	}

	void Start()
	{
		foreach (MenuState state in m_states)
		{
			for (int i = 0; i < state.m_animate.Count; i++)
			{
				MenuStateActionAnimate anim = state.m_animate[i];
				if (anim.m_object != null && anim.m_animation != null)
				{
					anim.m_animatedObject = anim.m_object.GetComponent<exSpriteAnimation>();
					if (anim.m_animatedObject != null)
					{
						anim.m_animatedObject.AddAnimation(anim.m_animation);
					}
				}
			}

			foreach (MenuStateAction action in state.m_actions)
			{
				if (action.m_animatedObject && action.m_playAnimation)
				{
					action.m_animatedObject.AddAnimation(action.m_playAnimation);
				}
			}

			// Turns the names into indices once, so Update and OnEnterState only compare integers.
			state.m_nextStateId = !string.IsNullOrEmpty(state.m_nextState)? GetStateId(state.m_nextState): -1;
			state.m_backStateId = !string.IsNullOrEmpty(state.m_backState)? GetStateId(state.m_backState): -1;
		}

		if (m_states.Count > 0)
		{
			// SetState clears the queue, so the value is saved and restored. This lets a state
			// queued before Start still be applied on the first Update.
			int queuedState = m_stateQueued;
			SetState(m_state >= 0? m_state: 0);
			m_stateQueued = queuedState;
		}
	}

	void Update()
	{
		m_stateTime += Time.deltaTime;

		if (m_delegateUpdateState != null && m_state >= 0)
		{
			m_delegateUpdateState(m_state, m_states[m_state].m_name);
		}

		if (m_state >= 0)
		{
			MenuState state = m_states[m_state];

			bool triggerTransition = false;
			bool triggerBackTransition = false;

			if (state.m_transitionOnAnimFinishObject != null)
			{
				// Records the animation playing on the state's first checked frame.
				if (m_stateTransitionOnAnimEndAnimation == null)
				{
					m_stateTransitionOnAnimEndAnimation = state.m_transitionOnAnimFinishObject.GetCurrentAnimation();
				}
				//	If we are now using a different animation then the previous one has finished, go on to next state 
				//	if this is just an animation change this will happen again
				if (state.m_transitionOnAnimFinishObject.GetCurrentAnimation() != m_stateTransitionOnAnimEndAnimation)
				{
					triggerTransition = true;
					m_stateTransitionOnAnimEndAnimation = null;
				}
				//	Or if we are not playing then go around this loop again
				triggerTransition |= !state.m_transitionOnAnimFinishObject.IsPlaying();
			}
			else
			{
				m_stateTransitionOnAnimEndAnimation = null;
			}

			// Times run from entering the state. With m_transitionOnTime 2, the trigger fires on
			// the first frame where m_stateTime is past 2.
			triggerTransition |= (state.m_transitionOnTime > 0 && m_stateTime > state.m_transitionOnTime);
			triggerBackTransition |= (state.m_backTransitionOnTime > 0 && m_stateTime > state.m_backTransitionOnTime);

			if (state.m_transitionOnInput)
			{
				if (m_playerId >= 0)
				{
					triggerTransition |= SystemInput.InputDown(eInput.Action, m_playerId) | SystemInput.InputDown(eInput.Start, m_playerId);
				}
				else
				{
					triggerTransition |= SystemInput.InputDown(eInput.Action) | SystemInput.InputDown(eInput.Start);
				}
			}
			if (state.m_backTransitionOnInput)
			{
				if (m_playerId >= 0)
				{
					triggerBackTransition |= SystemInput.InputDown(eInput.Alt, m_playerId);
				}
				else
				{
					triggerBackTransition |= SystemInput.InputDown(eInput.Alt);
				}
			}
			// If both triggers fire on the same frame, the forward transition wins.
			if (triggerTransition)
			{
				// Without an explicit target the next index is used. At the last index that falls
				// outside the list, so nothing happens.
				int nextState = state.m_nextStateId >= 0? state.m_nextStateId: m_state+1;
				if (nextState < m_states.Count)
				{
					SetState(nextState);
				}
			}
			else if (triggerBackTransition)
			{
				int backState = state.m_backStateId >= 0? state.m_backStateId: m_state-1;
				if (backState >= 0)
				{
					SetState(backState);
				}
			}
		}

		// A transition this frame would already have cleared the queue, so a queued state only
		// applies on frames with no triggered transition.
		if (m_stateQueued != -1)
		{
			SetState(m_stateQueued);
		}
	}

	void OnEnterState(int oldState)
	{
		MenuState state = m_states[m_state];

		// Example: with states 0 to 3, where state 2 has this flag and no back state, moving from
		// 3 to 2 goes straight on to 1. The return skips state 2's entry work and its callback.
		if (state.m_backTransitionInstant && m_state < oldState && (state.m_backStateId >= 0 || m_state > 0))
		{
			SetState((state.m_backStateId >= 0)? state.m_backStateId: m_state-1);
			return;
		}

		// The order is turn on, animate, turn off, actions, sound. Later steps win, so an object
		// listed in both m_turnOn and m_turnOff ends up inactive.
		int count = state.m_turnOn.Count;
		for (int i = 0; i < count; i++)
		{
			GameObject go = state.m_turnOn[i];
			if (go != null)
			{
				go.SetActive(true);
			}
		}

		count = state.m_animate.Count; 
		for (int i = 0; i < count; i++)
		{
			MenuStateActionAnimate anim = state.m_animate[i];
			if (!string.IsNullOrEmpty(anim.m_state) && anim.m_object != null)
			{
				anim.m_object.SendMessage(STR_MSGSETSTATE, anim.m_state, SendMessageOptions.DontRequireReceiver);
			}
			if (anim.m_animatedObject != null && anim.m_animation != null)
			{
				anim.m_animatedObject.gameObject.SetActive(true);
				// A clip that is already playing is not restarted.
				if (anim.m_animatedObject.IsPlaying(anim.m_animation.name) == false)
				{
					anim.m_animatedObject.Play(anim.m_animation.name);
				}
			}
		}

		count = state.m_turnOff.Count;
		for (int i = 0; i < count; i++)
		{
			GameObject go = state.m_turnOff[i];
			if (go != null)
			{
				go.SetActive(false);
			}
		}

		foreach (MenuStateAction action in state.m_actions)
		{
			bool setStateApplyed = false;
			if (action.m_object != null)
			{
				action.m_object.SetActive(action.m_enableObject);
				if (!string.IsNullOrEmpty(action.m_setState))
				{
					setStateApplyed = true;
					action.m_object.SendMessage(STR_MSGSETSTATE, action.m_setState, SendMessageOptions.DontRequireReceiver);
				}
			}
			if (action.m_animatedObject != null)
			{
				if (action.m_playAnimation != null)
				{
					action.m_animatedObject.gameObject.SetActive(true);
					if (action.m_animatedObject.IsPlaying(action.m_playAnimation.name) == false)
					{
						action.m_animatedObject.Play(action.m_playAnimation.name);
					}
				}
				if (!string.IsNullOrEmpty(action.m_setState) && setStateApplyed == false)
				{
					action.m_animatedObject.gameObject.SetActive(true);
					action.m_animatedObject.SendMessage(STR_MSGSETSTATE, action.m_setState, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		if (state.m_sound != null)
		{
			SystemAudio.Play(state.m_sound, transform);
		}

		// Gets the state being left. It is skipped on the first entry, when oldState is -1.
		if (m_delegateOnEnterState != null && oldState >= 0)
		{
			m_delegateOnEnterState(oldState, m_states[oldState].m_name);
		}

		// Cleared so that Update captures the new state's animation.
		m_stateTransitionOnAnimEndAnimation = null;
	}

	void OnExitState(int newState)
	{
		// Runs before m_state changes, so GetState still returns the old state here.
		if (m_delegateOnExitState != null && newState >= 0)
		{
			m_delegateOnExitState(newState, m_states[newState].m_name);
		}
	}

	/// <summary>
	/// The index is not bounds-checked and must be valid. Any queued state is discarded.
	/// </summary>
	public void SetState(int state)
	{
		m_stateQueued = -1;

		OnExitState(state);

		int oldState = m_state;
		m_state = state;
		OnEnterState(oldState);

		m_stateTime = 0.0f;
	}
}
