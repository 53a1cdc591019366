/*
 * Saves data in one run and loads it back in the next. Each run resets the engine, points it at
 * the same temporary folder, and builds the users, save and bot systems. Saving and loading finish
 * only as Engine.Step advances frames.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests
{
    // One run: the systems that saving needs, the primary user loaded from the data folder.
    private static SystemBot StartRun(string dataDir, out SystemSave save)
    {
        Engine.Reset();
        Engine.DataPath = dataDir;
        GameObject systems = new GameObject("Systems");
        SystemUsers users = systems.AddComponent<SystemUsers>();
        save = systems.AddComponent<SystemSave>();
        SystemBot bot = systems.AddComponent<SystemBot>();
        UserData user = users.AddUser(eController.Keyboard1);
        user.SetPrimaryUser(true);
        save.Load(user);
        // Load only starts the work, so frames are stepped until it ends before the bot is used.
        StepWhileProcessing(save);
        return bot;
    }

    private static void StepWhileProcessing(SystemSave save)
    {
        // The 60-step cap stops a stuck save from hanging the test; the assert then fails it.
        for (int i = 0; i < 60 && save.IsProcessing(); ++i)
        {
            Engine.Step();
        }
        Assert.False(save.IsProcessing());
    }

    [Fact]
    public void WhatOneRunSavesTheNextRunLoads()
    {
        string dir = Path.Combine(Path.GetTempPath(), "save-test-" + System.Guid.NewGuid());
        SystemSave save;
        SystemBot bot = StartRun(dir, out save);
        Assert.Equal(SystemBot.eDifficulty.Normal, bot.IncrementDifficulty());
        save.SaveAllUsers();
        StepWhileProcessing(save);

        bot = StartRun(dir, out save);
        // Hard, not Normal, proves the first run's raise was saved and then loaded.
        Assert.Equal(SystemBot.eDifficulty.Hard, bot.IncrementDifficulty());
        Directory.Delete(dir, true);
    }
}
