/*
 * Draws an experience bar for a player that animates toward the player's real XP, rolling the bar
 * over level by level and firing level-up effects at each rollover. Update lazily takes PlayerData
 * from the root Player unless SetPlayerData supplied it. It tracks a displayed level and value
 * that trail the real ones, and splits each level's bar into segments no longer than
 * m_maxBarLength, shown as small pooled indicator sprites beside the main bar. A wait timer delays
 * the animation and a show timer hides the bar once changes stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIXPBar : MonoBehaviour
{
    [SerializeField]
    GameObject m_container;
    [SerializeField]
    exSprite m_total;
    [SerializeField]
    exSprite m_current;
    [SerializeField]
    exSprite m_currentAnimated;

    [SerializeField]
    float m_showTime = 0.5f;
    [SerializeField]
    float m_animWaitTime = 0.5f;
    [SerializeField]
    float m_animDecreaseSpeed = 5f;
    [SerializeField]
    float m_animIncreaseSpeed = 5f;
    [SerializeField]
    float m_valueScale = 1f;
    [SerializeField]
    float m_maxBarLength = 15f;
    [SerializeField]
    float m_maxBarLengthScale = 0f;
    [SerializeField]
    bool m_center = true;
    [SerializeField]
    bool m_controlLevelEffects = true;

    Player m_player;
    PlayerData m_data;
    float m_showTimer;
    /// <summary>
    /// Last target seen; any change restarts the show and wait timers.
    /// </summary>
    float m_valueCached;
    float m_animWaitTimer;
    float m_currValue;
    /// <summary>
    /// Level the bar is drawing, which trails m_data.Level while the animation fills through
    /// level-ups.
    /// </summary>
    float m_currLevel;
    float m_currLevelMaxValue;

    List<exSprite> m_extraBarIndicators = new List<exSprite> ();

    public void SetPlayerData (PlayerData data)
    {
        PlayerData lastData = m_data;
        m_data = data;
        // Only a different PlayerData resets the animation, so repeated calls with the same object
        // leave the bar mid-animation.
        if (m_data != lastData) {
            m_currLevel = m_data.Level;
            m_valueCached = m_data.XP;
            m_currValue = m_valueCached;
            m_currLevelMaxValue = m_data.XPRequired;
        }
    }

    float GetValueTarget ()
    {
        // While the displayed level trails the real one, the target is that level's maximum, so
        // the bar fills completely and the rollover in Update can fire.
        return m_data.Level == m_currLevel ? m_data.XP : m_currLevelMaxValue;
    }

    void Start ()
    {
        m_container.SetActive (false);
    }

    void Update ()
    {
        if (SystemLevel.GetCamera ().GetZoomedCutscene ()) {
            m_container.SetActive (false);
            return;
        }

        // Make sure we are always drawing positive scaled
        if (transform.lossyScale.x < 0) {
            // Negating localScale.x cancels a mirrored parent; y and z are reset to 1 as well.
            transform.localScale = new Vector3(-transform.localScale.x, 1f, 1f);
        }

        if (m_data == null) {
            // Without SetPlayerData the bar reads data from the Player on its root object,
            // retrying each frame until one is found.
            m_player = transform.root.GetComponent<Player> ();
            if (m_player != null) {
                m_data = m_player.GetPlayerData ();
                m_currLevel = m_data.Level;
                m_valueCached = m_data.XP;
                m_currValue = m_valueCached;
                m_currLevelMaxValue = m_data.XPRequired;
            }
        }

        if (m_data != null) {
            if (m_player != null && m_player.GetShouldHideXPBar ()) {
                m_container.SetActive (false);
                return;
            }

            m_showTimer -= Time.deltaTime;

            // With a speed of zero or less the value jumps straight to the new target here, so the
            // gradual fill and drain below only run when that speed is positive.
            if (!Mathf.Approximately (m_valueCached, GetValueTarget ())) {
                m_showTimer = m_showTime;
                m_valueCached = GetValueTarget ();

                if (m_valueCached < m_currValue) {
                    if (m_animDecreaseSpeed <= 0) {
                        m_currValue = m_valueCached;
                    }
                }
                if (m_valueCached > m_currValue) {
                    if (m_animIncreaseSpeed <= 0) {
                        m_currValue = m_valueCached;
                    }
                }

                m_animWaitTimer = m_animWaitTime;
            }

            // Once the show timer runs out the container hides and the rest of the frame is
            // skipped.
            if (m_showTimer <= 0) {
                m_container.SetActive (false);
                return;
            } else {
                m_container.SetActive (true);
            }

            m_animWaitTimer -= Time.deltaTime;
            // The show timer is held full during the wait so the bar cannot hide before animating.
            if (m_animWaitTimer > 0) {
                m_showTimer = m_showTime;
            }

            if (m_animWaitTimer <= 0 && m_currValue > GetValueTarget () && m_animDecreaseSpeed > 0) {
                m_currValue = Mathf.Max (m_currValue - m_animDecreaseSpeed * Time.smoothDeltaTime, GetValueTarget ());
            }

            if (m_animWaitTimer <= 0 && m_currValue < GetValueTarget () && m_animIncreaseSpeed > 0) {
                m_showTimer = m_showTime;
                m_currValue += m_animIncreaseSpeed * Time.smoothDeltaTime;
                // Reaching the displayed level's maximum while the real level is higher restarts
                // the bar at zero for the next level; later frames keep filling from there.
                if (m_currValue >= m_currLevelMaxValue && m_currLevel < m_data.Level) {
                    // Play level up effect
                    m_currLevel++;
                    m_currValue = 0;
                    m_currLevelMaxValue = m_data.XPRequired;

                    // Catch up if the bar has fallen too many levels behind
                    if (m_data.Level > m_currLevel + 5) {
                        m_currLevel = m_data.Level;
                    }

                    // The effect comes from the real level's index when the array has it,
                    // otherwise the first entry; nothing plays in challenge mode, with an empty
                    // array or when m_controlLevelEffects is off.
                    if (Singleton<Constants>.Get.m_heroLevelUpEffects.Length > 0 && m_controlLevelEffects && !SystemMenu.GetChallengeMode()) {
                        GameObject effect = Singleton<Constants>.Get.m_heroLevelUpEffects [0];
                        int index = Mathf.RoundToInt (m_data.Level);
                        if (Singleton<Constants>.Get.m_heroLevelUpEffects.IsIndexValid (index)) {
                            effect = Singleton<Constants>.Get.m_heroLevelUpEffects [index];
                        }

                        if (index == 10) {
                            // Stop fast music
                            SystemMain.PlayMusicGame (-1);
                        }

                        if (m_data.GameObject != null) {
                            if (effect != null) {
                                effect.Spawn (m_data.GameObject.transform.position, Quaternion.identity);
                            }
                            // The upgrade type follows the displayed level, and its effect spawns
                            // after the delay in CoroutineStatUpgrade.
                            int type = (int)SystemBalance.GetUpgradeType (m_currLevel);
                            if (Singleton<Constants>.Get.m_heroUpgradeTypes.IsIndexValid<Constants.HeroUpgradeType> (type)
                                && Singleton<Constants>.Get.m_heroUpgradeTypes [type].m_effect != null) {
                                StartCoroutine (CoroutineStatUpgrade (Singleton<Constants>.Get.m_heroUpgradeTypes [type].m_effect));
                            }

                            // Each active, non-temporary, non-hero player with an object gets
                            // MsgOnWrathChange by SendMessage.
                            for (int playerIndex = 0; playerIndex < SystemPlayers.GetMaxPlayers(); ++playerIndex) {
                                PlayerData data = SystemPlayers.GetPlayer (playerIndex);
                                if (data.IsActiveNonTemporary && !data.IsHero && data.GameObject != null) {
                                    data.GameObject.SendMessage ("MsgOnWrathChange");
                                }
                            }
                        }
                    }
                }
                // Trims any overshoot from this frame's step back to the target.
                m_currValue = Mathf.Min (m_currValue, GetValueTarget ());
            }

            int extraBarsCurr = 0;
            int extraBarsMax = 0;
            float barValueCurr = 0f;
            float barValueMax = 0f;

            CalcExtraBarVars (m_currValue, m_currLevelMaxValue, ref extraBarsCurr, ref extraBarsMax, ref barValueCurr, ref barValueMax);

            // True when the real level is ahead or the real XP already sits in a later segment;
            // the real-XP sprite is then drawn full to mark the segment being completed.
            bool levelUpAnimation = m_data.Level > m_currLevel;
            if (!levelUpAnimation) {
                bool realXPNewBar = CalcCurrentExtraBar (m_data.XP, barValueMax) > extraBarsCurr;
                levelUpAnimation = realXPNewBar;
            }

            float valueCurrXP = levelUpAnimation ? barValueMax : CalcCurrentValueOnBar (m_data.XP, barValueMax);

            float valueScaleClamped = m_valueScale;
            // Shrinks the scale so the drawn length equals m_maxBarLengthScale; for example,
            // segment 13.33, scale 1 and limit 10 give 0.75 and a length of 10.
            if (m_maxBarLengthScale > 0 && barValueMax * m_valueScale > m_maxBarLengthScale) {
                valueScaleClamped = m_valueScale * m_maxBarLengthScale / (barValueMax * m_valueScale);
            }

            m_total.scale = new Vector2 (barValueMax * valueScaleClamped, m_total.scale.y);
            m_current.scale = new Vector2 (valueCurrXP * valueScaleClamped, m_current.scale.y);
            m_currentAnimated.scale = new Vector2 (barValueCurr * valueScaleClamped, m_currentAnimated.scale.y);

            // One pooled copy of the real-XP sprite per extra segment, at half size and anchored
            // mid-right; surplus indicators are despawned from the end of the list.
            while (m_extraBarIndicators.Count < extraBarsMax) {
                GameObject extraBar = ExtentionsMethodsPool.Spawn (m_current.gameObject, transform.position, Quaternion.identity, m_container.transform);
                exSprite extraBarSprite = extraBar.GetComponent<exSprite> ();
                extraBarSprite.scale = new Vector2 (0.5f, 0.5f);
                extraBarSprite.anchor = exPlane.Anchor.MidRight;
                extraBar.transform.localScale = Vector3.one;
                extraBar.transform.localPosition = new Vector3(-(1 + m_extraBarIndicators.Count * 2f), 0f, 0f);
                m_extraBarIndicators.Add (extraBarSprite);
            }

            while (m_extraBarIndicators.Count > extraBarsMax) {
                exSprite extraBar = m_extraBarIndicators[m_extraBarIndicators.Count - 1];
                if (extraBar != null) {
                    extraBar.gameObject.Despawn ();
                }
                m_extraBarIndicators.RemoveAt (m_extraBarIndicators.Count - 1);
            }

            for (int i = 0; i < m_extraBarIndicators.Count; i++) {
                exSprite extraBarSprite = m_extraBarIndicators [i];
                if (extraBarSprite != null) {
                    // Filled segments take the animated colour and stack leftward. The rest sit to
                    // the right of the bar in the total colour, except the next segment during a
                    // level-up animation, which takes the real-XP colour.
                    if (i < extraBarsCurr) {
                        extraBarSprite.color = m_currentAnimated.color;
                        extraBarSprite.transform.localPosition = new Vector3 (-(1 + i * 2f), 0f, 0f);
                    } else {
                        extraBarSprite.color = levelUpAnimation && i == extraBarsCurr ? m_current.color : m_total.color;
                        extraBarSprite.transform.localPosition = new Vector3 (barValueMax * m_valueScale * 2f + 2 + (i - extraBarsCurr) * 2f, 0f, 0f);
                    }
                }
            }

            // Center the sprite
            if (m_center) {
                // Offsets the container left by the total sprite's x scale, so it moves with the
                // clamped scale.
                m_container.transform.localPosition = new Vector3 (-barValueMax * valueScaleClamped, 0f, 0f);
            }
        }
    }

    IEnumerator CoroutineStatUpgrade (GameObject prefab)
    {
        yield return Wait.WaitForTime (this, 1, false);
        // The data and its object are checked again since either can change during the delay.
        if (m_data != null && prefab != null && m_data.GameObject != null) {
            prefab.Spawn (m_data.GameObject.transform.position, Quaternion.identity);
        }
    }

    void CalcExtraBarVars (float valueCurr, float valueMax, ref int extraBarsCurr, ref int extraBarsMax, ref float barValueCurr, ref float barValueMax)
    {
        // Example: max 40 and m_maxBarLength 15 give ceil(2.67)=3 segments of 13.33, so two extra
        // bars; value 20 then sits 6.67 into segment index 1.
        float ceilMaxValue = Mathf.Ceil (valueMax / m_maxBarLength);
        barValueMax = valueMax / ceilMaxValue;
        extraBarsMax = (int)ceilMaxValue - 1;

        barValueCurr = CalcCurrentValueOnBar (valueCurr, barValueMax);
        extraBarsCurr = CalcCurrentExtraBar (valueCurr, barValueMax);
    }

    int CalcCurrentExtraBar (float valueCurr, float barValueMax)
    {
        // Index of the segment holding the value: 20 over 13.33 gives ceil(1.5)-1=1; zero or less
        // clamps to 0.
        return Mathf.Max (0, Mathf.CeilToInt (valueCurr / barValueMax) - 1);
    }

    float CalcCurrentValueOnBar (float valueCurr, float barValueMax)
    {
        float barValueCurr = Mathf.Clamp (valueCurr % barValueMax, 0f, barValueMax);
        // An exact multiple leaves 0 from the modulo, so a positive value shows a full segment
        // rather than an empty next one.
        if (barValueCurr == 0 && valueCurr > 0) {
            barValueCurr = barValueMax;
        }
        return barValueCurr;
    }
}
