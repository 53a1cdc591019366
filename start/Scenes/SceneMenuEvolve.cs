/*
 * Builds the results-and-evolve screen from code: a MenuEvolve root with its own MenuStateMachine,
 * and one panel per player, each with its own MenuStateMachine, MenuEvolvePlayer and an evolve
 * sub-screen. Build_ sets the shared select sound before any panel is made, because every button
 * built by Button stores it. Player builds a panel's displays, its button menu and its states, and
 * calls Evolve, which uses Hand and Monster for the sub-screen. Fields are filled through
 * Build.Set with their names as strings, and two nested types, MenuWin's row data and
 * MenuEvolvePlayerEvolve's HandData, are created by reflection.
 */
using System.Collections.Generic;
using UnityEngine;

// The screen between levels: the level's results, where monsters evolve.
// MenuEvolve's states: the results come in and tally, then each player's panel opens its menu of three
// monsters and Ready; a monster opens its evolve hands (left, right, back). When all are ready the next level loads.
public static class SceneMenuEvolve
{
    public const string NAME = "SceneMenuEvolve";

    // The sound a menu button plays when it is selected.
    static AudioCue s_soundSelect;

    public static void Build_()
    {
        // This must come first, since Button stores s_soundSelect in every button that Player and
        // Evolve create below.
        s_soundSelect = Build.Cue("MenuSelect", AudioCue.eAudioType.Sound, 0.25f);
        // The camera is built here but activated only at the end, just before the root; MenuEvolve
        // is given its MenuCamera.
        GameObject camera = Build.CameraMenu();
        MenuCamera menuCamera = camera.GetComponent<MenuCamera>();

        GameObject root = Build.Root("MenuEvolve");
        MenuStateMachine states = Build.Add<MenuStateMachine>(root);
        MenuEvolve evolve = Build.Add<MenuEvolve>(root);
        Build.Text(Build.Child(root, "Title", 0, 80), "RESULTS");
        Build.Set(evolve, "m_camera", menuCamera);
        Build.Set(evolve, "m_readyWaitTime", 0.5f);
        MenuEvolvePlayer[] players = new MenuEvolvePlayer[Constants.MAX_PLAYERS];
        for (int i = 0; i < players.Length; ++i)
        {
            players[i] = Player(root, i);
        }
        Build.Set(evolve, "m_players", players);

        // Top-level states in order: ResultsIn (0.3 s), Results, ResultsWait with both a 1.5 s
        // time and an input transition set, then UpgradeIn, Upgrade and UpgradeOut (0.3 s for the
        // in and out), and Finished.
        Build.State(states, "ResultsIn").m_transitionOnTime = 0.3f;
        Build.State(states, "Results");
        MenuState s = Build.State(states, "ResultsWait");
        s.m_transitionOnTime = 1.5f;
        s.m_transitionOnInput = true;
        Build.State(states, "UpgradeIn").m_transitionOnTime = 0.3f;
        Build.State(states, "Upgrade");
        Build.State(states, "UpgradeOut").m_transitionOnTime = 0.3f;
        Build.State(states, "Finished");

        Build.Activate(camera);
        Build.Activate(root);
    }

