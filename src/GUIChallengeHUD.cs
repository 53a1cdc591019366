/*
 * Shows the challenge goal and the best score for the challenge monster, and flashes each label
 * once the hero's level reaches it. Start fills the texts from the monster's library entry and
 * briefly flashes the whole HUD. Update then polls the hero's level every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIChallengeHUD : MonoBehaviour
{
    [SerializeField] GUIText    m_textGoal;
    [SerializeField] GUIText    m_textBest;
    [SerializeField] GameObject m_labelBest;
    
    [SerializeField] MenuFlashEffect m_flashGoal;
    [SerializeField] MenuFlashEffect m_flashBest;
    [SerializeField] Color m_flashColorIntro = Color.white;
    [SerializeField] Color m_flashColorPassed = Color.white;
    
    SystemLibrary.LibraryEntryMonster m_monsterEntry;
    
    bool m_goalFlashing = false;
    bool m_bestFlashing = false;
    
    /// <summary>
    /// The part of Start before the first yield runs before the first Update, so m_monsterEntry is
    /// set by the time Update reads it.
    /// </summary>
    IEnumerator Start()
    {
        m_monsterEntry = SystemLibrary.GetMonsterEntry(SystemMenu.GetChallengeModeMonster().gameObject);
        
        m_textGoal.SetText(m_monsterEntry.m_targetScore.ToString());
        
        // A high score of zero counts as none, which hides the best label and value.
        bool hasHighscore = m_monsterEntry.GetHighScore() > 0;
        m_textBest.gameObject.SetActive(hasHighscore);
        m_labelBest.gameObject.SetActive(hasHighscore);
        
        if(hasHighscore)
        {
            m_textBest.SetText(m_monsterEntry.GetHighScore().ToString());
        }
        
        MenuFlashEffect flashEffect = GetComponent<MenuFlashEffect>();
        flashEffect.StartFlashRepeating(m_flashColorIntro, 1.0f, 0.075f, 0.075f);
        yield return Wait.ForTimeUnscaled(0.3f);
        flashEffect.StopFlashRepeating();
    }

    void Update()
    {
        if (SystemPlayers.GetHeroPlayerData() != null)
        {
            float level = SystemPlayers.GetHeroPlayerData().GameData.Level;
            // The flags make each repeating flash start only once. The goal triggers when the
            // level reaches the target; the best triggers only when the level exceeds a non-zero
            // high score.
            if (!m_goalFlashing &&  level >= m_monsterEntry.m_targetScore)
            {
                m_flashGoal.StartFlashRepeating(m_flashColorPassed, 1.0f, 0.15f, 1.0f);
                m_goalFlashing = true;
            }
            
            if (!m_bestFlashing &&  level > m_monsterEntry.GetHighScore() && m_monsterEntry.GetHighScore() > 0)
            {
                m_flashBest.StartFlashRepeating(m_flashColorPassed, 1.0f, 0.15f, 1.0f);
                m_bestFlashing = true;
            }
        }
    }
}
