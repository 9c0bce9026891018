/*
 * Builds the scenes a console run needs in code and turns the game's state into text. Program
 * calls Register before Engine.Start, so each builder is already filed under its scene name when
 * that scene is loaded. The builders create GameObjects and wire their components, filling many
 * clip and transform fields by reflection from the field names. Settle pumps Engine.Frame until
 * DOTween and scene loads are quiet. Show then reads the active scene: level buttons found by name
 * in Menu, and in Game the score text and Main's private world, drawn as a grid of LevelBase
 * letters by Letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The engine's part: builds the three scenes in code as the scripts look them up, runs frames until
/// the animations have settled, and prints what the active scene shows. Every model, effect and
/// sound is a blank placeholder named after the field it fills.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each builder is filed under the name that scene loads pass, such as the "Menu" that
    /// PreGame.Start falls back to when no last scene is saved.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("PreGame", BuildPreGame);
        Engine.RegisterScene("Menu", BuildMenu);
        Engine.RegisterScene("Game", BuildGame);
    }

    /// <summary>Runs frames until no tween plays and no scene load waits, for a few frames in a row.</summary>
    public static void Settle()
    {
        // The loop ends after three quiet frames in a row, on Engine.Quit, or after at most 36000
        // frames, so a tween that never ends cannot hang a command.
        for (int frame = 0, quiet = 0; frame < 60 * 600 && quiet < 3 && !Engine.Quit; frame++)
        {
            Engine.Frame();
            // Any playing tween or waiting load resets the count, so a tween started from
            // another's OnComplete keeps the loop going. For example, if the last tween ends in
            // frame 10, frames 10, 11 and 12 count 1, 2 and 3, and the loop stops.
            quiet = DOTween.TotalPlayingTweens() == 0 && !Engine.SceneLoadPending ? quiet + 1 : 0;
        }
    }

    private static void BuildPreGame()
    {
        Make("PreGame").AddComponent<PreGame>();
        Make("GameManager").AddComponent<GameManager>();
        var sounds = Make("Sounds").AddComponent<Sounds>();
        // Effects and music get separate sources, so FadeMusic and PlayMusic change the music
        // volume without touching the effects.
        sounds.fxSource = sounds.gameObject.AddComponent<AudioSource>();
        sounds.musicSource = sounds.gameObject.AddComponent<AudioSource>();
        // Every public AudioClip field of Sounds gets a blank clip named after the field, so no
        // clip field is left null.
        foreach (var field in typeof(Sounds).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
        {
            field.SetValue(sounds, new AudioClip(field.Name));
        }
        var transition = Make("Transition").AddComponent<Transition>();
        transition.wipe = Make("wipe", transition.transform).transform;
        transition.goldEffect = Make("goldEffect", transition.transform).transform;
        Make("Achievements").AddComponent<Achievements>();
        Make("AdmobInterstitial").AddComponent<AdmobInterstitial>();
        Make("Inapp").AddComponent<Inapp>();
        Make("PlayGamesSaveGame").AddComponent<PlayGamesSaveGame>();
        Make("LevelUpCounter").AddComponent<LevelUpCounter>();
        Make("SignIn").AddComponent<SignIn>();
    }

    private static void BuildMenu()
    {
        Make("EventSystem").AddComponent<EventSystem>();
        var canvas = Make("Canvas", null, true);
        canvas.AddComponent<Canvas>();
        var menu = canvas.AddComponent<Menu>();
        // Level buttons are laid out 20 apart in both directions, starting at y 300.
        menu.hSpace = menu.vSpace = 20;
        menu.buttonStartY = 300;
        menu.unavailableBtn = LevelButton("unavailableBtn");
        menu.availableBtn = LevelButton("availableBtn");
        menu.silverBtn = LevelButton("silverBtn");
        menu.goldBtn = LevelButton("goldBtn");
        menu.panel = (RectTransform)Engine.Prefab(Make("panel", null, true)).transform;
        var packNumber = Make("packNumber", null, true);
        Make("Text", packNumber.transform).AddComponent<Text>();
        menu.packNumber = (RectTransform)Engine.Prefab(packNumber).transform;
        menu.openPack = Effect("openPack");

        Button("Next", canvas, menu.OnNextClicked);
        Button("Previous", canvas, menu.OnPreviousClicked);
        Button("Options", canvas, menu.OnOptionsClicked);
        Button("Leaderboard", canvas, menu.OnGameCenterClicked);
        // The Mute toggle is given no listener here.
        Make("Mute", canvas.transform, true).AddComponent<Toggle>();

        var info = Make("MenuInfoPanel", canvas.transform, true).AddComponent<MenuInfoPanel>();
        Button("StudioLink", info.gameObject, info.OnPriletoLinkClicked);
        Button("TwitterLink", info.gameObject, info.OnTwitterLinkClicked);
        Button("ProblemsLink", info.gameObject, info.On99Clicked);
        // These three buttons start with no listener, because the component whose OnClick they
        // call is added to the button's own object first and then wired on the next line.
        var priletoLink = Button("PriletoLink", info.gameObject, null);
        priletoLink.onClick.AddListener(priletoLink.gameObject.AddComponent<PriletoLink>().OnClick);
        var getApple = Button("GetApple", info.gameObject, null);
        getApple.onClick.AddListener(getApple.gameObject.AddComponent<GetApple>().OnClick);
        var getAndroid = Button("GetAndroid", info.gameObject, null);
        getAndroid.onClick.AddListener(getAndroid.gameObject.AddComponent<GetAndroid>().OnClick);

        var optionsCanvas = Make("CanvasOptions", null, true);
        // The options canvas starts with its Canvas disabled.
        optionsCanvas.AddComponent<Canvas>().enabled = false;
        var options = optionsCanvas.AddComponent<Options>();
        Button("RemoveAds", optionsCanvas, options.OnNoAdsClicked);
        Button("AchievementsBtn", optionsCanvas, options.OnAchievementsClicked);
        Button("Close", optionsCanvas, options.OnCloseClicked);
    }

    private static void BuildGame()
    {
        Make("EventSystem").AddComponent<EventSystem>();
        Make("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 10, -6);

        var builder = Make("LevelBuilder").AddComponent<LevelBuilder>();
        // Every public Transform field of LevelBuilder gets a placeholder named after the field.
        foreach (var field in typeof(LevelBuilder).GetFields().Where(f => f.FieldType == typeof(Transform)))
        {
            field.SetValue(builder, Placeholder(field.Name));
        }
        // This has to follow the loop, since builder.hero is only set there.
        Make("Animator", builder.hero).AddComponent<Animator>();

        var main = Make("Main").AddComponent<Main>();
        foreach (var field in typeof(Main).GetFields().Where(f => f.FieldType == typeof(Transform)))
        {
            // Only tutorial is a plain placeholder; each other Transform field of Main becomes an
            // effect that clears itself once played.
            field.SetValue(main, field.Name == "tutorial" ? Placeholder(field.Name) : Effect(field.Name));
        }
        // The big shake lasts 0.4 with strength 0.3 and vibrato 20, and the small shake lasts 0.2
        // with strength 0.1 and vibrato 10.
        main.bigShakeDuration = 0.4f;
        main.bigShakeStrength = new Vector3(0.3f, 0.3f, 0);
        main.bigShakeVibrato = 20;
        main.smallShakeDuration = 0.2f;
        main.smallShakeStrength = new Vector3(0.1f, 0.1f, 0);
        main.smallShakeVibrato = 10;

        var canvas = Make("Canvas", null, true);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<InGameUi>();
        Button("DuckRollBtn", canvas, null);
        Button("MenuBtn", canvas, main.OnGoToMenuClicked);
        Button("RestartBtn", canvas, main.OnResetClicked);
        Button("NextBtn", canvas, main.OnSkipLevelClicked);
        // NextBtn and NextBtnFree both call the same skip handler.
        Button("NextBtnFree", canvas, main.OnSkipLevelClicked);
        Button("RewindBtn", canvas, main.OnRewindClicked);
        var mute = Make("Mute", canvas.transform, true);
        var muteBtn = mute.AddComponent<MuteBtn>();
        // The toggle's new value is dropped; MuteBtn.OnToggle is called on every change.
        mute.AddComponent<Toggle>().onValueChanged.AddListener(isOn => muteBtn.OnToggle());
        var score = Button("Score", canvas, main.OnScoreClick);
        score.gameObject.AddComponent<Score>();
        // Score writes "steps / gold" into this Text child, and Show reads it back from here.
        Make("Text", score.transform, true).AddComponent<Text>();
        var plugPanel = Make("PlugPanel", canvas.transform, true).AddComponent<PlugPanel>();
        Button("PlugClose", plugPanel.gameObject, plugPanel.OnClose);
        var levelNumber = Make("LevelNumber", canvas.transform, true);
        levelNumber.AddComponent<Animator>();
        Make("Text", levelNumber.transform, true).AddComponent<Text>();
    }

    /// <summary>The active scene and what it shows.</summary>
    public static string Show()
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        var lines = new List<string> { "[" + scene + "]" };
        if (scene == "Menu")
        {
            var marks = new Dictionary<string, char> { { "goldBtn", 'G' }, { "silverBtn", 'S' }, { "availableBtn", 'o' } };
            foreach (var packId in GameManager.Instance.GetPackIds())
            {
                // Slots 0 to 31 are looked up as objects named packId_n. A missing slot prints a
                // space. Otherwise the name of the first Text below the button tells which prefab
                // it was cloned from: G for gold, S for silver, o for available, and '.' for any
                // other. For example, a pack whose first level is gold, second available and third
                // unavailable gives "Go." followed by 29 spaces.
                var row = Enumerable.Range(0, 32).Select(n => GameObject.Find(packId + "_" + n)).Select(b => b == null ? ' ' : marks.TryGetValue(b.GetComponentInChildren<Text>().name, out var mark) ? mark : '.');
                lines.Add(packId + " " + new string(row.ToArray()));
            }
        }
        var main = GameObject.Find("Main");
        // The Main check keeps the grid out of any frame where Game is active but Main cannot be
        // found.
        if (scene == "Game" && main != null)
        {
            lines.Add("Score " + GameObject.Find("Score").GetComponentInChildren<Text>().text);
            if (Sounds.Instance.fxSource.mute) lines.Add("Sound off");
            // The world list is read from Main's private instance field by reflection; if no field
            // named world exists, GetField gives null and GetValue throws.
            var world = (List<LevelObject>)typeof(Main).GetField("world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main.GetComponent<Main>());
            // Positions are cast to int, so the grid spans the whole-number range from the
            // smallest to the largest x and y.
            var xs = world.Select(o => (int)o.Position2D.x).ToList();
            var ys = world.Select(o => (int)o.Position2D.y).ToList();
            // Rows run from the smallest y up, so the first printed row is the lowest y, and each
            // row has one letter per x.
            for (var y = ys.Min(); y <= ys.Max(); y++)
            {
                lines.Add(new string(Enumerable.Range(xs.Min(), xs.Max() - xs.Min() + 1).Select(x => Letter(Queries.FindByPosition(new Vector2(x, y), world))).ToArray()));
            }
        }
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// What stands highest on a tile, in LevelBase's alphabet: upper case for the pit layer. Goals,
    /// teleports and elevators sit one layer below what they carry, so they count one layer up.
    /// </summary>
    private static char Letter(List<LevelObject> onTile)
    {
        // The top object is the one on the highest layer, ignoring Nothing and Pit, and among
        // equal layers one that can occupy wins. If there is none, a Pit is taken, and failing
        // that any object, such as a Nothing.
        var top = onTile.Where(o => o.Type != LevelObjectType.Nothing && o.Type != LevelObjectType.Pit).OrderByDescending(Queries.GetLayer).ThenByDescending(o => o.CanOccupy()).FirstOrDefault()
            ?? onTile.FirstOrDefault(o => o.Type == LevelObjectType.Pit) ?? onTile.FirstOrDefault();
        if (top == null) return ' ';
        var raised = top.Type == LevelObjectType.Goal || top.Type == LevelObjectType.Teleport || top.Type == LevelObjectType.Elevator;
        // Example: a goal in the pit sits at layer -2 and counts as -1, so below is true; a goal
        // on the ground sits at -1 and counts as 0, so below is false.
        var below = Queries.GetLayer(top) + (raised ? 1 : 0) < 0;
        // Every public static field of LevelBase is cast to MapTile, so any field of another type
        // would make this cast throw.
        var tiles = typeof(LevelBase).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => ((MapTile)f.GetValue(null)).type == top.Type).ToList();
        // The letter is the first character of the matching field's name. A field whose below flag
        // matches is preferred; otherwise the first field of that type is used.
        return (tiles.FirstOrDefault(f => ((MapTile)f.GetValue(null)).below == below) ?? tiles.First()).Name[0];
    }

    private static GameObject Make(string name, Transform parent = null, bool rect = false)
    {
        var gameObject = new GameObject(name);
        if (rect)
        {
            // Adding a RectTransform replaces the object's Transform, which is why later casts of
            // .transform to RectTransform succeed.
            gameObject.AddComponent<RectTransform>().rect = new Rect(0, 0, 100, 100);
        }
        gameObject.transform.SetParent(parent);
        return gameObject;
    }

    private static Button Button(string name, GameObject parent, UnityAction onClick)
    {
        // With a null onClick the button is created with no listener.
        var button = Make(name, parent.transform, true).AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    private static RectTransform LevelButton(string name)
    {
        var button = Make(name, null, true);
        button.AddComponent<Button>();
        // The Text child carries the prefab's own name, which Show later uses to tell the button
        // kinds apart.
        Make(name, button.transform).AddComponent<Text>();
        return (RectTransform)Engine.Prefab(button).transform;
    }

    private static Transform Placeholder(string name)
    {
        return Engine.Prefab(Make(name)).transform;
    }

    /// <summary>An effect clears itself once its particle system has played.</summary>
    private static Transform Effect(string name)
    {
        // The effect is made as a template through Engine.Prefab; the particle system and the
        // self-destroying component travel with it.
        var effect = Make(name);
        effect.AddComponent<ParticleSystem>();
        effect.AddComponent<DestroyOneShotParticleSystem>();
        return Engine.Prefab(effect).transform;
    }
}
