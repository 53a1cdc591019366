/*
 * Builds the match scene: a main camera, a GUI camera and the GUIGame root with its bottom
 * borders, player-panel prefab, hero stats, store and kill-streak text. Build_ wires each part
 * into GUIGame through Build.Set and MatchParts.Fill, then activates the three roots last, once
 * everything is set.
 */
using UnityEngine;

// The match's scene: the main camera, the GUI camera and the game's GUI. SystemMain adds SystemLevel on load.
public static class SceneGame
{
    public const string NAME = "SceneGame";

    public static void Build_()
    {
        GameObject camera = Build.Root("CameraMain");
        camera.tag = "MainCamera";
        Camera cam = camera.AddComponent<Camera>();
        // Orthographic size is half the view's height, so the main camera sees 120 units top to
        // bottom and the GUI camera, at 90, sees 180.
        cam.orthographicSize = 60;
        camera.transform.position = new Vector3(0, 0, -100);
        // A straight line from (0,0) to (1,1), so the curve gives back its input anywhere from 0
        // to 1.
        Build.Set(Build.Add<CameraMain>(camera), "m_curve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));

        GameObject gui = Build.Root("CameraGUI");
        Camera guiCam = gui.AddComponent<Camera>();
        guiCam.orthographicSize = 90;
        gui.transform.position = new Vector3(0, 0, -100);

        // What the GUI camera sees (the GUI, the pause menu) stays on screen wherever the main camera goes.
        GameObject game = Build.Root("GUIGame");
        GUIGame guiGame = Build.Add<GUIGame>(game);
        ChallengeContent.FillGui(guiGame);
        Build.Set(guiGame, "m_bottomBorder", Border(game, "BottomBorder"));
        Build.Set(guiGame, "m_bottomBorder2p", Border(game, "BottomBorder2p"));
        Build.Set(guiGame, "m_prefabGUIPlayer", GuiPlayer());
        // Screen x ratios of each panel, for 1 to 4 players.
        Build.Set(guiGame, "m_plrOffset1", new float[] { 0.4f });
        // With two players, one panel starts at 20% of the screen's width and the other at 60%.
        Build.Set(guiGame, "m_plrOffset2", new float[] { 0.2f, 0.6f });
        Build.Set(guiGame, "m_plrOffset3", new float[] { 0.1f, 0.4f, 0.7f });
        Build.Set(guiGame, "m_plrOffset4", new float[] { 0.05f, 0.3f, 0.55f, 0.8f });
        GUIHeroStats stats = Build.Add<GUIHeroStats>(Build.Child(game, "HeroStats", 0, 40, false));
        Build.Set(stats, "m_artifactIconPrefab", ArtifactIcon());
        Build.Set(stats, "m_artifactClipper", Build.Add<exClipping>(Build.Child(stats.gameObject, "Artifacts")));
        Build.Set(guiGame, "m_guiHeroStats", MatchParts.Fill(stats));
        Build.Set(guiGame, "m_guiStore", MatchParts.Fill(Build.Add<GUIStore>(Build.Child(game, "Store", 0, 40, false))));
        GameObject streak = Build.Child(game, "KillStreak", 0, 60, false);
        Build.Text(streak, string.Empty);
        Build.Add<MenuFlashEffect>(streak);
        Build.Set(guiGame, "m_killStreak", streak);
        MatchParts.Fill(guiGame);

        // Activation comes after all fields are set, so no component starts with its references
        // still empty.
        Build.Activate(camera);
        Build.Activate(gui);
        Build.Activate(game);
    }

    static GameObject Border(GameObject parent, string name)
    {
        // At y -80, the border sits near the bottom of the GUI camera's 90-unit half-height.
        GameObject border = Build.Child(parent, name, 0, -80);
        Build.Sprite(border);
        Build.Add<ScreenAlign>(border);
        return border;
    }

    static GUIPlayer GuiPlayer()
    {
        GameObject go = Build.Prefab("GUIPlayer");
        ScreenAlign align = Build.Add<ScreenAlign>(go);
        align.m_vertical = ScreenAlign.eAlignVertical.Bottom;
        align.m_offset = new Vector2(0, 8);
        GUIPlayer player = MatchParts.Fill(Build.Add<GUIPlayer>(go));
        Build.Set(player, "m_nameHeight", 44f);
        Build.Set(player, "m_nameHeightHero", 48f);
        // The panel stands on the screen's bottom edge: its parts above it.
        foreach (Transform part in go.transform)
        {
            // Iterating a transform visits only its direct children; each moves up 40 units, on
            // top of the 8-unit offset from the bottom edge.
            part.localPosition += new Vector3(0, 40, 0);
        }
        Build.Add<exClipping>(Build.Get<exSprite>(player, "m_portrait").gameObject);
        return player;
    }

    // An artifact's icon in the hero's stats: its sprite planes and its name.
    static GameObject ArtifactIcon()
    {
        GameObject go = Build.Prefab("GUIArtifactIcon");
        GUIArtifactIcon icon = Build.Add<GUIArtifactIcon>(go);
        icon.m_sprite = Build.Sprite(go);
        icon.m_anim = Build.Add<exSpriteAnimation>(go);
        // The front plane and the sprite are the same object; only the back plane is separate.
        icon.m_plane = icon.m_sprite;
        icon.m_planeBack = Build.Sprite(Build.Child(go, "Back"));
        icon.m_text = Build.Text(Build.Child(go, "Name", 6, 0), string.Empty);
        return go;
    }
}
