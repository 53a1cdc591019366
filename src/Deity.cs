/*
 * Holds the editor-set data for one selectable deity: its name, portrait, sound and texts, the
 * monsters, gold, weapon, powerups and modifiers it starts with, its win presentation, and flags
 * that forbid whole item categories. The class only exposes values through getters, and
 * SystemDeity keeps the list of them. Trial deities get a different unlock key from the plain
 * name, so a trial and a normal deity with the same name are locked and unlocked separately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Deity
{
    [SerializeField] private string m_name = String.Empty;
    [SerializeField] private exSpriteAnimClip m_portrait;
    [SerializeField] private AudioCue m_soundSelected;
    [SerializeField] [Multiline] private string m_text = String.Empty;
    [Multiline] [SerializeField] private string m_textFlavour = String.Empty;
    /// <summary>
    /// When true, SystemDeity's random pickers skip this deity, except that
    /// GetRandomUnlockedDeityId ignores the flag during a soak test.
    /// </summary>
    [SerializeField] private bool m_neverChooseRandomly = false;
    [SerializeField] private bool m_isTrial = false;
    [SerializeField] private GameObject[] m_startingMonsters;
    [SerializeField] private PlayerModifier[] m_modifiers;
    [SerializeField] private List<HeroStatModifier> m_heroStatModifiers = new List<HeroStatModifier>();
    [SerializeField] private int m_gold;
    [SerializeField] private Weapon m_startingWeapon;
    [SerializeField] private Powerup[] m_startingPowerups;
    [SerializeField] private bool m_useLargeFodder = false;
    [SerializeField] private exSpriteAnimClip m_winHeroAnimation;
    [SerializeField] private string m_winText;
    [SerializeField] private bool m_weaponsForbidden = false;
    [SerializeField] private bool m_spellsForbidden = false;
    [SerializeField] private bool m_artifactsForbidden = false;
    [SerializeField] private bool m_potionsForbidden = false;

    /// <summary>
    /// Unlock key passed to SystemUnlocks; for example a trial deity named "X" gives "TrialX",
    /// while a non-trial "X" gives "X".
    /// </summary>
    public string GetUnlockName()
    {
        return m_isTrial ? "Trial" + m_name : m_name;
    }

    public string GetName()
    {
        return m_name;
    }

    public string GetText()
    {
        return m_text;
    }

    public string GetTextFlavour()
    {
        return m_textFlavour;
    }

    public exSpriteAnimClip GetPortraitAnim()
    {
        return m_portrait;
    }

    public AudioCue GetSoundSelected()
    {
        return m_soundSelected;
    }

    public bool GetNeverChooseRandomly()
    {
        return m_neverChooseRandomly;
    }

    public bool GetIsTrial()
    {
        return m_isTrial;
    }

    /// <summary>
    /// Returns the serialized array itself, so changes made by a caller change this deity's data.
    /// </summary>
    public GameObject[] GetStartingMonsters()
    {
        return m_startingMonsters;
    }

    /// <summary>
    /// The index must lie within 0 to Length - 1 of the starting monsters array; there is no range
    /// check here.
    /// </summary>
    public GameObject GetStartingMonster( int index )
    {
        return m_startingMonsters[ index ];
    }

    public PlayerModifier[] GetModifiers()
    {
        return m_modifiers;
    }

    public List<HeroStatModifier> GetHeroStatModifiers()
    {
        return m_heroStatModifiers;
    }

    public int GetStartingGold()
    {
        return m_gold;
    }

    public Weapon GetStartingWeapon()
    {
        return m_startingWeapon;
    }

    public Powerup[] GetStartingPowerups()
    {
        return m_startingPowerups;
    }

    public bool GetUseLargeFodder()
    {
        return m_useLargeFodder;
    }

    public exSpriteAnimClip GetWinHeroAnimation()
    {
        return m_winHeroAnimation;
    }

    public string GetWinHeroText()
    {
        return m_winText;
    }

    public bool GetWeaponsForbidden()
    {
        return m_weaponsForbidden;
    }

    public bool GetSpellsForbidden()
    {
        return m_spellsForbidden;
    }

    public bool GetArtifactsForbidden()
    {
        return m_artifactsForbidden;
    }

    public bool GetPotionsForbidden()
    {
        return m_potionsForbidden;
    }
    /// <summary>
    /// Linear scan using Unity's object equality against each prefab; needs m_startingMonsters to
    /// be non-null because Length is read.
    /// </summary>
    public bool IsStartingMonster( GameObject monsterPrefab )
    {
        for( int i = 0; i < m_startingMonsters.Length; ++i )
        {
            if( m_startingMonsters[ i ] == monsterPrefab )
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Lets lists and logs that print a Deity show its name.
    /// </summary>
    public override string ToString()
    {
        return m_name;
    }
}
