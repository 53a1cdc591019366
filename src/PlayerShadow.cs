/*
 * Drives a sprite shadow under a player that swaps animations to show attack cooldown and
 * special-attack readiness, and spawns a flashing effect when the special becomes ready.
 * SpawnOnPlayer places a pooled copy as a child of the player, and Start registers the clips and
 * plays the first one. Each Update polls the player and recomputes the cooldown and special flags.
 * Only when a flag changes does it pick a new clip and spawn or despawn the effect. A coroutine
 * tints and flashes a new effect for 0.3 seconds and saves its alpha, so that the cleanup method,
 * which OnDisable also calls, can restore it.
 */
using UnityEngine;
using System.Collections;

public class PlayerShadow : MonoBehaviour
{
    [SerializeField]
    exSpriteAnimClip m_animDefault;

    [SerializeField]
    exSpriteAnimClip m_animCooldown;

    [SerializeField]
    exSpriteAnimClip m_animSpecial;

    [SerializeField]
    exSpriteAnimClip m_animCooldownSpecial;

    [SerializeField]
    Color m_specialEffectStartTint = Color.white;

    /// <summary>
    /// The effect starts at this alpha during the flash, and its own alpha is saved in the field
    /// below and put back afterwards.
    /// </summary>
    [SerializeField]
    float m_specialEffectStartAlpha = 1.0f;
    /// <summary>
    /// Holds the effect's saved original alpha, where -1 means nothing is saved and makes the
    /// cleanup method return without touching the effect.
    /// </summary>
    float m_specialEffectNormalAlpha = -1.0f;

    [SerializeField]
    GameObject m_prefabSpecialEffect;

    Player m_player;
    Attacks m_attacks;
    exSpriteAnimation m_anim;
    GameObject m_specialEffect = null;

    /// <summary>
    /// These hold the cooldown and special flags from the previous Update, and comparing against
    /// them limits clip changes and effect spawns to transitions.
    /// </summary>
    bool m_cooldown;
    bool m_special;

    bool m_effectsHidden;

    /// <summary>
    /// Spawns a pooled copy of this object at the player's position with z 90, parented to the
    /// player, and sets the player on that copy rather than on this component.
    /// </summary>
    public void SpawnOnPlayer(Player plr)
    {
        GameObject gameObject = ExtentionsMethodsPool.Spawn(this.gameObject, new Vector3(plr.transform.position.x, plr.transform.position.y, 90.0f), Quaternion.identity, plr.transform);

        if (gameObject)
        {
            PlayerShadow playerShadow = gameObject.GetComponent<PlayerShadow>();
            playerShadow.m_player = plr;
        }
    }

    public bool GetCooldownShadowOn() { return m_cooldown; }

    /// <summary>
    /// Clearing both flags means that, once the effects are shown again, a ready special reads as a
    /// fresh transition and respawns the effect.
    /// </summary>
    public void HideEffects()
    {
        m_effectsHidden = true;

        if (m_specialEffect != null)
        {
            ExtentionsMethodsPool.Despawn(m_specialEffect);
            m_specialEffect = null;
        }

        m_cooldown = false;
        m_special = false;
    }

    public void ShowEffects()
    {
        m_effectsHidden = false;
    }

    public void MsgHideShadowEffects()
    {
        HideEffects();
    }

    public void MsgShowShadowEffects()
    {
        ShowEffects();
    }

    void Start()
    {
        m_anim = GetComponent<exSpriteAnimation>();

        if (m_anim)
        {
            if (m_animDefault)
            {
                m_anim.AddAnimation(m_animDefault);
            }

            if (m_animCooldown)
            {
                m_anim.AddAnimation(m_animCooldown);
            }

            if (m_animSpecial)
            {
                m_anim.AddAnimation(m_animSpecial);
            }

            if (m_animCooldownSpecial)
            {
                m_anim.AddAnimation(m_animCooldownSpecial);
            }
        }

        OnSpawn();
    }

    /// <summary>
    /// Plays whichever clip is first in the animation list.
    /// </summary>
    void OnSpawn()
    {
        if (m_anim)
        {
            m_anim.Play(m_anim.animations[0].name);
        }
    }

    /// <summary>
    /// If the flash saved an alpha, this restores the effect's tint and alpha, and passing nulls
    /// makes the cleanup look up the components itself.
    /// </summary>
    void OnDisable()
    {
        if (m_specialEffect != null)
        {
            CoroutineSpecialEffectSpawnCleanup(null, null);
        }
    }

