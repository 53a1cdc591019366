using System;
using System.IO;
using System.Reflection;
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
        ResetStatics();
        GameStart.Boot(DataDir, seed);
    }

    // A boot starts as a new process would: the game's static fields as they were before the first boot, and what the arrays
    // and the game's own objects they hold had in them then (readonly ones too, such as a bot's MinMaxRange timer that Randomise changes).
    private static System.Collections.Generic.List<(FieldInfo, object, object)> s_statics;

    private static void ResetStatics()
    {
        if (s_statics == null)
        {
            s_statics = new System.Collections.Generic.List<(FieldInfo, object, object)>();
            foreach (Type type in typeof(SystemMain).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral)
                    {
                        object value = field.GetValue(null);
                        s_statics.Add((field, field.IsInitOnly ? value : Copy(value), Contents(value)));
                    }
                }
            }
            return;
        }
        foreach ((FieldInfo field, object value, object contents) in s_statics)
        {
            Restore(value, contents);
            if (!field.IsInitOnly)
            {
                field.SetValue(null, Copy(value));
            }
        }
    }

    // What an array or an object of the game's own classes holds, kept aside (other values are restored by the field alone).
    private static object Contents(object value)
    {
        if (value is Array array)
        {
            return array.Clone();
        }
        if (value != null && value.GetType().Assembly == typeof(SystemMain).Assembly && value.GetType().IsClass && !(value is UnityEngine.Object))
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
        }
        return null;
    }

    private static void Restore(object value, object contents)
    {
        if (contents is Array array)
        {
            Array.Copy(array, (Array)value, array.Length);
        }
        else if (contents != null)
        {
            for (Type type = value.GetType(); type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(value, field.GetValue(contents));
                }
            }
        }
    }

    // Collections are copied, so what one run adds to them is not there in the next.
    private static object Copy(object value)
    {
        if (value is System.Collections.ICollection && !(value is Array))
        {
            return Activator.CreateInstance(value.GetType(), value);
        }
        return value;
    }

    // What the join screen does when it finishes with four bots on Easy: the players confirmed, the match started.
    public static void StartFourBotMatch()
    {
        Singleton<SystemBot>.Get.SetDifficulty(SystemBot.eDifficulty.Easy);
        for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
        {
            Singleton<SystemBot>.Get.IncrementNumBots();
            Singleton<SystemPlayers>.Get.AssignBot(i);
        }
        Singleton<SystemPlayers>.Get.OnPlayersConfirmed();
        SystemMain.StartNewGame();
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
