using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the game with the player's own scenes and loop, in a temporary data folder, and checks
/// that no script threw.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string m_data = Directory.CreateTempSubdirectory("game-tests").FullName;

    protected void Boot(int joysticks = 2, string fastStart = null)
    {
        // A new player process starts with these statics as they are declared.
        PageGame.instance = null;
        PageControls.instance = null;
        typeof(Game).GetField("m_showHelp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        typeof(DebugMenu).GetField("m_active", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ((Dictionary<string, bool>)typeof(DebugMenu).GetField("m_groups", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Config.DevMode = false;
        WaveGenerator.m_enabled = true;
        WaveGenerator.m_forcedLevel = 0.0f;
        Host.Boot(m_data, joysticks, fastStart);
        UnityEngine.Random.InitState(7);
    }

    protected static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Host.Run(command);
        }
    }

    protected static string[] OpenPages()
    {
        return UnityEngine.Object.FindObjectsOfType<PageBase>().Where(p => p.IsOpen()).Select(p => p.name).ToArray();
    }

    protected static Game Game
    {
        get { return Game.instance; }
    }

    /// <summary>
    /// From the start through the intro to the main menu.
    /// </summary>
    protected void ToMenu()
    {
        Boot();
        Run("wait 330");
        Assert.Equal(new[] { "PageMain" }, OpenPages());
    }

    /// <summary>
    /// From the menu into the first level, past the help page, with the first pad's player joined.
    /// </summary>
    protected Player ToLevel()
    {
        ToMenu();
        Run("press J1ButtonA", "wait 200", "press J1ButtonA", "wait 100", "press J1ButtonA", "wait 120");
        Assert.Equal(new[] { "PageGame" }, OpenPages());
        return Game.GetPlayer(0);
    }

    public void Dispose()
    {
        Exception[] thrown = PlayerLoop.Exceptions.ToArray();
        PlayerLoop.Reset();
        Time.timeScale = 1.0f;
        Directory.Delete(m_data, true);
        Assert.Empty(thrown);
    }
}