    void Update()
    {
        if (m_effectsHidden)
        {
            return;
        }

        // During a zoomed cutscene the shadow stays on the default clip with no effect, and the
        // flags are cleared so the state is re-evaluated as a change afterwards.
        if (SystemLevel.GetCamera().GetZoomedCutscene())
        {
            if (!m_anim.IsPlaying(m_animDefault.name))
            {
                m_anim.Play(m_animDefault.name);
            }

            if (m_specialEffect != null)
            {
                ExtentionsMethodsPool.Despawn(m_specialEffect);
                m_specialEffect = null;
            }

            m_cooldown = false;
            m_special = false;

            return;
        }

        if (m_specialEffect != null)
        {
            // Mirrors the effect whenever the sign of its x scale differs from the parent's, so it
            // faces the same way as the player.
            if ((transform.parent.localScale.x < 0.0f) != (m_specialEffect.transform.localScale.x < 0.0f))
            {
                m_specialEffect.transform.localScale = new Vector3(-m_specialEffect.transform.localScale.x, m_specialEffect.transform.localScale.y,
                    m_specialEffect.transform.localScale.z);
            }
        }

        // Refreshed every frame for GetShowCooldown.
        m_attacks = m_player.GetAttackComponent();

        if (m_player.GetPlayerData() == null)
        {
            if (m_specialEffect != null)
            {
                ExtentionsMethodsPool.Despawn(m_specialEffect);
                m_specialEffect = null;
            }

            if (!m_anim.IsPlaying(m_animDefault.name))
            {
                m_anim.Play(m_animDefault.name);
            }
        }
        else if (m_anim != null && m_player.GetPlayerData() != null)
        {
            bool cooldown = m_cooldown;
            bool special = m_special;

            m_cooldown = GetShowCooldown();
            m_special = m_player.GetSpecialReady(Constants.Get.m_buttonQueueTimerSpecial);

            // Nothing below runs unless a flag changed since the previous frame.
            if (m_cooldown != cooldown || m_special != special)
            {
                if (m_prefabSpecialEffect != null)
                {
                    // The effect is despawned when the special stops being ready, and it is
                    // spawned and then flashed when the special becomes ready.
                    if (!m_special && special)
                    {
                        if (m_specialEffect != null)
                        {
                            ExtentionsMethodsPool.Despawn(m_specialEffect);
                            m_specialEffect = null;
                        }
                    }
                    else if (m_special && !special)
                    {
                        m_specialEffect = ExtentionsMethodsPool.Spawn(m_prefabSpecialEffect, (Vector2)m_player.transform.position, Quaternion.identity, m_player.transform);
                        StartCoroutine(CoroutineSpecialEffectSpawn());
                    }
                }

                string animName = null;

                // Priority runs cooldown with special, then special, then cooldown, then default,
                // and a missing clip falls through, so cooldown plus special with no combined clip
                // plays the special clip.
                if (m_cooldown && m_special && m_animCooldownSpecial != null)
                {
                    animName = m_animCooldownSpecial.name;
                }
                else if (m_special && m_animSpecial != null)
                {
                    animName = m_animSpecial.name;
                }
                else if (m_cooldown && m_animCooldown != null)
                {
                    animName = m_animCooldown.name;
                }
                else
                {
                    animName = m_animDefault.name;
                }

                if (!m_anim.IsPlaying(animName))
                {
                    m_anim.Play(animName);
                }
            }
        }
    }

    IEnumerator CoroutineSpecialEffectSpawn()
    {
        // Waits for the end of the frame before reading the effect's components.
        yield return Wait.WaitForEndOfFrame(this);

        if (m_specialEffect != null)
        {
            ColorTinterBase tinter = m_specialEffect.GetComponent<ColorTinterBase>();
            exSprite sprite = m_specialEffect.GetComponent<exSprite>();

            if (sprite != null && tinter != null && m_player != null && m_player.GetPlayerData() != null)
            {
                // Saving the alpha here arms the cleanup, while missing components or player data
                // mean nothing is saved and the cleanup does nothing.
                m_specialEffectNormalAlpha = sprite.color.a;
                sprite.color = sprite.color.WithAlpha(m_specialEffectStartAlpha);

                tinter.AddTint(m_specialEffectStartTint);

                ColorTinterBase.FlashTintData flashData = new ColorTinterBase.FlashTintData();
                flashData.m_colour = m_player.GetPlayerData().Setup.m_colorSpecialShadowEffect;
                flashData.m_duration = 0.3f;
                flashData.m_rate = 0.15f;

                tinter.StartFlash(flashData);
            }

            yield return Wait.WaitForTime(this, 0.3f);

            // Runs after the flash duration, and resetting to -1 afterwards stops a later
            // OnDisable from restoring the alpha again.
            CoroutineSpecialEffectSpawnCleanup(tinter, sprite);

            m_specialEffectNormalAlpha = -1.0f;
        }

    }

    void CoroutineSpecialEffectSpawnCleanup(ColorTinterBase tinter, exSprite sprite)
    {
        if (m_specialEffectNormalAlpha < 0.0f)
        {
            return;
        }


        if (m_specialEffect != null)
        {
            if (tinter == null)
            {
                tinter = m_specialEffect.GetComponent<ColorTinterBase>();
            }

            if (sprite == null)
            {
                sprite = m_specialEffect.GetComponent<exSprite>();
            }

            if (sprite != null && tinter != null)
            {
                tinter.RemoveTint(m_specialEffectStartTint);

                sprite.color = sprite.color.WithAlpha(m_specialEffectNormalAlpha);
            }
        }
    }

    bool GetShowCooldown()
    {
        // Never shown for a missing or AI player, when the red shadow is not allowed, or without
        // an attack component.
        if (m_player == null ||
            m_player.GetIsAI() ||
            !m_player.GetRedShadowAllowed())
        {
            return false;
        }

        if (m_attacks == null)
        {
            return false;
        }

        bool result = false;

        // With an attack powerup, only that attack's readiness matters.
        if (m_player.GetAttackPowerup() != null)
        {
            // has a special m_player.GetAttackPowerup() powerup, so show based on whether that attack is ready or
            // not
            return !m_player.GetAttackPowerup().GetAttackReady();
        }

        // In a combo the shadow waits until the player leaves the attack state, and otherwise it
        // also shows once the current attack has spawned its effect.
        if (m_attacks.GetInCombo())
        {
            result = !m_player.GetInAttackState();
        }
        else
        {
            result = m_attacks.GetHasCurrAttackSpawnedEffect() || !m_player.GetInAttackState();
        }

        // Both thresholds must hold: a cooldown of 1.0 over a minimum of 0.5 and 0.2 remaining
        // over a lookahead of 0.1 shows it, while 0.05 remaining hides it just before the cooldown
        // ends.
        result &= m_attacks.GetCooldownTime() > Constants.Get.m_attackCooldownEffectMinTime;

        return result && m_attacks.GetCooldownTimeRemaining() > Constants.Get.m_attackCooldownEffectLookahead;
    }
}
