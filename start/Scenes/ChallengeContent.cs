// The start: what the library's hero challenge needs: SystemLevelChallengeHelper's environment, room, weapons,
// powerups and HUD on SystemLevel's prefab, and the challenge banners GUIGame shows (GUIChallengeLevel).
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Wires the hero challenge's content into the objects that run it, using Build's setters and
/// getters. Fill reads the challenge helper a SystemLevel already holds, then gives it an
/// environment, a room, per-level weapons and powerups, hero spawn and death clips, a blood-splash
/// effect and a HUD prefab. FillGui gives GUIGame three banner prefabs from Banner, which differ
/// only in name and title text. Fill indexes MatchPlayers' weapon and powerup arrays, so those must
/// be built first.
/// </summary>
public static class ChallengeContent
{
    // Called where SystemLevel's prefab is made; the match's players and powerups exist by then.
    public static void Fill(SystemLevel level)
    {
        // Get throws MissingFieldException if the field is absent, and a null helper would make
        // the following Set throw when it calls GetType.
        SystemLevelChallengeHelper helper = Build.Get<SystemLevelChallengeHelper>(level, "m_challengeModeManager");
        Build.Set(helper, "m_environment", MatchRooms.Environment("Challenge", 0));
        Build.Set(helper, "m_room", TutorialContent.Room("ChallengeArena", 90, 50));

        // Level 2 gives the hero the axe, level 3 its spell, level 4 an artifact.
        Type weaponType = typeof(SystemLevelChallengeHelper).GetNestedType("LevelWeapon", BindingFlags.NonPublic);
        // LevelWeapon is a private nested type, so the array is made through reflection. It has 2
        // entries, taken from s_weapons[0] and [1], so s_weapons needs at least two entries.
        Array weapons = Array.CreateInstance(weaponType, 2);
        for (int i = 0; i < weapons.Length; ++i)
        {
            // Passing true allows a non-public constructor. Fill gives its other fields defaults
            // before the two named fields are set.
            object weapon = Build.Fill(Activator.CreateInstance(weaponType, true));
            Build.Set(weapon, "m_weapon", MatchPlayers.s_weapons[i].GetComponent<Weapon>());
            Build.Set(weapon, "m_comboName", "Slash");
            weapons.SetValue(weapon, i);
        }
        Build.Set(helper, "m_levelWeapons", weapons);
        // There are four slots: the first two hold null and the last two take s_powerups entries 1
        // and 3, so s_powerups needs at least four entries.
        Build.Set(helper, "m_levelPowerups", new Powerup[] { null, null, MatchPlayers.s_powerups[1], MatchPlayers.s_powerups[3] });
        Build.Set(helper, "m_heroSpawnAnim", Build.Clip("ChallengeHeroSpawn", 3));
        Build.Set(helper, "m_heroDeathAnim", Build.Clip("ChallengeHeroDeath", 3));
        Build.Set(helper, "m_effectGuiBloodSplash", MatchContent.Effect("ChallengeBloodSplash"));
        Build.Set(helper, "m_prefabChallengeHud", Hud());
    }

    // GUIGame's banners: the challenge's start, each level-up and its end.
    public static void FillGui(GUIGame gui)
    {
        Build.Set(gui, "m_prefabGUIChallengeStart", Banner("GUIChallengeStart", "CHALLENGE"));
        Build.Set(gui, "m_prefabGUIChallengeLevel", Banner("GUIChallengeLevel", "LEVEL UP"));
        Build.Set(gui, "m_prefabGUIChallengeEnd", Banner("GUIChallengeEnd", "CHALLENGE OVER"));
    }

