/*
 * A prop that a dead player can inhabit as a ghost. OnAction despawns the player's object, sends
 * OnInhabitAI to this object, shows an inhabiting effect and flashes a tint. Update releases the
 * player when the prop's Health is dead, when the prop leaves the camera, or when the player
 * presses back. ReleasePlayer respawns a ghost for a non-hero active player and sends
 * OnUninhabitAI. The actionable indicator shows only for frames in which OnPlayerCanAction
 * succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropFodder : Prop
{
    [SerializeField]
    private float m_actionableIndicatorOffset = 2f;
    [SerializeField]
    private bool m_showInhabitingEffect = true;
    [SerializeField]
    private PropTrapData m_sharedData;
    private bool m_actionPossible;
    private bool m_actionerInside;
    /// <summary>
    /// After inhabiting this holds the prop's own object, because the player's object has been
    /// despawned.
    /// </summary>
    private GameObject m_actioner;
    private PlayerData m_actionerData;
    private Health m_health;
    private GameObject m_actionableIndicator;
    private bool m_actionDisabled;
    private float m_timeSinceTrapExit;
    private ColorTinterBase m_tintComponent;
    private List<ColorTinter> m_extraTintComponents;
    private GameObject m_ghostInhabitingEffect;
    /// <summary>
    /// Reset on both inhabit and release, so it times whichever phase is current; the two getters
    /// return it only for their own phase and 0 otherwise.
    /// </summary>
    private float m_inhabitedTime;

    public float GetInhabitedTime()
    {
        return m_actionerInside ? m_inhabitedTime : 0f;
    }

    public float GetUninhabitedTime()
    {
        return !m_actionerInside ? m_inhabitedTime : 0f;
    }

    public float GetTimeSinceTrapExit()
    {
        return m_timeSinceTrapExit;
    }

    /// <summary>
    /// Also ejects any occupant; DisableActionLeavePlayer below only blocks new actions.
    /// </summary>
    public void DisableAction()
    {
        m_actionDisabled = true;
        this.ReleasePlayer();
    }

    public void DisableActionLeavePlayer()
    {
        m_actionDisabled = true;
    }

    public void EnableAction()
    {
        m_actionDisabled = false;
    }

    public override bool GetPlayScaleBounceOnAction()
    {
        return false;
    }

    public override bool GetCanAction(PlayerData actioner, bool altButton = false)
    {
        if (altButton)
        {
            return false;
        }
        if (actioner == null)
        {
            throw new Exception("PropFodder GetCanAction actioner == null");
        }
        if (base.gameObject == null)
        {
            throw new Exception("PropFodder GetCanAction gameObject == null");
        }
        if (actioner.IsAlive)
        {
            return false;
        }
        if (m_actionDisabled)
        {
            return false;
        }
        if (!base.gameObject.activeInHierarchy)
        {
            return false;
        }
        // An occupied prop can be taken over only by a player who is not a boss-only bot, and only
        // when the occupant is missing or is a boss-only bot.
        if (m_actionerInside)
        {
            if (actioner.IsBossOnlyBot || !(m_actionerData == null) && !m_actionerData.IsBossOnlyBot)
            {
                return false;
            }
        }
        // A prop without Health is always usable; one with Health is usable until it dies.
        return !m_health || !m_health.IsDead();
    }

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if (this.GetCanAction(actioner, altButton))
        {
            m_actionPossible = true;
            return true;
        }
        return false;
    }

    public override bool OnAction(Player actioner, bool altButton)
    {
        if (this.OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            // The current occupant is released first, so it gets its ghost back before the new
            // player moves in.
            if (m_actionerInside)
            {
                this.ReleasePlayer();
            }
            m_actioner = actioner.gameObject;
            m_actionerInside = true;
            m_actionerData = actioner.GetPlayerData();
            // Uses the default SendMessage options, under which Unity reports an error if nothing
            // on this object handles OnInhabitAI.
            base.gameObject.SendMessage("OnInhabitAI", m_actionerData);
            ExtentionsMethodsPool.Despawn(m_actioner);
            m_actioner = base.gameObject;
            if (m_showInhabitingEffect)
            {
                Vector2 vector = base.gameObject.transform.position;
                m_ghostInhabitingEffect = ExtentionsMethodsPool.Spawn(m_actionerData.Setup.m_ghostInhabitingEffect, vector);
                m_ghostInhabitingEffect.SetActive(true);
            }
            m_inhabitedTime = 0f;
            // The tinter is looked up once and added if the object lacks one, so the flash always
            // has a component to run on.
            if (m_tintComponent == null)
            {
                m_tintComponent = base.GetComponent<ColorTinterBase>();
            }
            if (m_tintComponent == null)
            {
                m_tintComponent = base.gameObject.AddComponent<ColorTinterBase>();
            }
            if (m_tintComponent != null)
            {
                // The flash uses the ghost's shadow colour at 0.8 alpha, running for 0.3 seconds
                // with a 0.15 rate, and is shared with every extra tinter.
                ColorTinterBase.FlashTintData flashTintData = new ColorTinterBase.FlashTintData
                {
                    m_colour = m_actionerData.Setup.m_colorSpecialShadowEffect.WithAlpha(0.8f),
                    m_duration = 0.3f,
                    m_rate = 0.15f
                };
                m_tintComponent.StartFlash(flashTintData);
                if (m_extraTintComponents != null)
                {
                    for (int i = 0; i < m_extraTintComponents.Count; i++)
                    {
                        m_extraTintComponents[i].StartFlash(flashTintData);
                    }
                }
            }
            return true;
        }
        return false;
    }

    public bool GetInhabited()
    {
        return m_actionerInside;
    }

    public void AddColorTintElement(ColorTinter tinter)
    {
        if (m_extraTintComponents == null)
        {
            m_extraTintComponents = new List<ColorTinter>();
        }
        m_extraTintComponents.Add(tinter);
    }

    private void Start()
    {
        if (m_sharedData.m_actionableIndicator != null)
        {
            m_actionableIndicator = ExtentionsMethodsPool.Spawn(m_sharedData.m_actionableIndicator);
            m_actionableIndicator.transform.parent = base.transform;
            // The indicator is parented to the prop and placed the offset above it, with z
            // flattened to 0 by the Vector2 cast.
            m_actionableIndicator.transform.position = (Vector2)(base.transform.position + Vector3.up * m_actionableIndicatorOffset);
            m_actionableIndicator.SetActive(false);
        }
        m_health = base.GetComponent<Health>();
    }

    private void Update()
    {
        // If the stored object is gone, the occupied flag is dropped without ReleasePlayer, so no
        // ghost respawns.
        if (m_actionerInside && m_actioner == null)
        {
            m_actionerInside = false;
        }
        if (m_actionerInside && m_health && m_health.IsDead())
        {
            this.ReleasePlayer();
        }
        if (!m_actionerInside)
        {
            m_timeSinceTrapExit += Time.deltaTime;
        }
        else
        {
            m_timeSinceTrapExit = 0f;
        }
        if (m_actionerInside && m_actionerData != null)
        {
            // The 10 passed to GetOnScreen applies to the prop's position; leaving that area
            // ejects the occupant.
            if (!SystemLevel.GetCamera().GetOnScreen((Vector2)base.transform.position, 10f))
            {
                this.ReleasePlayer();
            }
            else if (m_actionerData.GetInputUpBack())
            {
                this.ReleasePlayer();
            }
            if (m_ghostInhabitingEffect != null)
            {
                m_ghostInhabitingEffect.transform.position = (Vector2)base.gameObject.transform.position;
            }
        }
        if (m_actionableIndicator != null)
        {
            if (m_actionPossible && !m_actionableIndicator.activeSelf)
            {
                m_actionableIndicator.SetActive(true);
            }
            else if (!m_actionPossible && m_actionableIndicator.activeSelf)
            {
                m_actionableIndicator.SetActive(false);
            }
        }
        // Cleared every frame so the indicator turns off as soon as OnPlayerCanAction stops
        // succeeding.
        m_actionPossible = false;
        // Counts in both phases; ReleasePlayer and OnAction reset it.
        m_inhabitedTime += Time.deltaTime;
    }

    private void OnDisable()
    {
        // During a level unload the occupant is left alone, and while the game is paused a
        // disabled prop keeps its occupant.
        if (SystemMain.GetDeloadInProgress())
        {
            return;
        }
        if (m_actionerInside && !SystemTime.Paused)
        {
            this.ReleasePlayer();
        }
    }

    private void ReleasePlayer()
    {
        if (!m_actionerInside)
        {
            return;
        }
        m_actionerInside = false;
        m_inhabitedTime = 0f;
        if (m_ghostInhabitingEffect != null)
        {
            m_ghostInhabitingEffect.SetActive(false);
            ExtentionsMethodsPool.Despawn(m_ghostInhabitingEffect);
            m_ghostInhabitingEffect = null;
        }
        // Heroes and inactive players get no ghost back; others respawn as a ghost at this prop,
        // without the usual spawn delay.
        if (!m_actionerData.IsHero && m_actionerData.IsActive)
        {
            Singleton<SystemLevel>.Get.SpawnGhost(m_actionerData, base.gameObject, 0f);
            m_actionerData.GameObject.SendMessage("SkipGhostSpawnDelay");
        }
        base.gameObject.SendMessage("OnUninhabitAI");
    }
}
