// The start: `dotnet run --project start -- [--keys FILE] [--frames N] [--seed N] [--data DIR] [--screen N] [--development]`.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        string keys = null;
        int frames = 36000;
        int seed = 1;
        string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
        int screen = 0;
        bool development = false;
        for (int i = 0; i < args.Length; ++i)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--keys": keys = value; ++i; break;
                case "--frames": frames = int.Parse(value); ++i; break;
                case "--seed": seed = int.Parse(value); ++i; break;
                case "--data": data = value; ++i; break;
                case "--screen": screen = int.Parse(value); ++i; break;
                case "--development": development = true; break;
                default:
                    Console.Error.WriteLine("usage: start [--keys FILE] [--frames N] [--seed N] [--data DIR] [--screen N] [--development]");
                    return 2;
            }
        }

        Dictionary<int, List<KeyValuePair<KeyCode, int>>> presses = keys != null ? ReadKeys(keys) : new Dictionary<int, List<KeyValuePair<KeyCode, int>>>();

        GameStart.Boot(data, seed);
        Engine.DevelopmentBuild = development;
        // After Boot: its engine reset clears the handlers; scene 0 loads on the first frame.
        SceneManager.sceneLoaded += (scene, mode) => Engine.Out.WriteLine("== scene " + scene.name + " ==");

        // A press at frame F is handed to the engine at the end of frame F-1, so it is held from frame F.
        int frame = 0;
        Press(presses, 0);
        while (frame < frames && !Engine.QuitRequested)
        {
            Engine.Step();
            ++frame;
            if (screen > 0 && frame % screen == 0)
            {
                Engine.Out.Write(TextScreen.Render());
            }
            Press(presses, frame);
        }
        return 0;
    }

    static void Press(Dictionary<int, List<KeyValuePair<KeyCode, int>>> presses, int frame)
    {
        List<KeyValuePair<KeyCode, int>> list;
        if (presses.TryGetValue(frame, out list))
        {
            foreach (KeyValuePair<KeyCode, int> press in list)
            {
                Engine.PressKey(press.Key, press.Value);
            }
        }
    }

    // One line a press: FRAME KEY [FRAMES_HELD]; '#' starts a comment.
    static Dictionary<int, List<KeyValuePair<KeyCode, int>>> ReadKeys(string file)
    {
        Dictionary<int, List<KeyValuePair<KeyCode, int>>> presses = new Dictionary<int, List<KeyValuePair<KeyCode, int>>>();
        int number = 0;
        foreach (string raw in File.ReadAllLines(file))
        {
            ++number;
            string line = raw;
            int hash = line.IndexOf('#');
            if (hash >= 0)
            {
                line = line.Substring(0, hash);
            }
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            int frame;
            KeyCode key;
            int held = 1;
            if (parts.Length > 3 || !int.TryParse(parts[0], out frame) || parts.Length < 2 || !Enum.TryParse(parts[1], out key) || (parts.Length == 3 && !int.TryParse(parts[2], out held)))
            {
                throw new FormatException(file + ":" + number + ": expected FRAME KEY [FRAMES_HELD]: " + raw);
            }
            // PressKey holds the key from the next frame on, so it is handed over one frame early.
            int at = Math.Max(0, frame - 1);
            if (!presses.ContainsKey(at))
            {
                presses[at] = new List<KeyValuePair<KeyCode, int>>();
            }
            presses[at].Add(new KeyValuePair<KeyCode, int>(key, held));
        }
        return presses;
    }
}
