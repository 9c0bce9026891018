using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job, each through the game as the start joins it.</summary>
public class JobTests
{
    /// <summary>
    /// Four moves right that finish ori_0, the Move1 level: tests below see it saved Gold and
    /// DontOpen loaded next.
    /// </summary>
    private static readonly KeyCode[] SolveMove1 = { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow };
    private static readonly KeyCode[] SolveDontOpen = { KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.RightArrow };

    [Fact]
    public void StartOpensMenuOnNewSaveAndReopensLastLevelLater()
    {
        using var play = new Play();
        Assert.Equal("Menu", play.Scene);

        // Finishing ori_0 loads the next level; a second Start over the same save is expected to
        // reopen that level, not the menu.
        play.Click("ori_0");
        play.Keys(SolveMove1);
        play.Start();

        Assert.Equal("Game", play.Scene);
        // The log ends with this load, and the step count shows 0 again.
        Assert.EndsWith("Load DontOpen" + Environment.NewLine, play.Log.ToString());
        Assert.Equal("0 / 45", play.Score);
    }

    [Fact]
    public void MenuShowsEveryPackAndSlides()
    {
        using var play = new Play();

        // A header, then per pack its id and one character per level, 32 each, with only ori's
        // first level printed as 'o' on a new save.
        var lines = Scenes.Show().Split(Environment.NewLine);
        Assert.Equal(new[] { "[Menu]", "ori o" + new string('.', 31), "sec " + new string('.', 32), "tri " + new string('.', 32), "fur " + new string('.', 32) }, lines);
        Assert.Null(GameObject.Find("Previous"));

        // Next moves the panels 1920 to the left and brings in Previous, which then undoes it.
        Assert.True(play.Click("Next"));
        Assert.Equal(-1920, GameObject.Find("ori_panel").transform.position.x);
        Assert.NotNull(GameObject.Find("Previous"));

        Assert.True(play.Click("Previous"));
        Assert.Equal(0, GameObject.Find("ori_panel").transform.position.x);
    }

    [Fact]
    public void ChoosingALevelLoadsItAndAnUnavailableOneDoesNothing()
    {
        using var play = new Play();

        play.Click("ori_1");
        Assert.Equal("Menu", play.Scene);

        play.Click("ori_0");
        Assert.Equal("Game", play.Scene);
        Assert.Contains("Load Move1", play.Log.ToString());
        // ori_0's scene holds the tutorial clone and DuckRollBtn but no MenuBtn.
        Assert.NotNull(GameObject.Find("tutorial(Clone)"));
        Assert.NotNull(GameObject.Find("DuckRollBtn"));
        Assert.Null(GameObject.Find("MenuBtn"));
    }

    [Fact]
    public void ArrowKeyAndSwipeRollTheHeroOneTileAndCountAStep()
    {
        using var play = new Play();
        play.Click("ori_0");
        // At(col, row) reads the printed board, where the hero is 'x'; each move shifts it one
        // tile and adds a step.
        Assert.Equal('x', play.At(2, 3));

        play.Key(KeyCode.RightArrow);
        Assert.Equal('x', play.At(3, 3));
        Assert.Equal("1 / 4", play.Score);

        // The swipe goes through TouchKit rather than Play, so the test settles the scenes itself.
        TouchKit.Swipe(TKSwipeDirection.Down);
        Scenes.Settle();
        Assert.Equal('x', play.At(3, 4));
        Assert.Equal("2 / 4", play.Score);
    }

    [Fact]
    public void CompletingSavesGoldWithinTheGoldCountAndSilverPastIt()
    {
        using var play = new Play();
        play.Click("ori_0");
        play.Keys(SolveMove1);
        Assert.Equal(LevelCompletion.Gold, GameManager.Instance.GetLevelCompletion("ori", 0));
        Assert.EndsWith("Load DontOpen" + Environment.NewLine, play.Log.ToString());

        // Two extra steps before the same four keys push ori 3 past its gold count, so it's saved
        // Silver and still opens ori 4.
        play.Open("ori", 3);
        play.Keys(KeyCode.UpArrow, KeyCode.DownArrow);
        play.Keys(SolveMove1);
        Assert.Equal(LevelCompletion.Silver, GameManager.Instance.GetLevelCompletion("ori", 3));
        Assert.Equal(LevelAvailability.Available, GameManager.Instance.GetLevelAvailability("ori", 4));
    }

