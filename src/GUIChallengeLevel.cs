/*
 * Shows a panel after a challenge level-up or at the end of a challenge. It fills in the level,
 * weapon, spell and best-score text, then plays a timed reveal sequence before destroying itself.
 * Awake fills the text and hides the renderers. Start hides the reveal elements, plays the spawn
 * effect and starts CoroutineOnSpawn, which runs on unscaled time. Show and ShowChallengeOver
 * register pause callbacks that hide the panel while paused, and ShowChallengeOver selects the
 * end-of-challenge branch. Start and the coroutine read m_challengeOver, so ShowChallengeOver must
 * be called before the panel's first frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class GUIChallengeLevel : MonoBehaviour
{    
    [Header("Shared")]
    [SerializeField] AnimStateMachine m_title;
    [SerializeField] TextMesh m_level;
    [SerializeField] MenuFlashEffect m_levelFlash;
    [SerializeField] Color m_flashColour = Color.white;
    [SerializeField] AudioCue m_soundSpawn;
    [SerializeField] AudioCue m_soundTextIn;
    [SerializeField] AudioCue m_soundTitleShine;
    [SerializeField] AudioCue m_soundArtifactIn;
    [SerializeField] AudioCue m_soundDespawn;
    
    [Header("Challenge Level Up")]
    [SerializeField] TextMesh m_weaponNoSplit;
    [SerializeField] TextMesh m_weaponSplit1;
    [SerializeField] MenuFlashEffect m_weaponFlash;
    
    [SerializeField] TextMesh m_spell;
    [SerializeField] MenuFlashEffect m_spellFlash;
    
    [SerializeField] TextMesh m_artifact;
    /// <summary>
    /// Height of the artifact text over time, multiplied by m_artifactTextHeightTop and added to
    /// the text's starting y.
    /// </summary>
    [SerializeField] AnimationCurve m_artifactTextHeight;
    /// <summary>
    /// Alpha of the artifact text over time; the time of its last key sets how long the rise runs.
    /// </summary>
    [SerializeField] AnimationCurve m_artifactCurveAlpha;
    [SerializeField] float m_artifactTextHeightTop = 20.0f;

    [Header("Challenge Over")]
    [SerializeField] MenuFlashEffect m_titleOver;
    [SerializeField] MenuFlashEffect m_titlePassed;
    
    [SerializeField] TextMesh m_bestNumber;
    [SerializeField] TextMesh m_bestText;
    
    [SerializeField] MenuFlashEffect m_bestFlash;
    
    PlayerGameData m_player;
    OverlayText m_levelTextOverlay;
    
    
    /// <summary>
    /// Set through SetArtifactChanged; when it is null or empty the artifact rise is skipped.
    /// </summary>
    string m_newArtifactName;
    
    bool m_challengeOver = false;
    bool m_challengePassed = false;
    
    /// <summary>
    /// Used by the pause callbacks to hide the panel and show it again.
    /// </summary>
    SetVisibleHelper m_visibleHelper = new SetVisibleHelper();

    public void SetArtifactChanged(string artifactName)
    {
        m_newArtifactName = artifactName;
    }
    
    public void Show()
    {
        // The callbacks are registered per instance and removed in OnDestroy.
        SystemTime.Get.RegisterPauseCallbacks(OnPaused, OnUnpaused);
        // Resets the mode, so ShowChallengeOver sets its own flags after calling this.
        m_challengeOver = false;
    }
    
    public void ShowChallengeOver(bool passed)
    {
        Show();
        m_challengeOver = true;
        m_challengePassed = passed;
        // The title matching the result is shown at once; the coroutine sets the same pair again.
        m_titlePassed.gameObject.SetActive(passed);
        m_titleOver.gameObject.SetActive(!passed);
    }
    
    void OnDestroy()
    {
        // Unregister only while SystemTime still has an instance.
        if (SystemTime.HasInstance())
        {
            SystemTime.Get.UnregisterPauseCallbacks(this);
        }
    }
    
    void OnPaused ()
    {
        m_visibleHelper.SetVisible(gameObject, false);
    }
    
    void OnUnpaused ()
    {
        m_visibleHelper.SetVisible(gameObject, true);
    }
    
    void OnEnable()
    {
        
    }
    
    void Awake()
    {
        // Text is filled once here, so it reflects the hero's data at the time the panel is
        // created.
        m_levelTextOverlay = m_level.GetComponent<OverlayText>();
        
        UpdateText();
        
        MenuSpawnEffect se = GetComponent<MenuSpawnEffect>();
        
        if(se != null)
        {
            // Renderers start hidden so nothing appears before Start plays the spawn effect.
            se.HideAllRenderers();
        }
    }

    void Start()
    {
        m_title.SetState("Idle");
        
        if(m_weaponFlash != null)
        {
            m_weaponFlash.gameObject.SetActive(false);
        }
        
        if(m_spellFlash != null)
        {
            m_spellFlash.gameObject.SetActive(false);
        }
        
        if(m_bestFlash != null)
        {
            m_bestFlash.gameObject.SetActive(false);
        }
        
        // In the challenge-over sequence the level text is revealed later with its own flash, so
        // it starts hidden; in a level-up it stays visible and blinks.
        if(m_levelFlash != null && m_challengeOver)
        {
            m_levelFlash.gameObject.SetActive(false);
        }
        
        if(m_artifact != null)
        {
            m_artifact.gameObject.SetActive (false);
        }
        
        MenuSpawnEffect se = GetComponent<MenuSpawnEffect>();
        
        if(se != null)
        {
            se.HideAllRenderers();
            se.PlaySpawnEffect();
        }
        
        StartCoroutine(CoroutineOnSpawn());
    }
    
    void MsgSetVisible(bool visible)
    {
    }
    
    /// <summary>
    /// Plays the despawn effect with the Destroy action, which removes the panel.
    /// </summary>
    void MsgHide()
    {
        MenuSpawnEffect se = GetComponent<MenuSpawnEffect>();
            
        if(se != null)
        {
            se.PlayDespawnEffect(MenuSpawnEffect.eDespawnAction.Destroy);
        }
    }
    
    /// <summary>
    /// All waits use unscaled time, so the sequence keeps its pace when the game's time scale
    /// changes. Level-up: the level blinks, the weapon and spell names appear, the title shines, an
    /// optional artifact rises, then the panel despawns. Challenge over: the result title blinks,
    /// the level text and best text appear, the title shines, then the panel despawns.
    /// </summary>
    IEnumerator CoroutineOnSpawn()
    {
        float flashTime = 0.15f;
        
        MenuSpawnEffect spawnEffect = GetComponent<MenuSpawnEffect>();
        
        SystemAudio.Play(m_soundSpawn);
        
        if (!m_challengeOver)
        {
            // Three on-off cycles of 0.15 s per half, 0.9 s in total.
            for(int i = 0; i < 3; i++)
            {
                m_levelFlash.StartFlash(m_flashColour);
                yield return Wait.ForTimeUnscaled(flashTime);
                m_levelFlash.EndFlash();
                yield return Wait.ForTimeUnscaled(flashTime);
            }
            
            
            
            SystemAudio.Play(m_soundTextIn);
            
            m_weaponFlash.gameObject.SetActive(true);
            m_weaponFlash.Flash(m_flashColour, 1.05f, flashTime);
            // Waits three flash lengths, 0.45 s, before the next reveal.
            yield return Wait.ForTimeUnscaled(flashTime * 3);
            
            SystemAudio.Play(m_soundTextIn);
            
            m_spellFlash.gameObject.SetActive(true);
            m_spellFlash.Flash(m_flashColour, 1.05f, flashTime);
            yield return Wait.ForTimeUnscaled(flashTime * 3);
            
            
            
            SystemAudio.Play(m_soundTitleShine);
            
            // The Effect animation speed is set to the inverse of the time scale so it plays at
            // real-time speed; at time scale 0.5 the speed becomes 2.
            m_title.gameObject.GetComponent<exSpriteAnimation>().GetAnimation(m_title.GetStateAnimation(m_title.GetStateId("Effect")).name).speed = 1.0f / SystemTime.GetTimeScale();
            m_title.SetState("Effect");
            
            yield return Wait.ForTimeUnscaled(flashTime);
            
            if(m_artifact != null && !string.IsNullOrEmpty(m_newArtifactName))
            {
                SystemAudio.Play(m_soundArtifactIn);
                
                m_artifact.text = "+" + m_newArtifactName;
                
                m_artifact.gameObject.SetActive(true);
                
                Transform artifactTrans = m_artifact.transform;
                // The starting world y is kept so each frame's height is taken from the curve
                // relative to where the text started, rather than added up frame by frame.
                float artifactOriginalY = artifactTrans.position.y;

                float artifactTimer = 0.0f;
                // The run length comes from the alpha curve's last key; the height curve is
                // sampled over the same span.
                float endTime = m_artifactCurveAlpha.keys[m_artifactCurveAlpha.length-1].time;
                
                Vector3 artifactPos = artifactTrans.position;
                while (artifactTimer < endTime)
                {
                    artifactPos.y = (artifactOriginalY + m_artifactTextHeight.Evaluate(artifactTimer) * m_artifactTextHeightTop);
                    artifactTrans.position = artifactPos;
                    m_artifact.color = m_artifact.color.WithAlpha( m_artifactCurveAlpha.Evaluate (artifactTimer));
                    // Advanced by unscaled delta, matching the other waits.
                    artifactTimer += SystemTime.GetUnscaledDeltaTime();

                    yield return Wait.ForEndOfFrame();
                }
                
                // The loop stops once the timer passes the end time, so alpha is forced to zero in
                // case the last sample was above it.
                m_artifact.color = m_artifact.color.WithAlpha(0.0f);
            }

            yield return Wait.ForTimeUnscaled(0.6f);
            
            spawnEffect.PlayDespawnEffect(MenuSpawnEffect.eDespawnAction.Destroy);
        }
        else
        {
            if (m_challengePassed)
            {
                m_titlePassed.gameObject.SetActive(true);
                m_titleOver.gameObject.SetActive(false);
                                    
                // A passed challenge blinks five times (1.5 s), a failed one three times (0.9 s).
                for(int i = 0; i < 5; i++)
                {
                    m_titlePassed.StartFlash(m_flashColour);
                    yield return Wait.ForTimeUnscaled(flashTime);
                    m_titlePassed.EndFlash();
                    yield return Wait.ForTimeUnscaled(flashTime);
                }
            }
            else
            {
                m_titlePassed.gameObject.SetActive(false);
                m_titleOver.gameObject.SetActive(true);
                
                for(int i = 0; i < 3; i++)
                {
                    m_titleOver.StartFlash(m_flashColour);
                    yield return Wait.ForTimeUnscaled(flashTime);
                    m_titleOver.EndFlash();
                    yield return Wait.ForTimeUnscaled(flashTime);
                }
            }
            
            SystemLevel.Get.FlickerDespawn();
            
            SystemAudio.Play(m_soundTextIn);
            
            // The level text hidden in Start is revealed here.
            m_levelFlash.gameObject.SetActive(true);
            m_levelFlash.Flash(m_flashColour, 1.05f, flashTime);
            yield return Wait.ForTimeUnscaled(flashTime * 3);
            
            SystemAudio.Play(m_soundTextIn);
            
            m_bestFlash.gameObject.SetActive(true);
            m_bestFlash.Flash(m_flashColour, 1.05f, flashTime);
            yield return Wait.ForTimeUnscaled(flashTime * 3);
            
            
            
            SystemAudio.Play(m_soundTitleShine);
            
            m_title.gameObject.GetComponent<exSpriteAnimation>().GetAnimation(m_title.GetStateAnimation(m_title.GetStateId("Effect")).name).speed = 1.0f / SystemTime.GetTimeScale();
            m_title.SetState("Effect");
            
            yield return Wait.ForTimeUnscaled(flashTime);
            
            // Together with the wait above, the shine gets 1.75 s before the despawn starts.
            yield return Wait.ForTimeUnscaled(1.6f);
            
            spawnEffect.PlayDespawnEffect(MenuSpawnEffect.eDespawnAction.Destroy);
        }
        
        // Plays right after the despawn effect starts, in both branches.
        SystemAudio.Play(m_soundDespawn);
        
        yield break;
    }
    
    void UpdateText()
    {
        // Without game data or a weapon, the texts keep whatever they already show.
        m_player = SystemPlayers.GetHeroPlayerData().GameData;
        
        if (m_player == null || m_player.GetWeaponData() == null)
        {
            return;
        }
        
        // The level is floored for display, and the same integer is compared with the high score.
        int level = Mathf.FloorToInt(m_player.Level);
        
        // An OverlayText on the level TextMesh takes precedence over setting the mesh text
        // directly.
        if (m_levelTextOverlay != null)
        {
            m_levelTextOverlay.SetText(level.ToString());
        }
        else if (m_level != null)
        {
            m_level.text = level.ToString();
        }
        
        if (m_weaponNoSplit != null)
        {
            // A weapon with a prefix is split across two meshes: the prefix goes in m_weaponSplit1
            // and the postfix in m_weaponNoSplit. Otherwise the full name goes in m_weaponNoSplit
            // and the split mesh is hidden.
            bool showPrefix = !string.IsNullOrEmpty(m_player.GetWeaponData().GetDisplayNamePrefix());
            m_weaponSplit1.gameObject.SetActive(showPrefix);
            
            if (showPrefix)
            {
                m_weaponSplit1.text = m_player.GetWeaponData().GetDisplayNamePrefix();
                m_weaponNoSplit.text = m_player.GetWeaponData().GetDisplayNamePostfix();
            }
            else
            {
                m_weaponNoSplit.text = m_player.GetWeaponData().GetDisplayName();
            }
        }
        
        if(m_spell != null)
        {
            m_spell.text = m_player.GetPowerupSwappablePrefab().GetDisplayName();
        }
        
        if(m_bestText != null)
        {
            Player challengeMonster = SystemMenu.GetChallengeModeMonster();
            GameObject monsterPrefab = challengeMonster.gameObject;
            if (monsterPrefab != null)
            {
                // The library entry is matched by prefab reference so its stored high score can be
                // read.
                SystemLibrary.LibraryEntryMonster monsterEntry = SystemLibrary.GetMonsters().Find(item => monsterPrefab == item.m_prefab);
                if (monsterEntry != null)
                {
                    // The test is strictly greater, so matching the best shows the old best rather
                    // than NEW BEST!.
                    bool set = level > monsterEntry.GetHighScore();
                    if (set)
                    {
                        m_bestText.text = "NEW BEST!";
                        m_bestNumber.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_bestText.text = "BEST ";
                        m_bestNumber.gameObject.SetActive(true);
                        m_bestNumber.text = monsterEntry.GetHighScore().ToString();
                    }
                }
            }
        }
    }
}
