/*
 * A statue prop that a player whose data is not alive can use once, with the main button, while in
 * the current room; using it spawns a monster for that player at the statue's position and
 * despawns the statue. Start chooses the monster from the spawn group and plays its statue
 * animation. OnPlayerCanAction sets m_actionPossible, and Update reads it to show or hide the
 * indicator and then clears it.
 */
using UnityEngine;

public class PropMonsterStatue : Prop {
	[SerializeField] private GameObject m_prefabActionableIndicator;
	[SerializeField] private SpawnGroup m_prefabMonsterGroup;
	[SerializeField] private bool m_flipMonster;
	[SerializeField] private float m_actionableIndicatorOffset = 2.0f;
	private GameObject m_actionableIndicator;
	private bool m_actionPossible;
	private Player m_prefabMonster;
	private bool m_used;

	#region Action
	public override bool GetPlayScaleBounceOnAction() {
		return false;
	}

	public override bool GetCanAction( PlayerData actioner, bool altButton = false ) {
		// m_used is set by OnAction, so a statue refuses every action after its first use.
		if ( m_used ) {
			return false;
		}

		if ( altButton ) {
			return false;
		}

		if ( !gameObject.activeInHierarchy ) {
			return false;
		}

		// The statue answers only to an actioner whose IsAlive is false. A living player can never
		// use it.
		if ( actioner.IsAlive ) {
			return false;
		}

		if ( !IsCurrentRoom() ) {
			return false;
		}

		return true;
	}

	public override bool OnPlayerCanAction( PlayerData actioner, bool altButton ) {
		if ( GetCanAction( actioner, altButton ) ) {
			m_actionPossible = true;
			return true;
		}

		return false;
	}

	public override bool OnAction( Player actioner, bool altButton ) {
		if ( OnPlayerCanAction( actioner.GetPlayerData(), altButton ) ) {
			SystemLibrary.OnEntryFound( actioner.GetPlayerData(), gameObject, null );

			// m_used is set before the monster spawns and the statue despawns, so GetCanAction
			// rejects any later call on this object.
			m_used = true;

			Singleton<SystemLevel>.Get.SpawnMonster( actioner.GetPlayerData(), m_prefabMonster.gameObject, transform.position, m_flipMonster );
			
			ExtentionsMethodsPool.Despawn( gameObject );
			return true;
		}

		return false;
	}
	#endregion

	private void Start() {
		m_used = false;

		if ( m_prefabActionableIndicator != null ) {
			m_actionableIndicator = ExtentionsMethodsPool.Spawn( m_prefabActionableIndicator );
			m_actionableIndicator.transform.parent = transform;
			// The cast to Vector2 drops z. A statue at (3, 1, 5) with offset 2 puts the indicator
			// at (3, 3, 0).
			m_actionableIndicator.transform.position = (Vector2)( transform.position + Vector3.up * m_actionableIndicatorOffset );
			m_actionableIndicator.SetActive( false );
		}

		//replace the monster group
		if ( m_prefabMonsterGroup )
		{
			var go = m_prefabMonsterGroup.GetObject();
			if ( go )
			{
				m_prefabMonster = go.GetComponent<Player>();
			}
			
			var sprite = GetComponent<exSpriteAnimation>();
			if (m_prefabMonster && sprite && m_prefabMonster.GetAnimationStatue() != null )
			{
				sprite.Play( m_prefabMonster.GetAnimationStatue() );
			}
		}

		// The statue is despawned before the throw, so it does not remain in the level without a
		// monster to spawn.
		if ( m_prefabMonster == null ) {
			//throw safeguard
			ExtentionsMethodsPool.Despawn( gameObject );
			throw new System.Exception( "Monster statue with null monster prefab " );
		}
	}

	private void Update() {
		// Update only toggles m_actionableIndicator when it was spawned, so a statue without an
		// indicator prefab skips this.
		if ( m_actionableIndicator != null && m_actionPossible && ( m_actionableIndicator.activeSelf == false ) ) {
			m_actionableIndicator.SetActive( true );
		}
		else if ( m_actionableIndicator != null && m_actionPossible == false && ( m_actionableIndicator.activeSelf ) ) {
			m_actionableIndicator.SetActive( false );
		}

		// The flag is cleared every frame, so the indicator stays visible only while
		// OnPlayerCanAction keeps setting it between Updates.
		m_actionPossible = false;
	}
}