    [Fact]
    public void TheLastLevelOfAPackLeadsBackToTheMenu()
    {
        using var play = new Play();
        // Finishing a pack's last level returns to the menu, panels slid to where Next puts them,
        // and opens sec 0.
        play.Open("ori", 31);
        play.Keys(SolveDontOpen);

        Assert.Equal("Menu", play.Scene);
        Assert.Equal(-1920, GameObject.Find("ori_panel").transform.position.x);
        Assert.Equal(LevelAvailability.Available, GameManager.Instance.GetLevelAvailability("sec", 0));
    }

    [Fact]
    public void UndoPutsBackTheMoveWithAllItSetOff()
    {
        using var play = new Play();
        play.Open("fur", 0);
        var before = Scenes.Show();

        // In fur 0 one move also turns (6,2) into 'B'; comparing the whole board checks that Z and
        // RewindBtn each restore everything.
        play.Key(KeyCode.RightArrow);
        Assert.Equal('B', play.At(6, 2));
        play.Key(KeyCode.Z);
        Assert.Equal(before, Scenes.Show());

        play.Key(KeyCode.RightArrow);
        Assert.True(play.Click("RewindBtn"));
        Assert.Equal(before, Scenes.Show());
    }

    [Fact]
    public void ResetReloadsTheLevelAtNoSteps()
    {
        using var play = new Play();
        play.Open("ori", 1);
        var before = Scenes.Show();

        // R and RestartBtn each bring back the board exactly as printed on load.
        play.Keys(KeyCode.DownArrow, KeyCode.DownArrow);
        play.Key(KeyCode.R);
        Assert.Equal(before, Scenes.Show());

        play.Key(KeyCode.DownArrow);
        Assert.True(play.Click("RestartBtn"));
        Assert.Equal(before, Scenes.Show());
    }

    [Fact]
    public void SkipSavesSkippedAndOpensTheNextLevel()
    {
        using var play = new Play();
        play.Open("ori", 1);

        // Skipping ori 1 saves Skipped and loads ori 2, DoorTurial.
        Assert.True(play.Click("NextBtn"));

        Assert.Equal(LevelCompletion.Skipped, GameManager.Instance.GetLevelCompletion("ori", 1));
        Assert.EndsWith("Load DoorTurial" + Environment.NewLine, play.Log.ToString());

        // On a mobile platform this click saves no skip for ori 2 and leaves 'wipe' at scale 1,
        // while a key move still adds a step.
        Application.isMobilePlatform = true;
        Assert.True(play.Click("NextBtn"));
        Assert.Equal(LevelCompletion.NotCompleted, GameManager.Instance.GetLevelCompletion("ori", 2));
        Assert.Equal(1, GameObject.Find("wipe").transform.localScale.x);
        play.Key(KeyCode.DownArrow);
        Assert.Equal("1 / 45", play.Score);
    }

    [Fact]
    public void MuteIsSavedAndAppliedAtTheNextStart()
    {
        using var play = new Play();
        play.Click("ori_0");

        // M mutes and saves; after a new Start the saved value reaches the music source and the
        // Mute toggle shows off.
        play.Key(KeyCode.M);
        Assert.True(GameManager.Instance.GetMute());
        play.Start();
        Assert.True(Sounds.Instance.musicSource.mute);
        Assert.False(GameObject.Find("Mute").GetComponent<Toggle>().isOn);

        Assert.True(play.Click("Mute"));
        Assert.False(GameManager.Instance.GetMute());
        Assert.False(Sounds.Instance.fxSource.mute);
    }

