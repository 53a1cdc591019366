/*
 * Trap bot that attacks only after the target has stayed within m_botAttackDistance for longer
 * than m_trapCrosshairAttackDelay. The timer climbs while the target is close and decays while it
 * is far.
 */
using UnityEngine;

public class BotTrapAimCrosshair : BotTrap
{
	float m_crosshairAttackDelayTimer = 0.0f;
	[SerializeField] [Tooltip("Distance reticule will be from target before bot will press attack")]
	float m_botAttackDistance = 20.0f;
	[SerializeField]
	bool m_botAlwaysExitAfterAttack = true;
	
	void Update()
	{
		// The attack offset is refreshed from the spawn node every frame, before base.Update aims.
		SetAttackPositionOffset(GetTrap().GetAttackSpawnNode(-1));
		base.Update();

		if(GetTargetDist() < m_botAttackDistance)
		{
			m_crosshairAttackDelayTimer += Time.deltaTime;
		}
		else if(m_crosshairAttackDelayTimer > 0.0f)
		{
			m_crosshairAttackDelayTimer -= Time.deltaTime;
		}
		
	}

	/// <summary>
	/// The trap always counts as in hit range, so the out-of-range exit timer in BotTrap stays at
	/// zero.
	/// </summary>
	public override bool CanTrapHitHero()
	{
		return true;
	}

	protected override bool GetShouldTryAttacking() 
	{ 
		return (m_crosshairAttackDelayTimer > SystemBot.Data.m_trapCrosshairAttackDelay && GetTargetDist() < m_botAttackDistance); 
	}

	protected override bool GetShouldExitAfterAttack()
	{
		if(m_botAlwaysExitAfterAttack)
		{
			return true;
		}
		return base.GetShouldExitAfterAttack();
	}
}
