/*
 * Tracks tutorial tooltips for one player, currently only one, which nudges a live non-hero,
 * non-bot player who has left the special attack ready too long. Initialise must run before
 * Update, since it allocates the tooltip records that Update reads. Update, called per frame, adds
 * up time while the special is ready, spawns the tip through SpawnTip after the configured delay,
 * and despawns a hidden tip later. OnSpecialUsed resets the timer and asks for the tip to hide.
 */
using UnityEngine;

using System;




[Serializable]
public class TutorialData
{
    public GameObject[]     m_toolTipPrefabs;

    /// <summary>
    /// The special must stay ready for this many seconds before the tip appears, counted across
    /// frames in m_timeSpecial.
    /// </summary>
    public float            m_toolTipSpecialUnusedTime  = 30.0f;
    /// <summary>
    /// After this many showings the tip stops appearing, so with 2 the second spawn sets m_canShow
    /// false.
    /// </summary>
    public int              m_toolTipSpecialShowCount   = 2;  
}

public class PlayerTuteManager
{
    public enum eTuteToolTip 
    {
        Special,
        Count
    }



    public class ToolTip
    {
        public GameObject   m_gameObject     = null;
        public int          m_shownCount     = 0;
        public float        m_timeShown      = 0.0f;
        public bool         m_hide           = false;
        public bool         m_canShow        = true;
    }




    PlayerData              m_data              = null;
    /// <summary>
    /// Counts the seconds the special has been ready and unused, and it is reset only in
    /// OnSpecialUsed, so past the threshold a tip respawns whenever the previous one is gone and
    /// m_canShow holds.
    /// </summary>
    float                   m_timeSpecial       = 0.0f;

    ToolTip[]               m_toolTips   = new ToolTip[(int)eTuteToolTip.Count];
  


	public void				Initialise(PlayerData data)
	{
		m_data = data;

        for (int i = 0; i < (int)eTuteToolTip.Count; ++i)
        {
            m_toolTips[i]             = new ToolTip();
        }
	}

	public void				Update()
	{
        // no stuff for challenge
        if (!Singleton<SystemLevel>.HasInstance() || SystemMenu.GetChallengeMode())
        {
            return;
        }

        Player                  playerComponent   = null;

        if (m_data.GameObject != null)
        {
            playerComponent           = m_data.GameObject.GetComponent<Player>();
        }


        for (int i = 0; i < (int)eTuteToolTip.Count; ++i)
        {
            ToolTip             toolTip             = m_toolTips[i];

            if (toolTip.m_gameObject)
            {
                toolTip.m_timeShown += Time.deltaTime;

                // m_timeShown counts from spawn rather than from the hide request, so a tip shown
                // longer than a second is despawned on the first frame after hiding.
                if (toolTip.m_hide && toolTip.m_timeShown > 1.0f)
                {
                    toolTip.m_hide          = false;
                    toolTip.m_timeShown     = 0.0f;

                    // m_gameObject is cleared here, so a new tip can spawn on a later showing.
                    ExtentionsMethodsPool.Despawn(toolTip.m_gameObject);
                    toolTip.m_gameObject    = null;
                }
            }

            eTuteToolTip        tutorialToolTip     = (eTuteToolTip)i;

            switch(tutorialToolTip)
            {
                case eTuteToolTip.Special:
                    {
                        // A dead, hero or bot player, or one without a game object, gets no tip,
                        // and a showing tip is asked to hide.
                        if (m_data.GameObject != null && m_data.IsAlive && !m_data.IsHero && !m_data.IsBot)
                        {
                            if (playerComponent && playerComponent.GetSpecialReady() && toolTip.m_canShow)
                            {
                                m_timeSpecial   += Time.deltaTime;


                                if (m_timeSpecial > Constants.Get.m_tutorialData.m_toolTipSpecialUnusedTime)
                                {
                                    if (toolTip.m_gameObject == null && (Constants.Get.m_tutorialData.m_toolTipPrefabs.IsIndexValid(i)))
                                    {
                                        // The spawned tip is attached to the player so it follows
                                        // them.
                                        playerComponent.AttachEffect(SpawnTip((eTuteToolTip)i, Constants.Get.m_tutorialData.m_toolTipSpecialShowCount));
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (toolTip.m_gameObject != null)
                            {
                                HideToolTip(eTuteToolTip.Special);        
                            }
                        }

                    }
                    break;



            }

        }
	}

    public void             OnSpecialUsed()
    {
        if (m_data != null && m_data.IsAlive && !m_data.IsHero)
        {
            m_timeSpecial       = 0.0f;

            HideToolTip(PlayerTuteManager.eTuteToolTip.Special);
        }
    }


    void HideToolTip(eTuteToolTip tip)
    {
        if (m_toolTips[(int)tip].m_gameObject != null)
        {
            // Only flags the tip, and Update despawns it once a second has passed since it
            // spawned.
            m_toolTips[(int)tip].m_hide   = true;
        }

    }

    GameObject  SpawnTip(eTuteToolTip tipId, int maxShowCount)
    {
        ToolTip         tip     = m_toolTips[(int)tipId];

        tip.m_gameObject         = ExtentionsMethodsPool.Spawn(Constants.Get.m_tutorialData.m_toolTipPrefabs[(int)tipId], 
                                                        m_data.GameObject.transform.position);

        tip.m_timeShown          = 0.0f;
        tip.m_hide               = false;
        tip.m_shownCount        += 1;

        // With a maximum of 2, the first spawn leaves m_canShow true and the second sets it false,
        // so no third tip appears.
        if (tip.m_shownCount >= maxShowCount)
        {
            tip.m_canShow = false;
        }

        return tip.m_gameObject;
    }
}
