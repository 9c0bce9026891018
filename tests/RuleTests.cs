/*
 * Each test opens a level from a pack through a Play session, feeds it arrow-key presses and then
 * checks the outcome. The checks read single board cells with At, the Score text, the objects in
 * World, or a Scenes.Show snapshot. A snapshot taken before some keys and compared after them
 * asserts that those keys changed nothing. Tests on the "tst" pack first register it through
 * OpenTestLevel, and every test disposes its Play through using.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The rules of the board, played through Main on the levels that hold them.</summary>
public class RuleTests
{
    /// <summary>
    /// Short aliases for the arrow keys, so the key sequences in each test stay on one line.
    /// </summary>
    private const KeyCode Up = KeyCode.UpArrow, Down = KeyCode.DownArrow, Left = KeyCode.LeftArrow, Right = KeyCode.RightArrow;

    [Fact]
    public void ABlockPushedOverAPitFillsItAndCarriesTheHeroButTwoBlocksDoNotMove()
    {
        using var play = new Play();
        play.Open("fur", 0);

        play.Key(Right);
        Assert.Equal('B', play.At(6, 2));
        play.Key(Right);
        Assert.Equal('x', play.At(6, 2));

        // The same level is opened again in the same Play, so the second scenario starts from the
        // level as loaded rather than from the board left by the two Right presses.
        play.Open("fur", 0);
        play.Keys(Up, Right);
        // Snapshot of the shown scene; comparing it after Down asserts that the key left
        // everything as it was.
        var before = Scenes.Show();
        play.Key(Down);
        Assert.Equal(before, Scenes.Show());
    }

    [Fact]
    public void ALogMovesAsOneGroupAndToggledDoorsOpen()
    {
        using var play = new Play();
        play.Open("ori", 1);

        play.Keys(Down, Down);
        // Compares the cells in rows 3, 4 and 5 of column 2 as one array, so one assertion covers
        // the whole group.
        Assert.Equal(new[] { 'x', 'v', 'v' }, new[] { play.At(2, 3), play.At(2, 4), play.At(2, 5) });

        play.Keys(Up, Up, Right);
        Assert.Equal('d', play.At(6, 3));
        play.Key(Right);
        Assert.Equal('D', play.At(6, 3));
    }

    [Fact]
    public void ADoorCannotBePushedAndAMineKillsTheHero()
    {
        using var play = new Play();
        play.Open("ori", 2);

        play.Key(Up);
        Assert.Equal("0 / 45", play.Score);

        play.Keys(Left, Up);
        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Hero);
        // World is searched by Position2D, which uses different coordinates from the column and
        // row indices passed to At.
        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Mine && o.Position2D == new Vector2(-3, 0));
    }

    [Fact]
    public void BreakablesShatterAgainstBlocksIceLavaAndLavaDrownsTheHero()
    {
        using var play = new Play();
        play.Open("tri", 0);

        play.Key(Right);
        Assert.Equal('X', play.At(2, 1));
        Assert.Equal('R', play.At(3, 1));

        play.Keys(Down, Down, Down, Right, Right);
        Assert.Equal('P', play.At(5, 4));
        Assert.Equal('X', play.At(4, 4));

        play.Keys(Right, Down);
        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Hero);
        Assert.Equal('L', play.At(5, 5));
    }

    [Fact]
    public void AnElevatorLiftsWhatRollsOntoItAndSinksWhenLeft()
    {
        using var play = new Play();
        play.Open("sec", 0);

        play.Keys(Up, Left);
        Assert.Equal('x', play.At(2, 2));
        // The elevator is picked out by type and position. Single throws unless exactly one object
        // matches, and its height is compared exactly as -0.5 here and -1.5 after Right.
        Assert.Equal(-0.5f, play.World.Single(o => o.Type == LevelObjectType.Elevator && o.Position2D == new Vector2(-2, -1)).Position3D().y);

        play.Key(Right);
        Assert.Equal('X', play.At(3, 2));
        Assert.Equal(-1.5f, play.World.Single(o => o.Type == LevelObjectType.Elevator && o.Position2D == new Vector2(-2, -1)).Position3D().y);
    }

    [Fact]
    public void APieceInThePitCannotMoveUnderAWall()
    {
        using var play = new Play();
        play.Open("sec", 0);

        play.Keys(Up, Up, Left, Left);
        var before = Scenes.Show();
        play.Keys(Left, Left);
        Assert.Equal(before, Scenes.Show());
        // The score is checked together with the unchanged snapshot after the two extra Left
        // presses.
        Assert.Equal("4 / 14", play.Score);
    }

    [Fact]
    public void AKamikazeExplodesWithWhatItIsPushedInto()
    {
        // The "tst" pack is not available until OpenTestLevel registers it.
        using var play = OpenTestLevel(2);

        play.Keys(Down, Left, Left, Left, Up, Up, Right);

        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Kamikaze || o.Type == LevelObjectType.Boulder);
        Assert.Equal('x', play.At(2, 2));
    }

    [Fact]
    public void ATeleportCarriesAPieceAndTelefragsTheLastOlmecWhichOpensTheOlmecDoor()
    {
        using var play = OpenTestLevel(2);

        play.Key(Left);
        Assert.Equal('o', play.At(6, 3));
        Assert.Equal('q', play.At(7, 1));

        play.Key(Left);
        Assert.Equal('x', play.At(6, 3));
        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Olmec || o.Type == LevelObjectType.OlmecDoor);
        Assert.Equal('g', play.At(7, 1));

        // After Z, both cells read what they read after the first Left, so Z undoes the second
        // step.
        play.Key(KeyCode.Z);
        Assert.Equal('q', play.At(7, 1));
        Assert.Equal('o', play.At(6, 3));
    }

    [Fact]
    public void TheLastOlmecDrowningInLavaOpensTheOlmecDoor()
    {
        using var play = OpenTestLevel(2);

        play.Keys(Left, Up, Right, Right, Right, Down);

        Assert.DoesNotContain(play.World, o => o.Type == LevelObjectType.Olmec || o.Type == LevelObjectType.OlmecDoor);
        Assert.Equal('g', play.At(7, 1));
    }

    /// <summary>The test pack is registered in development builds only; it is added here the same way.</summary>
    private static Play OpenTestLevel(int level)
    {
        var play = new Play();
        // Reflection reaches the non-public addLevelPack instance method on GameManager.Instance.
        // If that method is renamed, GetMethod returns null and this line throws before any level
        // opens.
        typeof(GameManager).GetMethod("addLevelPack", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameManager.Instance, new object[] { new TestPack() });
        play.Open("tst", level);
        return play;
    }
}