    [Fact]
    public void EscapeAndMenuButtonGoBackToTheMenu()
    {
        using var play = new Play();
        play.Click("ori_0");
        play.Key(KeyCode.Escape);
        Assert.Equal("Menu", play.Scene);

        // ori 1 is opened for the button since ori_0 has no MenuBtn.
        play.Open("ori", 1);
        Assert.True(play.Click("MenuBtn"));
        Assert.Equal("Menu", play.Scene);
    }

    [Fact]
    public void ABrokenSaveFileGivesANewSave()
    {
        using var play = new Play();
        play.Click("ori_0");
        play.Keys(SolveMove1);
        // With an unreadable save file the next Start opens the menu on a new save, so ori_0's
        // Gold is gone.
        File.WriteAllText(play.SaveFile, "not a save");

        play.Start();

        Assert.Equal("Menu", play.Scene);
        Assert.Equal(LevelCompletion.NotCompleted, GameManager.Instance.GetLevelCompletion("ori", 0));
    }

    [Fact]
    public void ACompletedLevelIsCommittedToTheCloudAndAConflictMergesBothCopies()
    {
        using var play = new Play();
        // A cloud copy a day newer, waiting under the saved-game name, with sec_3 Gold, ori_0
        // skipped and both flags set.
        var other = new SaveGame
        {
            levelData = new System.Collections.Generic.Dictionary<string, LevelCompletion> { { "ori_0", LevelCompletion.Skipped }, { "sec_3", LevelCompletion.Gold } },
            noAds = true,
            mute = true,
            lastModified = DateTime.UtcNow.AddDays(1)
        };
        PlayGamesPlatform.Instance.SavedGame.Waiting["ducksave-gpgs"] = Encode(other);

        // Completing ori_0 commits to the cloud and meets the waiting copy; both are merged, ori_0
        // keeping the local Gold while sec_3 and the flags come from the cloud, and the merged
        // save is what Files holds.
        play.Click("ori_0");
        play.Keys(SolveMove1);

        Assert.Equal(LevelCompletion.Gold, GameManager.Instance.GetLevelCompletion("ori", 0));
        Assert.Equal(LevelCompletion.Gold, GameManager.Instance.GetLevelCompletion("sec", 3));
        Assert.True(GameManager.Instance.GetNoAds());
        Assert.True(GameManager.Instance.GetMute());
        var committed = (SaveGame)new BinaryFormatter().Deserialize(new MemoryStream(PlayGamesPlatform.Instance.SavedGame.Files["ducksave-gpgs"]));
        Assert.Equal(LevelCompletion.Gold, committed.levelData["ori_0"]);
    }

    [Fact]
    public void RemoveAdsMeetsAnUnpaidAnswerUnlessTheStoreApproves()
    {
        using var play = new Play();
        // RemoveAds can't be clicked until Options shows the options canvas.
        Assert.False(play.Click("RemoveAds"));
        Assert.True(play.Click("Options"));
        Assert.True(GameObject.Find("CanvasOptions").GetComponent<Canvas>().enabled);

        // The purchasing stub declines unless ApproveNextPurchase was called, so only the second
        // purchase sets noAds and disables the button.
        Assert.True(play.Click("RemoveAds"));
        Assert.False(GameManager.Instance.GetNoAds());

        UnityPurchasing.ApproveNextPurchase();
        Assert.True(play.Click("RemoveAds"));
        Assert.True(GameManager.Instance.GetNoAds());
        Assert.False(GameObject.Find("RemoveAds").GetComponent<Button>().interactable);

        Assert.True(play.Click("Close"));
        Assert.False(GameObject.Find("CanvasOptions").GetComponent<Canvas>().enabled);

        play.Open("ori", 1);
        Assert.NotNull(GameObject.Find("NextBtnFree"));
        Assert.Null(GameObject.Find("NextBtn"));
    }

