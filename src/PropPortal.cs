using UnityEngine;

/// <summary>
/// Portal that turns active once the hero's level is at least 10 and starts the boss fight on use.
/// It drives its stones, triforce, texts and sound loops from the states of its AnimStateMachine.
/// </summary>
public class PropPortal : Prop
{
	[SerializeField] exSpriteAnimation[] m_stones;
	[SerializeField] GameObject[] m_prefabStoneMeltEffects;
	[SerializeField] GameObject m_textInactiveInRange;
	[SerializeField] GameObject m_textActiveInRange;
	[SerializeField] AnimStateMachine m_portal;
	[SerializeField] AnimStateMachine m_triforce;
	[SerializeField] AudioCue m_soundLoopActive;
	[SerializeField] AudioCue m_soundLoopOpen;
	[SerializeField] AudioCue m_soundPortalOpen;
	[SerializeField] AudioCue m_soundPortalClose;
	
	AnimStateMachine m_states;
	bool m_actionPossible;
	bool m_levelHighEnough;
	bool m_used;
	AudioSource m_soundHandleActive;
	AudioSource m_soundHandleOpen;
	
	#region Action
	
	public override bool GetPlayScaleBounceOnAction() {
		return false;
	}

	/// <summary>
	/// Heroes in range always set m_actionPossible, even while the portal is inactive, so the "not
	/// yet unlocked" text still shows; actually using it needs "ActiveInRange".
	/// </summary>
	public override bool OnPlayerCanAction( PlayerData actioner, bool altButton ) {
		if ( altButton ) {
			return false;
		}

		if ( actioner == null ) {
			return false;
		}

		// no portals for monsters for now
		if ( actioner.IsHero == false ) {
			return false;
		}

		//show UI element next frame portal in range and inactive
		m_actionPossible = true;
		
		//if active state then can even start action
		if ( m_states.GetStateName() != "ActiveInRange" ) {
			return false;
		}

		return true;
	}

	public override bool OnAction( Player actioner, bool altButton ) {
		if ( OnPlayerCanAction( actioner.GetPlayerData(), altButton ) ) {
			m_states.QueueState( "Action" );
			return true;
		}

		return false;
	}

	#endregion
	void Start() {
		m_states = gameObject.GetComponent<AnimStateMachine>();
		m_states.SetDelegateUpdateState( UpdateState );
		m_states.SetDelegateOnEnterState( OnEnterState );
		m_states.SetDelegateOnExitState( OnExitState );
		m_textInactiveInRange.gameObject.SetActive( false ); //text that only shows if the portal is not the unlocked yet
		m_textActiveInRange.gameObject.SetActive( false ); //text that only shows if the portal is active and unlocked

		m_portal.gameObject.SetActive( false );

		//start all stones playing static noise anim
		for ( var i = 0; i < m_stones.Length; ++i ) {
			// Stone animation index 1 is the static noise loop, 0 the spin down and 2 the melt, so
			// every stone needs at least three animations.
			m_stones[i].Play( m_stones[i].animations[ 1 ].name );
		}
	}

	void Update() {
		//cant leave once used to avoid issues
		if ( m_used == false ) {
			bool acheived = false;
			// With no hero data the level counts as not reached, so the portal goes back to
			// inactive.
			var hero = SystemLevel.GetHeroPlayerData();
			if ( hero != null )
			{
				acheived = hero.Level >= 10f;
			}
			if ( m_levelHighEnough == false && acheived ) {
				
				//level requirement has been met, animate stones to full spin down
				//set them to ignore, they will move into the final animation when they are ready
				for ( var i = SystemPlayers.GetTotalBossAttempts() * 2; i < m_stones.Length; ++i ) {
					m_stones[ i ].Play( m_stones[ i ].animations[ 0 ].name );
				}

				//changed state to active
				m_states.QueueState( "Active" );
			}
			else if ( m_levelHighEnough && acheived == false ) {
				//level has dropped below requirement, play the static noise animation and change state to inactive
				m_portal.gameObject.SetActive( false );
				for ( var i = 0; i < m_stones.Length; ++i ) {
					m_stones[ i ].Play( m_stones[ i ].animations[ 1 ].name );
				}
				
				m_states.QueueState( "Inactive" );	
			}

			//save new game level
			m_levelHighEnough = acheived;
		}
	}

	/// <summary>
	/// Switches between the in-range and out-of-range versions of the inactive and active states,
	/// based on whether a hero checked in since the last state update.
	/// </summary>
	void UpdateState( int stateId, string stateName ) {
		switch ( stateName ) {
			case "Inactive" :
				if ( m_actionPossible ) {
						m_states.QueueState( "InactiveInRange" );				
				}
				break;
			case "InactiveInRange" :
				if ( m_actionPossible == false ) {
						m_states.QueueState( "Inactive" );					
				}
				break;
			case "Active" :
				if ( m_actionPossible ) {
						m_states.QueueState( "ActiveInRange" );					
				}
				break;
			case "ActiveInRange" :
				if ( m_actionPossible == false ) {
						m_states.QueueState( "Active" );					
				}
				break;
		}

		m_actionPossible = false;
	}