    // One player's panel: name, level on its podium, skulls, wrath, the hero, the menu and the evolve screen.
    static MenuEvolvePlayer Player(GameObject root, int id)
    {
        // Panels sit 80 apart from x -120, so ids 0, 1, 2 and 3 land at -120, -40, 40 and 120.
        // MenuPlayerNumber gets the 0-based id, the same index the panel has in m_players.
        GameObject go = Build.Child(root, "MenuEvolvePlayer" + (id + 1), -120 + 80 * id, 0);
        Build.Set(Build.Add<MenuPlayerNumber>(go), "m_playerNumber", id);
        MenuStateMachine states = Build.Add<MenuStateMachine>(go);
        MenuEvolvePlayer player = Build.Add<MenuEvolvePlayer>(go);

        Build.Set(player, "m_name", Overlay(Build.Child(go, "Name", 0, 70), string.Empty));
        GameObject background = Build.Child(go, "Background");
        Build.Sprite(background);
        Build.Add<exSpriteAnimation>(background);
        // The background's ResultsFlash and ReadyIn states both return to Idle. Their per-player
        // clip arrays come from Clips as ResultsFlash1, ResultsFlash2 and so on.
        Build.Set(player, "m_background", MatchContent.States(background, "Idle", "ResultsFlash>Idle", "ReadyIn>Idle"));
        Build.Set(player, "m_levelUpBackgroundAnims", Clips("ResultsFlash"));
        Build.Set(player, "m_readyBackgroundAnims", Clips("ReadyIn"));
        Build.Set(player, "m_flashPlayerColour", new Color[] { Color.red, Color.blue, Color.green, Color.yellow });

        GameObject podium = Build.Child(go, "Podium", 0, -39);
        Build.Set(player, "m_podium", podium.transform);
        Build.Set(player, "m_podiumClipper", Build.Add<exClipping>(podium));
        Build.Set(player, "m_podiumSprite", Build.Sprite(Build.Child(podium, "Sprite")));
        GameObject hero = Build.Child(podium, "Hero", 0, 20);
        Build.Sprite(hero);
        Build.Add<exSpriteAnimation>(hero);
        Build.Add<ColorTinter>(hero);
        Build.Set(player, "m_hero", Build.Add<MenuEvolveHero>(hero));

        GameObject level = Build.Child(go, "Level", 0, 50);
        // The level text is an OverlayText that starts at 0, and the MenuPlayerColour on it is
        // added disabled. The Shadow child starts off, with a blank text and an enabled
        // MenuPlayerColour of its own.
        Build.Set(player, "m_textLevel", Overlay(level, "0"));
        Build.Add<MenuPlayerColour>(level).enabled = false;
        Build.Set(player, "m_textLevelFlash", Build.Add<MenuFlashEffect>(level));
        GameObject shadow = Build.Child(level, "Shadow", 0, 0, false);
        Build.Text(shadow, string.Empty);
        Build.Add<MenuPlayerColour>(shadow);
        Build.Set(player, "m_textLevelShadow", shadow);

        GameObject wrath = Build.Child(go, "Wrath", 0, 40);
        Build.Set(player, "m_containerWrath", wrath);
        GameObject wrathText = Build.Child(wrath, "Text");
        Build.Set(player, "m_textWrath", Build.Text(wrathText, "0"));
        Build.Set(player, "m_textWrathFlash", Build.Add<MenuFlashEffect>(wrathText));
        Build.Add<MenuSpawnEffect>(wrathText);

        GameObject skulls = Build.Child(go, "Skulls", 0, 30);
        Build.Sprite(skulls);
        exSpriteAnimation skullAnim = Build.Add<exSpriteAnimation>(skulls);
        // The single Skulls clip is made the default and also added to the animation's list.
        skullAnim.defaultAnimation = Build.Clip("Skulls", 10);
        skullAnim.AddAnimation(skullAnim.defaultAnimation);
        Build.Set(player, "m_skulls", skullAnim);
        // The curve runs from (0, 0) to (30, 9). These Keyframe constructors leave both tangents
        // at 0, so values ease between the ends rather than rise in a straight line; at time 15
        // the value is 4.5.
        Build.Set(player, "m_skullKillCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(30, 9)));
        GameObject rays = Build.Child(go, "GodRays", 0, 0, false);
        Build.Sprite(rays);
        Build.Set(player, "m_godRays", rays);

        GameObject barName = Build.Child(go, "BarOutName", 0, 70, false);
        Build.Sprite(barName);
        Build.Set(player, "m_barOutName", barName);
        GameObject barHero = Build.Child(go, "BarOutHero", 0, 0, false);
        Build.Sprite(barHero);
        Build.Set(player, "m_barOutHero", barHero);
        GameObject barPodium = Build.Child(go, "BarOutPodium", 0, 0, false);
        Build.Set(player, "m_barOutPodiumContainer", barPodium);
        GameObject barPodiumSprite = Build.Child(barPodium, "Bar");
        Build.Sprite(barPodiumSprite);
        Build.Set(player, "m_barOutPodium", barPodiumSprite.transform);

        // The menu: the three monsters at items 1, 4 and 7, Ready at 10; the slots between stay empty.
        GameObject menuGo = Build.Child(go, "Menu", 0, 20, false);
        // The menu's owner is the panel, and buttons are appended to the list already held in
        // m_buttonInstances.
        MenuButtonMenu menu = Build.Add<MenuButtonMenu>(menuGo);
        Build.Set(menu, "m_owner", go);
        List<MenuButton> buttons = Build.Get<List<MenuButton>>(menu, "m_buttonInstances");
        // For i from 0 to 10, 10 is tested first, so it becomes Ready even though 10 % 3 is 1. i %
        // 3 == 1 then picks 1, 4 and 7, and i / 3 maps these to monsters 0, 1 and 2. Every other
        // index adds null, and Ready's y is -4 * 10 = -40.
        for (int i = 0; i <= 10; ++i)
        {
            buttons.Add(i == 10 ? Button<MenuButtonEvolve>(menuGo, "Ready", "MsgOnReady", "READY", -4 * i)
                : i % 3 == 1 ? MonsterButton(menuGo, i / 3) : null);
        }
        Build.Set(player, "m_menu", menu);
        // This is Ready's index in that list, so the two must change together.
        Build.Set(player, "m_botButtonReady", 10);
        GameObject description = Build.Child(go, "Description", 0, -50, false);
        Build.Set(player, "m_textMenuDescription", Build.Text(description, string.Empty));

        GameObject evolveGo = Build.Child(go, "Evolve", 0, 0, false);
        MenuEvolvePlayerEvolve evolve = Evolve(evolveGo);
        Build.Set(player, "m_evolve", evolve);

        // MenuIn shows wrath and the menu over 0.4 s. Menu turns the menu on and the evolve screen
        // off, so each return to Menu hides evolve. MenuToEvolve swaps the menu and description
        // out and evolve in.
        MenuState s;
        Build.State(states, "ResultsIn").m_transitionOnTime = 0.3f;
        Build.State(states, "ResultsTally");
        Build.State(states, "ResultsWait");
        Build.State(states, "ResultsOut").m_transitionOnTime = 0.3f;
        s = Build.State(states, "MenuIn");
        s.m_transitionOnTime = 0.4f;
        s.m_turnOn.Add(wrath);
        s.m_turnOn.Add(menuGo);
        s = Build.State(states, "Menu");
        s.m_turnOn.Add(menuGo);
        s.m_turnOff.Add(evolveGo);
        s = Build.State(states, "MenuToEvolve");
        s.m_transitionOnTime = 0.1f;
        s.m_turnOff.Add(menuGo);
        s.m_turnOff.Add(description);
        s.m_turnOn.Add(evolveGo);
        Build.State(states, "EvolveIn").m_transitionOnTime = 0.2f;
        Build.State(states, "Evolve");
        Build.State(states, "EvolveAction");
        // Both exits from evolve name Menu as their next state; the fast one takes 0.05 s instead
        // of 0.2 s.
        s = Build.State(states, "EvolveOut");
        s.m_transitionOnTime = 0.2f;
        s.m_nextState = "Menu";
        s = Build.State(states, "EvolveOutFast");
        s.m_transitionOnTime = 0.05f;
        s.m_nextState = "Menu";
        s = Build.State(states, "MenuToReady");
        s.m_transitionOnTime = 0.1f;
        s.m_turnOff.Add(menuGo);
        s.m_turnOff.Add(description);
        Build.State(states, "ReadyIn").m_transitionOnTime = 0.2f;
        Build.State(states, "ReadyInWait");
        s = Build.State(states, "Ready");
        // ReadyText is made inside the Ready state's m_turnOn list and its text is set through
        // m_turnOn[0], so it must stay the list's first entry. A back input from Ready returns to
        // Menu.
        s.m_turnOn.Add(Build.Child(go, "ReadyText", 0, -50, false));
        Build.Text(s.m_turnOn[0], "READY");
        s.m_backTransitionOnInput = true;
        s.m_backState = "Menu";
        Build.State(states, "Finished");
        return player;
    }

    // The evolve screen: the current monster between two hands holding what it can evolve into.
    static MenuEvolvePlayerEvolve Evolve(GameObject go)
    {
        MenuEvolvePlayerEvolve evolve = Build.Add<MenuEvolvePlayerEvolve>(go);
        GameObject reticule = Build.Child(go, "Reticule", 0, 0, false);
        Build.Sprite(reticule);
        Build.Add<exSpriteAnimation>(reticule);
        // The reticule has spawn, select, action and after-evolve states for the left, right and
        // bottom positions; a select state exists for each ordered pair of different positions,
        // six in all.
        Build.Set(evolve, "m_selectionReticule", MatchContent.States(reticule, "Idle",
            "SpawnLeft", "SpawnRight", "SpawnBottom", "SelectLeftFromRight", "SelectLeftFromBottom", "SelectRightFromLeft", "SelectRightFromBottom",
            "SelectBottomFromLeft", "SelectBottomFromRight", "ActionLeft", "ActionRight", "ActionBottom", "AfterEvolveLeft", "AfterEvolveRight", "AfterEvolveBottom"));
        GameObject wrath = Build.Child(go, "Wrath", 0, 40, false);
        Build.Set(evolve, "m_containerWrath", wrath);
        GameObject wrathText = Build.Child(wrath, "Text");
        Build.Set(evolve, "m_textWrath", Build.Text(wrathText, "0"));
        Build.Add<MenuFlashEffect>(wrathText);
        Build.Set(evolve, "m_textCantBuy", Build.Text(Build.Child(wrath, "CantBuy", 0, 0, false), string.Empty));
        GameObject back = Build.Child(go, "Back", 0, -40, false);
        Build.Text(back, "BACK");
        Build.Set(evolve, "m_textBack", back);
        Build.Set(evolve, "m_monsterCurr", Monster(go, "MonsterCurr", 0, 0));
        GameObject peak = Build.Child(go, "PeakReached", 0, 20, false);
        Build.Text(peak, "PEAK LEVEL");
        Build.Sprite(peak);
        Build.Add<exSpriteAnimation>(peak);
        Build.Set(evolve, "m_peakReached", MatchContent.States(peak, "Idle", "Spawn>Idle"));
        Build.Set(evolve, "m_prefabEvolveEffects", new GameObject[] { MatchContent.Effect("EvolveEffect1"), MatchContent.Effect("EvolveEffect2") });
        // The hands sit 20 to each side of the centre monster, and the numbers below are given as
        // heights -4 unselected, 0 selected and 4 evolve.
        Build.Set(evolve, "m_handLeft", Hand(go, "HandLeft", -20));
        Build.Set(evolve, "m_handRight", Hand(go, "HandRight", 20));
        Build.Set(evolve, "m_handHeightUnselected", -4f);
        Build.Set(evolve, "m_handHeightSelected", 0f);
        Build.Set(evolve, "m_handHeightEvolve", 4f);
        Build.Set(evolve, "m_handSinMag", 1f);
        Build.Set(evolve, "m_handSinDelta", 4f);
        Build.Set(evolve, "m_heightSpringSpeed", 8f);

        // Left and right evolve, the bottom item goes back.
        GameObject menuGo = Build.Child(go, "Menu", 0, 0, false);
        MenuButtonMenu menu = Build.Add<MenuButtonMenu>(menuGo);
        Build.Set(menu, "m_owner", go);
        // m_columns is 2 for three buttons: Left and Right at y 0, and Back at y -40. Null text
        // leaves m_displayText unset on all three.
        Build.Set(menu, "m_columns", 2);
        List<MenuButton> buttons = Build.Get<List<MenuButton>>(menu, "m_buttonInstances");
        buttons.Add(Button<MenuButtonEvolveHidden>(menuGo, "Left", "MsgLeft", null, 0));
        buttons.Add(Button<MenuButtonEvolveHidden>(menuGo, "Right", "MsgRight", null, 0));
        buttons.Add(Button<MenuButtonEvolveHidden>(menuGo, "Back", "MsgBack", null, -40));
        Build.Set(evolve, "m_menu", menu);
        return evolve;
    }

    /// <summary>
    /// Hand returns object because HandData is a non-public nested type found by reflection.
    /// Activator.CreateInstance(type), called without the nonPublic flag, needs a public
    /// parameterless constructor on it.
    /// </summary>
    static object Hand(GameObject parent, string name, float x)
    {
        GameObject container = Build.Child(parent, name, x, 0, false);
        Build.Sprite(container);
        Build.Add<exSpriteAnimation>(container);
        Build.Add<ColorTinter>(container);
        // Spawn goes on to Unselected, EvolvedReveal to Selected and OtherEvolvedReveal to
        // Unselected; no follow-on state is given for the rest.
        AnimStateMachine states = MatchContent.States(container, "Idle", "Spawn>Unselected", "SpawnClosed", "Selected", "Unselected",
            "Evolve", "OtherEvolve", "EvolvedReveal>Selected", "OtherEvolvedReveal>Unselected", "EvolvedRevealHide");
        System.Type type = typeof(MenuEvolvePlayerEvolve).GetNestedType("HandData", System.Reflection.BindingFlags.NonPublic);
        object hand = System.Activator.CreateInstance(type);
        Build.Set(hand, "m_container", container.transform);
        Build.Set(hand, "m_states", states);
        GameObject cost = Build.Child(container, "Cost", 0, -10, false);
        Build.Set(hand, "m_textCost", Build.Text(cost, string.Empty));
        Build.Add<MenuFlashEffect>(cost);
        GameObject lockIcon = Build.Child(container, "Lock", 0, 0, false);
        Build.Sprite(lockIcon);
        Build.Set(hand, "m_lockIcon", lockIcon);
        // The hand's monster and its outline share the spot (0, 10) inside the hand, with the cost
        // text 10 below the hand's origin.
        Build.Set(hand, "m_monster", Monster(container, "Monster", 0, 10));
        GameObject outline = Build.Child(container, "Outline", 0, 10, false);
        Build.Sprite(outline);
        Build.Set(hand, "m_outline", outline);
        GameObject smoke = Build.Child(container, "Smoke", 0, 0, false);
        Build.Set(hand, "m_smokeDropper", smoke);
        return hand;
    }

    static exSprite Monster(GameObject parent, string name, float x, float y)
    {
        // The object is created off and gets a sprite, an animation and a ColorTinter; the
        // exSprite is returned so callers can store it in a field.
        GameObject go = Build.Child(parent, name, x, y, false);
        exSprite sprite = Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        Build.Add<ColorTinter>(go);
        return sprite;
    }

    static MenuButtonEvolveMonster MonsterButton(GameObject menu, int monster)
    {
        // Monster buttons take y = -12 * monster, so monsters 0, 1 and 2 sit at 0, -12 and -24.
        MenuButtonEvolveMonster button = Button<MenuButtonEvolveMonster>(menu, "Monster" + (monster + 1), "MsgOnSelectMonster", "EVOLVE", -12 * monster);
        GameObject portrait = Build.Child(button.gameObject, "Portrait");
        Build.Set(button, "m_monsterSprite", Build.Sprite(portrait));
        Build.Add<exClipping>(portrait);
        Build.Add<MenuDisabledAnimTags>(portrait);
        Build.Set(button, "m_monsterAnim", Build.Add<exSpriteAnimation>(portrait));
        GameObject icon = Build.Child(button.gameObject, "UpgradesAvailable", 8, 4, false);
        Build.Sprite(icon);
        exSpriteAnimation iconAnim = Build.Add<exSpriteAnimation>(icon);
        // The upgrades icon gets two clips, a selected one and an unselected one, and no default
        // animation is set.
        iconAnim.AddAnimation(Build.Clip("UpgradesAvailable"));
        iconAnim.AddAnimation(Build.Clip("UpgradesAvailableUnselected"));
        Build.Set(button, "m_iconUpgradesAvailable", iconAnim);
        return button;
    }

    // A menu button with its animation states; text, if any, is what the description shows.
    static T Button<T>(GameObject menu, string name, string message, string text, float y) where T : MenuButton
    {
        GameObject go = Build.Child(menu, name, 0, y);
        Build.Sprite(go);
        Build.Add<exSpriteAnimation>(go);
        // Only when T is MenuButtonEvolve or derives from it does the object get the six button
        // animation states and a MenuSpawnEffect; any other MenuButton gets just the sprite and
        // animation.
        if (typeof(MenuButtonEvolve).IsAssignableFrom(typeof(T)))
        {
            MatchContent.States(go, "Spawn>Selected", "Select>Selected", "Selected", "Deselect>Deselected", "Deselected", "Action>Selected");
            Build.Add<MenuSpawnEffect>(go);
        }
        // Build.Fill runs on the new component before the message and the select sound are set;
        // display text is set only when text is not null.
        T button = Build.Fill(Build.Add<T>(go));
        Build.Set(button, "m_message", message);
        Build.Set(button, "m_soundOnSelect", s_soundSelect);
        if (text != null)
        {
            Build.Set(button, "m_displayText", text);
        }
        return button;
    }

    static exSpriteAnimClip[] Clips(string name)
    {
        exSpriteAnimClip[] clips = new exSpriteAnimClip[Constants.MAX_PLAYERS];
        for (int i = 0; i < clips.Length; ++i)
        {
            // Names end in the 1-based player number, as in ResultsFlash1, with no P and no second
            // argument to Build.Clip.
            clips[i] = Build.Clip(name + (i + 1));
        }
        return clips;
    }

    static OverlayText Overlay(GameObject go, string text)
    {
        // The overlay's m_overlayMesh is a text on the same object, and m_colours starts with one
        // default OverlayColours entry.
        OverlayText overlay = Build.Add<OverlayText>(go);
        Build.Set(overlay, "m_overlayMesh", Build.Text(go, text));
        Build.Set(overlay, "m_colours", new OverlayText.OverlayColours[] { new OverlayText.OverlayColours() });
        return overlay;
    }
}
