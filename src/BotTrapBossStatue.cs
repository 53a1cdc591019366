/*
 * During an active boss encounter with the boss not vulnerable, a bot in a side statue trap stays
 * put when it is near the boss walk-to point. It leaves when another eligible side trap lies near
 * that point, unless the hero makes bots run away or fights at range. Head and centre traps, and
 * all other cases, use BotTrap's rules.
 */
using UnityEngine;

public class BotTrapBossStatue : BotTrap
{
	[SerializeField] bool m_botExitAfterAttack;

	protected override bool GetShouldExitAfterAttack()
	{
		return m_botExitAfterAttack;
	}

	public override bool ShouldExitTrap()
	{
		if(!SystemLevel.GetBossEncounterActive()) { return base.ShouldExitTrap(); }
		Boss boss = SystemLevel.GetBossEncounter().GetBoss();
		
		if(boss.GetVulnerable()) { return base.ShouldExitTrap(); }
		
		var bossStatue = boss.GetComponent<BossBuriedStatue>();
		
		var positionPoint = bossStatue.GetBotTargetWalkToPosition();
		var traps = bossStatue.GetTraps();

		if(GetTrap() == bossStatue.GetHeadTrap() || GetTrap() == bossStatue.GetCenterTrap()) { return base.ShouldExitTrap(); }

		var hero = SystemLevel.GetHeroObject().GetComponent<Player>();
		bool botShouldRunAway = hero.GetStatusManager().GetBotShouldRunAway();
		// A relative range of 2 or more, or the statue allowing ranged hero attacks, counts as
		// ranged.
		bool heroUsingRangedWeapon = SystemLevel.GetHeroPlayerData().GameData.GetWeaponData().m_weapon.m_relativeRange >= 2;
		heroUsingRangedWeapon |= bossStatue.GetCanHeroAttackAtRange();
		
		if(!botShouldRunAway && !heroUsingRangedWeapon)
		{
			if( ((Vector2)transform.position - positionPoint).sqrMagnitude <= BotGhost.TRAP_ENTER_DIST_TO_SHAMAN_SQR )
			{
				return false;
			}
			foreach(PropTrap trap in traps)
			{
				var botTrap = trap.GetComponent<BotTrap>();
				// Leaving is only worthwhile if a bot could enter another side trap close to the
				// walk-to point.
				if(botTrap != null && trap != bossStatue.GetHeadTrap() && trap != bossStatue.GetCenterTrap() && trap.GetCanAction(m_data, false) && botTrap.ShouldEnterTrap())
				{
					float distSqr = ((Vector2)botTrap.transform.position - positionPoint).sqrMagnitude;
					if(distSqr <= BotGhost.TRAP_ENTER_DIST_TO_SHAMAN_SQR)
					{
						return true;
					}
				}
			}
		}

		return base.ShouldExitTrap();
	}
}
