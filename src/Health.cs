/*
 * Tracks an object's hit points and decides whether, and how much, incoming damage lands. Damage
 * first passes CanDamage's invincibility, self-fire and allowed-source checks. It is then scaled
 * by the source modifier, a friendly multiplier, resistance, vulnerability and a per-hit cap
 * before it is subtracted. Results go upwards as OnKilled or OnDamaged messages and also to the
 * attack's source objects. Max-health modifiers and ChangeHealth requests are only queued, and
 * Update applies them on a later frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class Health : MonoBehaviour
{
	[SerializeField] private string m_vulnerableState = string.Empty;
	[SerializeField] private float m_vulnerableDamageMult = 1;
	[SerializeField] private float m_healthMax = 0;
	[SerializeField] private float m_spawnInvulnerableTime = 0.5f;
	
	[SerializeField] private float m_damageResistance = 1f;
	[SerializeField] private bool m_flashOnHit = true;
	[SerializeField] private eAllowedDamageSource m_allowedDamageSource;

	private static readonly string ANIM_SOURCE = "ANIM";
	private static readonly string STRING_SPAWNED = "spawned";
    static readonly string MSG_CONTACTANIM = "MsgContactAnim";
    static readonly string MSG_ONKILLED = "OnKilled";
    static readonly string MSG_ONDAMAGED = "OnDamaged";
    static readonly string MSG_ONATTACKCONTACT = "MsgOnAttackContact";

	private float m_healthMaxFinal;
	private float m_healthCurrent;

	private float m_damageResistanceFinal;

	private bool m_vulnerable;

	/// <summary>
	/// One entry per source name, such as the anim and spawn entries; while any entry exists,
	/// DamageNoSource, CanDamage and Damage all return false.
	/// </summary>
	private TimedList<string> m_invincibilityList = new TimedList<string>();

	/// <summary>
	/// Set by DelayDeath; while it is set, a lethal Damage leaves 0.01 health and keeps the hit in
	/// m_delayedDeathInfo for DelayDeathEnd.
	/// </summary>
	private bool m_delayDeath;
	private DamageInfo m_delayedDeathInfo;

	private ValueModifierStack m_maxHealthModifierQueued;
	float m_changeHealthQueued;
	private float m_maxDamagePerHit;

	public float GetHealthCurrent() {return m_healthCurrent;}
	public float GetHealthMax() {return m_healthMaxFinal;}
	public float GetHealthRatio() {return Mathf.Clamp01(m_healthCurrent / m_healthMaxFinal);}
	public float GetDamageResistance() {return m_damageResistanceFinal;}
	public float GetVulnerableMultiplier() {return m_vulnerableDamageMult;}
	public bool GetVulnerable() {return m_vulnerable;}
	public eAllowedDamageSource GetAllowedDamageSource() {return m_allowedDamageSource;}

    public void SetMaxDamagePerHit(float maxDamagePerHit){
        m_maxDamagePerHit = maxDamagePerHit;
    }

	public void ModifyHealthMax(ValueModifierStack modifier){
		// A second call before the next Update replaces the first modifier.
		m_maxHealthModifierQueued = modifier;
	}

	void ModifyHealthMaxInternal(ValueModifierStack modifier){
	}

	public void ModifyDamageResistance(ValueModifierStack modifier){
		// Always starts from the serialized base, so repeated calls replace rather than stack;
		// Damage divides by the result, so a value of 2 halves incoming hits.
		m_damageResistanceFinal = modifier.Modify(m_damageResistance);
	}

	public bool DamageNoSource(float amount)
	{
		if(!m_invincibilityList.Empty())
			return false;

		amount /= m_damageResistanceFinal;

		if(m_vulnerable)
			amount *= m_vulnerableDamageMult;

		if(m_flashOnHit == true && m_healthCurrent > 0f && amount > 0f)
		{
			ColorTinterBase colorTintBase = GetComponent<ColorTinterBase>();
			if (colorTintBase == null){
				colorTintBase = gameObject.AddComponent<ColorTinterBase>();
			}

			colorTintBase.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
		}

		// Unlike Damage, there is no friendly multiplier or per-hit cap here, and the 0.5 floor
		// means this path never kills and never sends OnKilled.
		m_healthCurrent -= amount;
		m_healthCurrent = Mathf.Max(0.5f, m_healthCurrent);

		DamageSource source = new DamageSource (null, null, null);

		DamageInfo info = new DamageInfo(amount, 0f, 0f, Vector2.zero, source);
		
		SendMessageUpwards (MSG_ONDAMAGED, info, SendMessageOptions.DontRequireReceiver);

		if(m_vulnerable == true && !string.IsNullOrEmpty(m_vulnerableState))
		{
			m_vulnerable = false;
			SendMessageUpwards(Constants.MSG_SETSTATE, m_vulnerableState, SendMessageOptions.DontRequireReceiver);
		}

		return true;
	}

	public void ChangeHealth(float newhealth){
		if(IsDead() && Debug.isDebugBuild){
			Debug.LogWarning("Changed health while dead!");
		}
		// Update applies this only if the value is above zero and the object is alive then, so
		// ChangeHealth(0) has no effect.
		m_changeHealthQueued = newhealth;
	}

	public void AnimVulnerableOn()
	{
		m_vulnerable = true;
	}

	public void AnimVulnerableOff()
	{
		m_vulnerable = false;
	}

	public void AnimClearTags()
	{
		AnimStopInvincibility();
		AnimVulnerableOff();
	}

	public void AnimStartInvincibility()
	{
		StartInvincibility(ANIM_SOURCE);
	}

	public void AnimStopInvincibility()
	{
		StopInvincibility(ANIM_SOURCE);
	}

	public void StartInvincibility(string source)
	{
		m_invincibilityList.Add(source);
	}

	public void StartInvincibility(string source, float time)
	{
		m_invincibilityList.Add(source, time);
	}

	public void StopInvincibility(string source )
	{
		m_invincibilityList.Remove(source);
	}

	public bool CanDamage(DamageSource damageSource)
	{
		return CanDamage(damageSource, false);
	}

	public bool CanDamage(DamageSource damageSource, bool hitFriendly)
	{
		return CanDamage(damageSource, hitFriendly, false);
	}

	public bool CanDamage(DamageSource damageSource, bool hitFriendly, bool ownFire)
	{
		// Invincibility is checked before the null test, so a null source passes on any
		// non-invincible object without the alive or source checks.
		if(!m_invincibilityList.Empty())
			return false;

		if(damageSource == null)
			return true;

		if(!IsAlive())
			return false;
		
        //Prevent damaging yourself.
        if (!ownFire && damageSource.m_sourcePlayer != null && damageSource.m_sourcePlayer.GameObject == this.gameObject)
            return false;

		if(SystemLevel.GetHeroBattleActive() == true)
		{
			hitFriendly = true;
		}

		if (!hitFriendly)
		{
			// Filters on the attack's owner against the hero. Hero accepts only the hero's
			// attacks, and NonHero rejects them. NonFriendly rejects attacks where neither the
			// owner nor this object is the hero. A hero battle forces hitFriendly on, which skips
			// this filter.
			switch (m_allowedDamageSource)
			{
			case eAllowedDamageSource.NonFriendly:
				if(!hitFriendly && SystemPlayers.GetHeroPlayerData().GameObject != damageSource.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != this.gameObject)
					return false;
				break;
			case eAllowedDamageSource.Hero:
				if(SystemPlayers.GetHeroPlayerData().GameObject != damageSource.m_sourceOwnerPlayer)
					return false;
				break;
			case eAllowedDamageSource.NonHero:
				if(SystemPlayers.GetHeroPlayerData().GameObject == damageSource.m_sourceOwnerPlayer)
					return false;
				break;
			default:
				break;
			}
		}

		return true;
	}

	public bool Damage(DamageInfo damage, bool hitFriendly )
	{
		if(!m_invincibilityList.Empty())
			return false;

		if(damage.m_source == null)
			return false;

		if(!CanDamage(damage.m_source, hitFriendly))
			return false;
		
		if(damage.m_source.m_damageMod != null)
			damage.m_amount = damage.m_source.m_damageMod.Modify(damage.m_amount);

		// The same owner test as NonFriendly; such hits are scaled by the global friendly
		// multiplier.
		bool isDamageFriendly = SystemPlayers.GetHeroPlayerData().GameObject != damage.m_source.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != this.gameObject;
		if(isDamageFriendly)
			damage.m_amount *= SystemBalance.FriendlyDamageMultiplier;

		// DamageInfo is a reference type, so this scaling changes the caller's object too.
		// Example: 20 damage with resistance 2 and vulnerable multiplier 1.5 becomes 10, then 15,
		// and a cap of 12 lands 12.
		damage.m_amount /= m_damageResistanceFinal;

		if(m_vulnerable == true)
			damage.m_amount *= m_vulnerableDamageMult;
		// Clamp the damage to avoid one shotting low hitpoint targets
		if(m_maxDamagePerHit > 0){
			damage.m_amount = Mathf.Min(damage.m_amount, m_maxDamagePerHit);
		}

        // With m_animOnContactVictim set, health is untouched and the hit only triggers a contact
        // animation; the attack-contact messages below are still sent.
        if (damage.m_animOnContactVictim)
        {
            SendMessageUpwards(MSG_CONTACTANIM, damage, SendMessageOptions.DontRequireReceiver);
        } else {

            if (m_flashOnHit == true && m_healthCurrent > 0f && damage.m_amount > 0f)
            {
                ColorTinterBase colorTintBase = GetComponent<ColorTinterBase>();
                if (colorTintBase == null)
                {
                    colorTintBase = gameObject.AddComponent<ColorTinterBase>();
                }

                colorTintBase.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
            }

            m_healthCurrent -= damage.m_amount;
            m_healthCurrent = Mathf.Max(0f, m_healthCurrent);

            if (m_delayDeath && IsDead())
            {
                m_delayedDeathInfo = damage;
                // 0.01 keeps IsDead false, so the lethal hit reports OnDamaged until
                // DelayDeathEnd.
                m_healthCurrent = 0.01f;
            }

            // If this damage kills then we send our messages
            if (IsDead())
            {
                SendMessageUpwards(MSG_ONKILLED, damage, SendMessageOptions.DontRequireReceiver);
			}
			else {
				SendMessageUpwards(MSG_ONDAMAGED, damage, SendMessageOptions.DontRequireReceiver);

				// A non-lethal hit while vulnerable ends vulnerability and, if a state name is
				// set, asks the owner to switch to it.
				if(m_vulnerable == true && !string.IsNullOrEmpty(m_vulnerableState))
				{
					m_vulnerable = false;
					SendMessageUpwards(Constants.MSG_SETSTATE, m_vulnerableState, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
        if (damage.m_source.m_source != null) {
            // Send the attack dealt to the projectile and the player
            damage.m_source.m_source.SendMessage (MSG_ONATTACKCONTACT, damage, SendMessageOptions.DontRequireReceiver);
            // The direct source always hears of the contact; the owning player is told separately
            // only when it is a different object.
            if (damage.m_source.m_source != damage.m_source.m_sourceOwnerPlayer && damage.m_source.m_sourceOwnerPlayer != null) {
                damage.m_source.m_sourceOwnerPlayer.SendMessage (MSG_ONATTACKCONTACT, damage, SendMessageOptions.DontRequireReceiver);
            }
        }
		return true;
	}

	public void Suicide()
	{
		// The check on current health means OnKilled is sent once; the generated hit names this
		// object as both source and owner.
		if (m_healthCurrent > 0f)
		{
			m_healthCurrent = 0f;
			SendMessageUpwards(MSG_ONKILLED, new DamageInfo(1f, 0f, 0f, Vector2.right, new DamageSource(gameObject, gameObject, null)), SendMessageOptions.DontRequireReceiver);
		}
	}

	public void InstaKill(DamageInfo info)
	{
		if(m_healthCurrent > 0f)
		{
			m_healthCurrent = 0f;
			SendMessageUpwards(MSG_ONKILLED, info, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void MsgHeal(MsgParams msgParams)
	{
		Heal(msgParams.m_float);
	}

	public void Heal(float amount)
	{
		if(IsDead() && SystemDebug.ErrorsEnabled){
			// Never use heal on a dead object, use resurrect instead.
			Debug.LogError("Chagned health while dead!");
		}
		// The log does not stop the change, so a positive amount lifts a dead object's health
		// above zero.
		m_healthCurrent += amount;
		m_healthCurrent = Mathf.Min(m_healthCurrent, m_healthMaxFinal);
	}

	public void Resurrect(float withHealth)
	{
		// 0.1 makes IsAlive true so Update accepts the queued value: Resurrect(50) reads 0.1 until
		// the next Update sets 50.
		m_healthCurrent = 0.1f;
		ChangeHealth(withHealth);
	}

	public bool IsAlive()
	{
		return m_healthCurrent > 0f;
	}

	public bool IsDead()
	{
		return m_healthCurrent <= 0f;
	}

	public void DelayDeath()
	{
		m_delayDeath = true;
	}

	public void DelayDeathEnd()
	{
		// Kills with the stored lethal hit and a tiny amount, so the remaining 0.01 health drops
		// to zero and OnKilled is sent.
		if(m_delayDeath && m_delayedDeathInfo != null)
		{
			m_delayDeath = false;
			// InstaKill zeroes health outright, so this amount only changes what OnKilled carries;
			// clearing the stored info first stops a later call reusing it.
			m_delayedDeathInfo.m_amount = 0.1f;
			DamageInfo delayedInfo = m_delayedDeathInfo;
			m_delayedDeathInfo = null;
			InstaKill( delayedInfo );
		}
		else
		{
			m_delayDeath = false;
		}
	}

	private void Recycle(GameObject prefab)
	{
		// Resets per-life flags, including any spawn invincibility, without restoring health.
		m_vulnerable = false;
		m_invincibilityList.Clear();
	}

	private void Awake()
	{
		PreSpawn();
	}

	private void PreSpawn()
	{
		// Final values restart from their serialized bases, discarding earlier modifiers.
		m_healthMaxFinal = m_healthMax;
		m_healthCurrent = m_healthMaxFinal;
	
		m_damageResistanceFinal = m_damageResistance;
		
		if(m_spawnInvulnerableTime > 0f)
			StartInvincibility(STRING_SPAWNED, m_spawnInvulnerableTime);
	}

	private void Update()
	{
		m_invincibilityList.Update();

		if(m_maxHealthModifierQueued != null){
			// Applied only while alive or while the max is zero; the modifier is discarded either
			// way. A raise adds the gain to current health: max 100 to 150 with 40 current gives
			// 90, while a drop to 60 clamps 90 to 60.
			if(IsAlive() || m_healthMaxFinal == 0){
				float formerMax = m_healthMaxFinal;
				m_healthMaxFinal = m_maxHealthModifierQueued.Modify(m_healthMax);
	
				if(m_healthMaxFinal > formerMax && formerMax > 0){
					m_healthCurrent += m_healthMaxFinal - formerMax;
				}
				// Clamp current at the end.
				m_healthCurrent = Mathf.Min(m_healthCurrent, m_healthMaxFinal);

			}
			m_maxHealthModifierQueued = null;
		}

		if(m_changeHealthQueued > 0 && IsAlive()){
			m_healthCurrent = m_changeHealthQueued;
			m_changeHealthQueued = 0;
			// In case the status overlay needs to catch up.
			gameObject.SendMessage(Constants.MSG_SNAPHEALTH);
		}
	}
}
