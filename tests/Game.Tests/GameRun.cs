using System.IO;
using UnityEngine;

// Runs the game the way the start does: boots scene 0 with a fresh data folder, steps frames, presses keys,
// and keeps what the game printed.
public static class GameRun
{
    public static StringWriter Log;
    public static string DataDir;

    public static void Boot(string dataDir = null, int seed = 1)
    {
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid());
        Log = new StringWriter();
        Engine.Out = Log;
        GameStart.Boot(DataDir, seed);
    }

    public static void Frames(int frames)
    {
        GameStart.Step(frames);
    }

    // Presses a key, then runs the frames that follow it.
    public static void Press(KeyCode key, int framesAfter = 30, int held = 1)
    {
        GameStart.Press(key, held);
        GameStart.Step(framesAfter);
    }

    public static string Screen()
    {
        return GameStart.Screen();
    }
}
