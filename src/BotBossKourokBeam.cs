using UnityEngine;

/// <summary>
/// Beam trap that holds fire until a blob bomb sits between the hero and the hero's escape routes.
/// </summary>
public class BotBossKourokBeam : BotTrap
{
	[Tooltip("Distance to side of blob before it's safe to attack hero")]
	[SerializeField]
	private float m_heroToSideOfBlobDist = 60.0f;

	[Tooltip("Distance in front of blob before it's safe to attack hero")]
	[SerializeField]
	private float m_heroBehindBlobDist = 60.0f;

	[Tooltip("Time after its been not safe until it's safe to attack hero")]
	[SerializeField]
	private float m_dontAttackDelayTime = 1.0f;

	private Vector2 m_blobPosition = Vector2.zero;
	private float m_dontAttackTimer;
	private float m_spawningBlobTimer;

	private void Update()
	{
		// Timers tick before base.Update so the attack checks below use this frame's values.
		m_dontAttackTimer -= Time.deltaTime;
		m_spawningBlobTimer -= Time.deltaTime;

		base.Update();
	}

	//sometimes they are placed inside lava
	public override bool CanTrapHitHero()
	{
		return true;
	}

	protected override bool GetShouldTryAttacking()
	{
		if(m_dontAttackTimer > 0.0f)
		{
			return false;
		}

		return base.GetShouldTryAttacking();
	}

	protected override void UpdateTarget()
	{
		if(Singleton<SystemBot>.Get.GetDifficulty() == SystemBot.eDifficulty.Easy)
		{
			base.UpdateTarget();
			return;
		}
		
		GameObject target = SystemLevel.GetHeroObject();
		Player targetPlayer = target.GetComponent <Player>();

		// Don't bother with all the other stuff if the player is stunned!
		if (targetPlayer.GetStunned())
		{
			// A stunned hero cannot escape, so attacking is allowed at once.
			m_dontAttackTimer = 0.0f;
			base.UpdateTarget();
			return;
		}

		GameObject blobObj = Singleton<SystemLevel>.Get.GetMonstersSpawned().Find(item => item.GetComponent<BossTentacleBlobBomb>() != null);
		
		if (blobObj == null)
		{
			// With no blob, attacks wait for up to 2 seconds after a spawn message, using the
			// reported blob position.
			if(m_spawningBlobTimer <= 0.0f)
			{
				base.UpdateTarget();
				return;
			}
		}
		else
		{
			m_blobPosition = blobObj.transform.position;
		}

		Vector2 heroPlayerDir = ((Vector2)transform.position - (Vector2)targetPlayer.transform.position).normalized;
		Vector2 heroBlobDir = m_blobPosition - (Vector2)targetPlayer.transform.position;

		// These are the blob's offsets from the hero, measured across and along the line from hero
		// to trap.
		float blobDistToSideOfHero = Vector2.Dot(heroPlayerDir.GetTangent(), heroBlobDir);
		float blobDistBehindHero = Vector2.Dot(heroPlayerDir, heroBlobDir);
		
		// The aim point is halfway between the hero and the blob.
		SetTarget(((Vector2)targetPlayer.transform.position + m_blobPosition) * 0.5f);

		// If the blob is in front of the player, or to the side
		// Safe to attack the player because the blob is blocking from the
		// side that the player can come from.
		if(Mathf.Abs(blobDistToSideOfHero) > m_heroToSideOfBlobDist || blobDistBehindHero < -m_heroBehindBlobDist)
		{
			m_dontAttackTimer = 0.0f;	// Attack now, it's safe!
		}
		else
		{
			// Any unsafe frame restarts the full delay, so the hero must stay blocked for
			// m_dontAttackDelayTime seconds.
			m_dontAttackTimer = m_dontAttackDelayTime;
		}
	}

	void MsgOnBlobSpawned(Vector2 position)
	{
		m_blobPosition = position;
		m_spawningBlobTimer = 2.0f;
	}
}