    // The goal and best scores in a corner.
    static GameObject Hud()
    {
        GameObject go = Build.Prefab("GUIChallengeHUD");
        ScreenAlign align = Build.Add<ScreenAlign>(go);
        // It is anchored top-right and moved by an offset of 30, 10.
        align.m_horizontal = ScreenAlign.eAlignHorizontal.Right;
        align.m_vertical = ScreenAlign.eAlignVertical.Top;
        align.m_offset = new Vector2(30, 10);
        Build.Add<MenuFlashEffect>(go);
        GUIChallengeHUD hud = Build.Add<GUIChallengeHUD>(go);
        GameObject goal = Build.Child(go, "Goal");
        Build.GuiText(Build.Child(goal, "Label", -20, 0), "GOAL");
        // The score texts start empty, and the HUD writes into them through these fields.
        Build.Set(hud, "m_textGoal", Build.GuiText(Build.Child(goal, "Score", 10, 0), string.Empty));
        Build.Set(hud, "m_flashGoal", Build.Add<MenuFlashEffect>(goal));
        GameObject best = Build.Child(go, "Best", 0, -10);
        GameObject label = Build.Child(best, "Label", -20, 0);
        Build.GuiText(label, "BEST");
        // This field takes the label's GameObject, unlike the other fields, which take components.
        Build.Set(hud, "m_labelBest", label);
        Build.Set(hud, "m_textBest", Build.GuiText(Build.Child(best, "Score", 10, 0), string.Empty));
        Build.Set(hud, "m_flashBest", Build.Add<MenuFlashEffect>(best));
        return go;
    }

    // A banner: the title, the hero's level, weapon and spell (level-up), passed or over and the best score (end).
    static GameObject Banner(string name, string title)
    {
        GameObject go = Build.Prefab(name);
        Build.Add<MenuSpawnEffect>(go);
        GUIChallengeLevel banner = Build.Add<GUIChallengeLevel>(go);
        // Vertical layout from the top: title at 30, over and passed at 20, level at 10, weapon at
        // 0 and −10, spell at −20, artifact at −30, best at −40.
        GameObject titleObject = Build.Child(go, "Title", 0, 30);
        Build.Sprite(titleObject);
        Build.Add<exSpriteAnimation>(titleObject);
        Build.Text(Build.Child(titleObject, "Text"), title);
        Build.Set(banner, "m_title", MatchContent.States(titleObject, "Idle", "Effect>Idle"));
        Build.Text(Build.Child(go, "LevelLabel", -20, 10), "LEVEL");
        Build.Set(banner, "m_level", Flashing(go, "Level", 10, 10, banner, "m_levelFlash"));
        Build.Set(banner, "m_weaponSplit1", Build.Text(Build.Child(go, "WeaponPrefix", 0, 0), string.Empty));
        Build.Set(banner, "m_weaponNoSplit", Flashing(go, "Weapon", 0, -10, banner, "m_weaponFlash"));
        Build.Set(banner, "m_spell", Flashing(go, "Spell", 0, -20, banner, "m_spellFlash"));
        Build.Set(banner, "m_artifact", Build.Text(Build.Child(go, "Artifact", 0, -30), string.Empty));
        // Between times 0 and 0.5 the height curve rises from 0 to 1 while the alpha curve falls
        // from 1 to 0.
        Build.Set(banner, "m_artifactTextHeight", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1)));
        Build.Set(banner, "m_artifactCurveAlpha", new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 0)));
        // The over and passed titles start inactive, so neither shows until activated.
        GameObject over = Build.Child(go, "TitleOver", 0, 20, false);
        Build.Text(over, "CHALLENGE OVER");
        Build.Set(banner, "m_titleOver", Build.Add<MenuFlashEffect>(over));
        GameObject passed = Build.Child(go, "TitlePassed", 0, 20, false);
        Build.Text(passed, "CHALLENGE PASSED");
        Build.Set(banner, "m_titlePassed", Build.Add<MenuFlashEffect>(passed));
        GameObject best = Build.Child(go, "Best", 0, -40);
        Build.Set(banner, "m_bestFlash", Build.Add<MenuFlashEffect>(best));
        Build.Set(banner, "m_bestText", Build.Text(Build.Child(best, "Text", -10, 0), string.Empty));
        Build.Set(banner, "m_bestNumber", Build.Text(Build.Child(best, "Number", 20, 0), string.Empty));
        return go;
    }

    /// <summary>
    /// One call fills two banner fields: the flash effect goes into flashField on the banner, and
    /// the TextMesh is returned for the caller to store.
    /// </summary>
    static TextMesh Flashing(GameObject parent, string name, float x, float y, GUIChallengeLevel banner, string flashField)
    {
        GameObject go = Build.Child(parent, name, x, y);
        Build.Set(banner, flashField, Build.Add<MenuFlashEffect>(go));
        return Build.Text(go, string.Empty);
    }
}
