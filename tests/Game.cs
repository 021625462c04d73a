using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Drives the real scenes as the player does: TitleScene first, frames of 1/60 s, clicks by path.</summary>
static class Game
{
    public static void Start(bool keepSave = false)
    {
        Engine.Reset();
        if (!keepSave && File.Exists(SaveManager.GetFilepath())) File.Delete(SaveManager.GetFilepath());
        SceneManager.LoadScene("TitleScene");
        Frames(2);
    }

    /// <summary>A new game from the title: LoadButton with no save file, then the menu.</summary>
    public static void NewGame()
    {
        Start();
        Click("Canvas/LoadButton");
        WaitFor("MenuScene");
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Step(1f / 60);
    }

    /// <summary>Runs frames until the condition holds (at most 10 s of game time and of real time, for the network), and asserts it.</summary>
    public static void Until(Func<bool> condition)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; (i < 600 || clock.ElapsedMilliseconds < 10000) && !condition(); i++)
        {
            Frames(1);
            if (i >= 600) System.Threading.Thread.Sleep(2);
        }
        Assert.True(condition());
    }

    public static void Seconds(float seconds) => Frames((int)(seconds * 60));

    public static GameObject Find(string path) => Engine.FindPath(path) ?? throw new ArgumentException("no object " + path);

    public static void Click(string path, bool right = false)
    {
        Assert.True(Pointer.Click(Find(path), right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left), "nothing takes a click at " + path);
        Frames(1);
    }

    /// <summary>Runs frames until the scene is loaded and its fade has opened (at most 10 s).</summary>
    public static void WaitFor(string scene)
    {
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != scene; i++) Frames(1);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Seconds(0.5f);
    }
}