    [Fact]
    public void ACompletedLevelReportsTheScoreAndTheAchievementsReached()
    {
        using var play = new Play();
        // Nine sec levels plus ori_0 make ten completions: enough for the 10-levels achievement,
        // reported at 100, not for the 25 one or a full pack.
        for (var level = 0; level < 9; level++)
        {
            GameManager.Instance.SaveLevelCompleted("sec", level, 0);
        }

        play.Click("ori_0");
        play.Keys(SolveMove1);

        Assert.Contains(new System.Collections.Generic.KeyValuePair<string, double>("LEADERBOARD_ID", 20), Social.Reported);
        Assert.Contains(new System.Collections.Generic.KeyValuePair<string, double>("ACHIEVEMENT_ID_LEVELS_COMPLETE_10", 100), Social.Reported);
        Assert.DoesNotContain(Social.Reported, r => r.Key == "ACHIEVEMENT_ID_LEVELS_COMPLETE_25" || r.Key == "ACHIEVEMENT_ID_PACK_COMPLETE_1");
    }

    [Fact]
    public void InterstitialsShowFromTheNinthLevelAtMostOnceIn90SecondsAndNeverWithNoAds()
    {
        using var play = new Play();
        Func<int> shown = () => play.Log.ToString().Split(Environment.NewLine).Count(l => l == "Interstitial shown");
        Engine.Frame(50f);

        // ori 7 shows none on restart; ori 8 shows none on load, one on its first restart and none
        // on a second right after.
        play.Open("ori", 7);
        play.Key(KeyCode.R);
        Assert.Equal(0, shown());

        play.Open("ori", 8);
        Assert.Equal(0, shown());
        play.Key(KeyCode.R);
        Assert.Equal(1, shown());
        play.Key(KeyCode.R);
        Assert.Equal(1, shown());

        Engine.Frame(91f);
        play.Open("sec", 0);
        Assert.Equal(2, shown());

        // With noAds saved none shows, even after another 91.
        GameManager.Instance.SaveNoAds();
        Engine.Frame(91f);
        play.Key(KeyCode.R);
        Assert.Equal(2, shown());
    }

    [Fact]
    public void PlugPanelShowsAndClosesWithItsCallbackAndKeepsEscapeInTheGame()
    {
        using var play = new Play();
        play.Click("ori_0");
        // ShowPlugPanel's callback runs when the panel closes; Escape closes it instead of leaving
        // the game, and PlugClose does the same.
        var ui = GameObject.Find("Canvas").GetComponent<InGameUi>();
        var closed = 0;

        ui.ShowPlugPanel(() => closed++);
        Assert.NotNull(GameObject.Find("PlugPanel"));
        play.Key(KeyCode.Escape);
        Assert.Equal(1, closed);
        Assert.Null(GameObject.Find("PlugPanel"));
        Assert.Equal("Game", play.Scene);

        ui.ShowPlugPanel(() => closed++);
        Assert.True(play.Click("PlugClose"));
        Assert.Equal(2, closed);
        Assert.False(ui.ShowsPlugPanel());
    }

    [Fact]
    public void LinksOpenTheirAddresses()
    {
        using var play = new Play();
        // Two links open the same studio address; the store buttons go through an eval of
        // window.open, not Open URL.
        foreach (var link in new[] { "StudioLink", "TwitterLink", "ProblemsLink", "PriletoLink", "GetApple", "GetAndroid" })
        {
            Assert.True(play.Click(link));
        }

        var log = play.Log.ToString();
        Assert.Equal(2, log.Split("Open URL: http://www.studio.example/").Length - 1);
        Assert.Contains("Open URL: https://twitter.com/examplestudio", log);
        Assert.Contains("Open URL: market://details?id=com.example.problems", log);
        Assert.Contains("Eval: window.open('http://itunes.apple.com/app/idYOUR_IOS_APP_ID','_blank')", log);
        Assert.Contains("Eval: window.open('http://play.google.com/store/apps/details?id=YOUR_ANDROID_PACKAGE_ID','_blank')", log);
    }

    /// <summary>
    /// BinaryFormatter is also what reads the committed cloud file back in the conflict test.
    /// </summary>
    private static byte[] Encode(SaveGame save)
    {
        var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, save);
        return stream.ToArray();
    }
}
