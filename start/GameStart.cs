// The start: builds the game as the engine and its scenes would (data folder, seed, scene builders, scene 0), for Program and for tests.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameStart
{
    // Resets the engine, sets the data folder and the seed, registers every scene builder and loads scene 0.
    public static void Boot(string dataDir, int seed)
    {
        Engine.Reset();
        System.IO.Directory.CreateDirectory(dataDir);
        Engine.DataPath = dataDir;
        Engine.SetSeed(seed);
        RegisterScenes();
        SceneManager.LoadScene(0);
    }

    // Build index = registration order; the first scene is index 0.
    public static void RegisterScenes()
    {
        Engine.RegisterScene(SceneSplash.NAME, SceneSplash.Build_);
        Engine.RegisterScene(SceneMenuMain.NAME, SceneMenuMain.Build_);
        Engine.RegisterScene(SceneMenuIntroAnimatic.NAME, SceneMenuIntroAnimatic.Build_);
        SceneMenuEnd.Register();
        MatchContent.RegisterScenes();
    }

    // Steps up to frames frames, stopping at Application.Quit; returns the frames run.
    public static int Step(int frames)
    {
        return Engine.Run(frames);
    }

    public static void Press(KeyCode key, int frames = 1)
    {
        Engine.PressKey(key, frames);
    }

    public static string Screen()
    {
        return TextScreen.Render();
    }
}
