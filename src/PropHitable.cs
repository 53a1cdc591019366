using UnityEngine;

/// <summary>
/// Reacts to hit, damage and kill messages sent to this object: spawns effects, plays the hit sound
/// and bounce animation, and on death moves to "Death", spawns a death effect, then either despawns
/// or leaves itself as collision-free scenery.
/// </summary>
public class PropHitable : MonoBehaviour {
	#region Static references to avoid String hashing operations
	private static readonly string ANIM_HIT_NAME = "AnimHitBounce";
	#endregion
	[SerializeField] private Vector2 m_spawnOnHitOffset = Vector2.zero;
	[SerializeField] private GameObject m_spawnOnHit;
	[SerializeField] private GameObject m_spawnOnDeath;
	[SerializeField] private AudioCue m_soundHit;
	[SerializeField] private bool m_destroyWhenDead;
	[SerializeField] private bool m_collisionOffWhenDead;
	[SerializeField] private bool m_shouldBotHeroTarget;
	[SerializeField] private bool m_shouldBotMonsterTarget;
	private AnimStateMachine m_states;
	private Animation m_unityAnimation;
	#region Target
	public void SetSpawnOnHitOffset(Vector2 offset) {
		m_spawnOnHitOffset = offset;
	}

	public bool GetShouldBotHeroTarget() {
		return m_shouldBotHeroTarget;
	}

	public bool GetShouldBotMonsterTarget() {
		return m_shouldBotMonsterTarget;
	}
	#endregion
	#region GameState
	/// <summary>
	/// Undoes the death changes when a pooled instance is reused: copies the prefab's sprite scale
	/// back and, if collision was turned off on death, turns it back on, including colliders on
	/// inactive children.
	/// </summary>
	private void Recycle(GameObject prefab)
	{
		var mySprite = GetComponent<exSprite>();
		var otherSprite = prefab.GetComponent<exSprite>();
		if( mySprite != null && otherSprite != null )
		{
			mySprite.scale = otherSprite.scale;
		}
		
		if ( m_collisionOffWhenDead )
		{
			if ( GetComponent<Rigidbody>() != null )
			{
				GetComponent<Rigidbody>().detectCollisions = true;
			}
			var colliders = GetComponentsInChildren<Collider>(true);
			foreach( var col in colliders )
			{
				col.enabled = true;
			}
		}
	}
	#endregion
	private void Start() {
		m_states = gameObject.GetComponent<AnimStateMachine>();
		m_unityAnimation = gameObject.GetComponent<Animation>();
	}

	/// <summary>
	/// The spawned effect sits at the hit offset and is rotated to face the damage direction; the
	/// sound and the effect each play only when assigned.
	/// </summary>
	private void OnHit( DamageInfo info ) {
		if ( (bool)m_spawnOnHit ) {
			var offset = (Vector3)m_spawnOnHitOffset;
			// With an offset of (1, 2) the effect spawns at position + (1, 2, -10), drawn in front
			// of the prop.
			offset.z -= 10f; //move closer to camera
			ExtentionsMethodsPool.Spawn( m_spawnOnHit, transform.position + offset, Utils.GetDirectionRotation( info.m_direction ), transform.parent );
		}

		if ( (bool)m_soundHit ) {
			SystemAudio.Play( m_soundHit, transform );
		}
	}

	private void OnDamaged( DamageInfo info ) {
		// The forced kill command is sent as a status
		// so that forced kill will not count as damage
		if ( info.m_isDamageFromStatus ) {
			return;
		}

		// Only play hit anim if that damage hits for a positive ammount
		if ( info.m_amount > 0f ) {
			OnHit( info );
			PlayHitAnim();
		}
	}

	private void OnKilled( DamageInfo info ) {
		// A second kill while already dying or dead must not spawn the death effect or despawn
		// again.
		if (m_states) {
			var currentState = m_states.GetStateName();
			if (currentState == "Death" || currentState == "Dead") {
				return;
			}
		}
		
		// effectively "Killed" as OnKilled is sent after OnDamaged and OnHit
		OnHit( info );

		//set state to "Death"
		if ( m_states != null ) {
			m_states.SetStateIfFound( "Death" );
		}

		//spawn whatever is needed for the death of the object
		if ( m_spawnOnDeath != null ) {
			// Unlike the hit effect this spawns in 2D with no z shift, so z is 0 and not the
			// prop's own depth.
			ExtentionsMethodsPool.Spawn( m_spawnOnDeath, (Vector2)transform.position + m_spawnOnHitOffset, Utils.GetDirectionRotation( info.m_direction ), transform.parent );
		}

		//handle destruction of this object
		if ( m_destroyWhenDead ) {
			// Despawning takes priority: when both flags are set, collision is never switched off
			// here.
			ExtentionsMethodsPool.Despawn( gameObject );
		}
        else if ( m_collisionOffWhenDead) {
			//turn off collision as this is to act as scenery now
			if ( GetComponent<Rigidbody>() != null ) {
				GetComponent<Rigidbody>().detectCollisions = false;
			}
			// Only active children are switched off here, while Recycle turns on inactive ones as
			// well.
			var colliders = GetComponentsInChildren<Collider>();
			foreach( var col in colliders ) {
				col.enabled = false;
			}
		}
	}


	private void PlayHitAnim() {
		if ( m_unityAnimation == null ) {
			return;
		}

		// Rewind animation if one is already playing, otherwise start it playing
		if ( m_unityAnimation.IsPlaying( ANIM_HIT_NAME ) == false ) {
			ResetLocalScale();
			m_unityAnimation.Play( ANIM_HIT_NAME );
		}
		else {
			m_unityAnimation.Rewind( ANIM_HIT_NAME );
		}
	}

	/// <summary>
	/// Keeps the facing sign but drops any leftover bounce scale, so a negative x becomes
	/// SCALE_FLIPPED and anything else becomes one.
	/// </summary>
	private void ResetLocalScale() {
		// Reset local sprite scale to one in case it was previously
		// Flipped by movement code.
		transform.localScale = transform.localScale.x < 0f
			? Constants.SCALE_FLIPPED
				: Vector3.one;
		var sprite = transform.GetComponent<exSprite>();
		if ( sprite != null ) {
			sprite.scale = (sprite.scale.x < 0f)
				? (Vector2)Constants.SCALE_FLIPPED
					: Vector2.one;
		}
	}

	/// <summary>
	/// A prop pooled mid-bounce would otherwise come back with a stretched scale.
	/// </summary>
	private void OnDisable() {
		ResetLocalScale();
	}
}