	void OnEnterState( int oldStateId, string oldStateName ) {

		// Attempts left, never below zero; with 3 allowed and 1 used this is 2, giving triforce
		// states like "Active2".
		int attempts = Mathf.Max( 0, SystemMenu.GetBossAttemptsAllowed() - SystemPlayers.GetTotalBossAttempts());
		//show text on certain states
		switch ( m_states.GetStateName() ) {
			case "Inactive" :
				SystemAudio.Stop( m_soundHandleActive, 0.5f );
				m_soundHandleActive = null;
				//it came from active, play that transition anim, else leave it as is
				if (oldStateName == "Active"){
					// Both none left and a full 3 left use the plain "Inactive" triforce state
					// without a number.
					if (attempts == 0 || attempts == 3) {
						m_triforce.SetState( "Inactive" );
					} else {
						m_triforce.SetState( "Inactive" + attempts.ToString() );
					}
				}
				break;
			case "InactiveInRange" :
				SystemAudio.Stop( m_soundHandleActive, 0.5f );
				m_soundHandleActive = null;
				m_textInactiveInRange.gameObject.SetActive( true );
				m_textActiveInRange.gameObject.SetActive( false );
				break;
			
			case "Active" :
				// The null check keeps a second loop from starting when moving between Active and
				// ActiveInRange.
				if (m_soundHandleActive == null)
				{
					m_soundHandleActive = SystemAudio.Play( m_soundLoopActive, transform );
				}
				//it came from inactive, play that transition anim, else leave it as is
				if (oldStateName =="Inactive"){
					if (attempts == 0) {
						m_triforce.SetState( "Depleted"  );
					} else {
						m_triforce.SetState( "Active" + attempts.ToString()  );
					}
				}
				m_textActiveInRange.gameObject.SetActive( false );
				break;
			case "ActiveInRange" :
				if (m_soundHandleActive == null)
				{
					m_soundHandleActive = SystemAudio.Play( m_soundLoopActive, transform );
				}
				m_textActiveInRange.gameObject.SetActive( true );
				
				SystemLevel.GetGUI().ShowHeroStats();
				break;
			case "Action":
				// m_used freezes the level check in Update, so a level drop can no longer send the
				// portal back to inactive during the fight.
				m_used = true;
				Singleton<SystemLevel>.Get.OnEnterPortal( gameObject );
				if (attempts > 0) {
					m_triforce.SetState( "Action" + attempts.ToString() );
				}
				break;
			case "OpenPortal":
				//start animation for the portal to start opening
				m_portal.gameObject.SetActive( true );
				m_portal.SetState( "Activate" );
				if (m_soundHandleOpen == null) {
					m_soundHandleOpen = SystemAudio.Play(m_soundLoopOpen);
				}
				SystemAudio.Play( m_soundPortalOpen, transform);
				// The open loop is stopped straight after it starts and fades out over 3 seconds,
				// so it only plays as a tail under the one-shot open sound.
				SystemAudio.Stop( m_soundHandleOpen, 3f );
				m_soundHandleOpen = null;
				SystemAudio.Stop( m_soundHandleActive, 1f );
				m_soundHandleActive = null;
				break;
			case "TeleportBack":
				m_used = true;
				if (m_soundHandleOpen == null) {
					m_soundHandleOpen = SystemAudio.Play(m_soundLoopOpen, transform);
				}
				if (m_soundHandleActive == null) {
					m_soundHandleActive = SystemAudio.Play(m_soundLoopActive, transform);
				}
				break;
			case "Disabled" :
				//start animation for the portal to close
				m_portal.SetState( "Deactivate");
				if (attempts > 0) {
					m_triforce.SetState( "Inactive" + attempts.ToString() );
				}
				SystemAudio.Play(m_soundPortalClose, transform);
				SystemAudio.Stop( m_soundHandleOpen, 0.5f );
				m_soundHandleOpen = null;
				SystemAudio.Stop( m_soundHandleActive, 2.0f );
				m_soundHandleActive = null;
				break;
			case "DestroyPortal":
				m_used = true;
				//start animation to close the portal for good
				m_portal.SetState( "DeactivateFinal" );
				SystemAudio.Stop( m_soundHandleOpen, 0.1f );
				m_soundHandleOpen = null;
				SystemAudio.Stop( m_soundHandleActive, 0.1f );
				m_soundHandleActive = null;
				break;
		}
	}

	void OnExitState( int newStateId, string newStateName ) {
		//show text on certain states
		switch ( m_states.GetStateName() ) {
			case "InactiveInRange" :
				m_textInactiveInRange.gameObject.SetActive( false );
				break;
			case "ActiveInRange" :
				m_textActiveInRange.gameObject.SetActive( false );
				SystemLevel.GetGUI().HideHeroStats();
				break;
		}
	}
	/// <summary>
	/// Spawns a melt effect only for stones with a matching, non-null prefab; the effects sit at z
	/// 0 under the portal.
	/// </summary>
	void MsgMeltStones()
	{
		for ( var i = 0; i < m_stones.Length; ++i ) {
			//destroy all stones (vfx?)
			m_stones[i].Play( m_stones[i].animations[ 2 ].name );
			if ( m_prefabStoneMeltEffects.IsIndexValid( i ) && m_prefabStoneMeltEffects[i] != null ) {
				ExtentionsMethodsPool.Spawn( m_prefabStoneMeltEffects[i], ((Vector2)m_stones[i].transform.position).WithZ( 0f ), Quaternion.identity, transform );
			}
		}
	}
}
