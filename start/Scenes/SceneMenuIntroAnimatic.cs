// The start: SceneMenuIntroAnimatic: the intro animatic (MenuIntroAnimatic) shown between the join screen and the first match:
// its slides in turn, each faded in, held (or skipped with Action) and faded out, then SceneGame.
using UnityEngine;

public static class SceneMenuIntroAnimatic
{
    public const string NAME = "SceneMenuIntroAnimatic";

    public static void Build_()
    {
        GameObject camera = Build.CameraMenu();

        GameObject root = Build.Root("MenuIntroAnimatic");
        MenuIntroAnimatic animatic = Build.Add<MenuIntroAnimatic>(root);
        MenuStateMachine states = Build.Add<MenuStateMachine>(root);

        string[] captions = { "Long ago, the gods made a game of mortals.", "Each sent its monsters into the dungeon.", "One hero must slay the boss below." };
        GameObject[] slides = new GameObject[captions.Length];
        for (int i = 0; i < slides.Length; ++i)
        {
            slides[i] = Build.Child(root, "Slide" + (i + 1), 0, 0, false);
            Build.Sprite(Build.Child(slides[i], "Image", 0, 20));
            Build.GuiText(Build.Child(slides[i], "Caption", 0, -50), captions[i]);
        }
        Build.Set(animatic, "m_slides", new System.Collections.Generic.List<GameObject>(slides));

        GameObject fade = Build.Child(root, "Fade", 0, 0, false);
        exSprite fadeSprite = Build.Sprite(fade);
        fadeSprite.color = Color.black;
        Build.Set(animatic, "m_fadeSprite", fadeSprite);

        // A short first state, so that MenuIntroAnimatic has set its delegates before SlideIntro is entered; SlideIntro and
        // SlideOutro time themselves; a slide holds for its time or until Action.
        Build.State(states, "Start").m_transitionOnTime = 0.1f;
        Build.State(states, "SlideIntro");
        MenuState slide = Build.State(states, "Slide");
        slide.m_transitionOnTime = 3.0f;
        slide.m_transitionOnInput = true;
        Build.State(states, "SlideOutro");
        Build.State(states, "Finished");

        Build.Activate(camera);
        Build.Activate(root);
    }
}
