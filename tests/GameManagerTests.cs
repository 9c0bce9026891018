/*
 * Each test builds a Play, which gives a fresh engine and an empty save folder, then calls
 * GameManager.Instance directly and checks its answers without going through any scene.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>GameManager's availability, GetNext and merge rules, on the GameManager of a started game.</summary>
public class GameManagerTests
{
    [Fact]
    public void ALevelOpensWhenTheOneBeforeIsSolvedOrSkippedAndResultsOnlyRise()
    {
        using var play = new Play();
        var manager = GameManager.Instance;
        // ori_0 is open on a new save and ori_1 isn't; tst level 5 is open with nothing saved.
        Assert.Equal(LevelAvailability.Available, manager.GetLevelAvailability("ori", 0));
        Assert.Equal(LevelAvailability.Unavailable, manager.GetLevelAvailability("ori", 1));
        Assert.Equal(LevelAvailability.Available, manager.GetLevelAvailability("tst", 5));

        // A skip is enough to open the next level.
        manager.SaveLevelSkipped("ori", 0);
        Assert.Equal(LevelAvailability.Available, manager.GetLevelAvailability("ori", 1));
        manager.SaveLevelCompleted("ori", 0, 100);
        Assert.Equal(LevelAvailability.Completed, manager.GetLevelAvailability("ori", 0));
        // One step lifts ori_0 to Gold; the skip and the 100-step completion after it must not
        // lower it.
        manager.SaveLevelCompleted("ori", 0, 1);
        manager.SaveLevelSkipped("ori", 0);
        manager.SaveLevelCompleted("ori", 0, 100);
        Assert.Equal(LevelAvailability.Gold, manager.GetLevelAvailability("ori", 0));

        Assert.Equal(LevelAvailability.Unavailable, manager.GetLevelAvailability("sec", 0));
        // Completing ori 31, the last of ori's 32 levels, opens sec 0.
        manager.SaveLevelCompleted("ori", 31, 100);
        Assert.Equal(LevelAvailability.Available, manager.GetLevelAvailability("sec", 0));
    }

    [Fact]
    public void GetNextWalksThroughThePacksToTheEnd()
    {
        using var play = new Play();
        var manager = GameManager.Instance;

        Assert.Equal(new LevelInfo { packId = "ori", levelNr = 6 }, manager.GetNext("ori", 5));
        Assert.Equal(new LevelInfo { packId = "sec", levelNr = 0 }, manager.GetNext("ori", 31));
        // An unknown pack id gives ori level 1, as coming from ori 0 would, and after fur's last
        // level comes the_end.
        Assert.Equal(new LevelInfo { packId = "ori", levelNr = 1 }, manager.GetNext("unknown", 0));
        Assert.Equal("the_end", manager.GetNext("fur", 31).packId);
    }

    [Fact]
    public void MergeKeepsTheHigherResultTheNewerSettingsAndAnyPurchase()
    {
        using var play = new Play();
        var older = new SaveGame
        {
            levelData = new Dictionary<string, LevelCompletion> { { "ori_0", LevelCompletion.Gold }, { "ori_1", LevelCompletion.NotCompleted } },
            noAds = true,
            mute = false,
            lastModified = new DateTime(2020, 1, 1)
        };
        var newer = new SaveGame
        {
            levelData = new Dictionary<string, LevelCompletion> { { "ori_0", LevelCompletion.Silver }, { "ori_1", LevelCompletion.Skipped }, { "sec_2", LevelCompletion.Silver } },
            mute = true,
            lastModified = new DateTime(2021, 1, 1)
        };

        // ori_0 keeps Gold over Silver, ori_1 takes Skipped over NotCompleted, sec_2 comes from
        // newer alone, mute follows the later save and noAds stays true though newer leaves it
        // false.
        var merged = GameManager.Instance.MergeSaveGames(older, newer);

        Assert.Equal(new Dictionary<string, LevelCompletion> { { "ori_0", LevelCompletion.Gold }, { "ori_1", LevelCompletion.Skipped }, { "sec_2", LevelCompletion.Silver } }, merged.levelData);
        Assert.True(merged.mute);
        Assert.True(merged.noAds);
        // Swapping the arguments still keeps Gold, and a null second save gives back one of
        // older's two entries.
        Assert.Equal(LevelCompletion.Gold, GameManager.Instance.MergeSaveGames(newer, older).levelData["ori_0"]);
        Assert.Single(GameManager.Instance.MergeSaveGames(older, null).levelData);
    }
}
