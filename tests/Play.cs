using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the start joins it: its scene registration, the engine stand-in's frames, and the
/// keys and clicks a player gives. Each test gets a fresh engine and its own save folder.
/// </summary>
public class Play : IDisposable
{
    public readonly StringWriter Log = new StringWriter();
    private readonly string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());

    public Play()
    {
        Application.persistentDataPath = folder;
        PlayGamesPlatform.Instance.SavedGame.Files.Clear();
        Scenes.Register();
        Start();
    }

    /// <summary>A fresh start of the program, over the same save folder.</summary>
    public void Start()
    {
        Engine.Reset();
        DOTween.Clear();
        TouchKit.removeAllGestureRecognizers();
        SceneShare.packId = String.Empty;
        SceneShare.level = 0;
        Engine.Out = Log;
        Engine.Start("PreGame");
        Scenes.Settle();
    }

    public string Scene { get { return SceneManager.GetActiveScene().name; } }

    public string SaveFile { get { return Path.Combine(folder, "ducksave.dat"); } }

    public void Key(KeyCode key)
    {
        Engine.Key(key);
        Scenes.Settle();
    }

    public void Keys(params KeyCode[] keys)
    {
        foreach (var key in keys) Key(key);
    }

    public bool Click(string name)
    {
        var clicked = Engine.Click(name);
        Scenes.Settle();
        return clicked;
    }

    /// <summary>Opens a level the way the menu does: through SceneShare and a load of "Game".</summary>
    public void Open(string packId, int level)
    {
        SceneShare.packId = packId;
        SceneShare.level = level;
        SceneManager.LoadScene("Game");
        Scenes.Settle();
    }

    public Main Main { get { return GameObject.Find("Main").GetComponent<Main>(); } }

    public List<LevelObject> World
    {
        get { return (List<LevelObject>)typeof(Main).GetField("world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main); }
    }

    /// <summary>The letter shown on a tile, counted from the top left of the printed board.</summary>
    public char At(int col, int row)
    {
        return Scenes.Show().Split(Environment.NewLine).Skip(2).ElementAt(row)[col];
    }

    public string Score { get { return GameObject.Find("Score").GetComponentInChildren<UnityEngine.UI.Text>().text; } }

    /// <summary>Behaviours and tween callbacks log their exceptions and go on; a test fails on any.</summary>
    public void Dispose()
    {
        Assert.DoesNotContain("Exception", Log.ToString());
        Engine.Reset();
        DOTween.Clear();
        Engine.Out = Console.Out;
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}
