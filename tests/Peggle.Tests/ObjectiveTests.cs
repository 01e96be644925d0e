// The level objectives (StyleShotObjective, DropTheThingObjective, ClearBoardObjective), each counted
// through the calls the game makes: StyleShotsManager.AddStyleShot, a droppable thing falling off the board, pegs touched,
// on a level of Host's level scene.
using System;
using Host;
using UnityEngine;
using Xunit;

public class ObjectiveTests
{
    [Fact]
    public void AStyleShotObjectiveCountsOnlyItsStyleShot()
    {
        using TestWorld test = new TestWorld();
        StyleShotObjective objective = null;
        int changes = 0;
        TestLevel.Load(test, TestLevel.Row(2), managers =>
        {
            objective = managers.GetComponentInChildren<StyleShotObjective>();
            objective.styleShot = StyleShotsManager.StyleShot.DropIntoBucket;
            objective.styleShotCount = 2;
            objective.OnSatisfiedChanged += () => changes++;
        });
        StyleShotsManager styleShots = Managers.styleShotsManager;

        // As StyleShotsManager.OnEggOrGemInBucket: an egg caught in the bucket is EggBasket, a gem DropIntoBucket.
        styleShots.AddStyleShot(StyleShotsManager.StyleShot.EggBasket, 10000, Vector3.zero, null, false);
        styleShots.AddStyleShot(StyleShotsManager.StyleShot.DropIntoBucket, 10000, Vector3.zero, null, false);
        Assert.Equal(1, objective.GetCurrentValue());
        Assert.False(objective.IsSatisfied());
        Assert.True(objective.IsTrackingStyleShot(StyleShotsManager.StyleShot.DropIntoBucket));

        styleShots.AddStyleShot(StyleShotsManager.StyleShot.DropIntoBucket, 10000, Vector3.zero, null, false);
        Assert.True(objective.IsSatisfied());
        Assert.Equal(1, changes);
        Assert.True(test.Exceptions.Count == 0, string.Join("\n----\n", test.Exceptions));
        Assert.Empty(test.Errors);
    }

    [Fact]
    public void ADropTheThingObjectiveIsSatisfiedWhenEveryThingOnTheBoardHasDropped()
    {
        using TestWorld test = new TestWorld();
        DroppableThing[] things = null;
        TestLevel.Load(test, TestLevel.Row(2), managers => things = new[] { Thing(-1f), Thing(1f) });
        DropTheThingObjective objective = Managers.objectivesManager.GetComponent<DropTheThingObjective>();
        Assert.True(objective.IsActive());

        // Below the floor (BoardManager.floorY), a thing is dropped: it counts and leaves the board.
        things[0].transform.position = new Vector3(-1f, Managers.boardManager.floorY - 1f, 0f);
        EngineLoop.RunFor(0.1f);
        Assert.Equal(1, objective.GetCurrentValue());
        Assert.False(objective.IsSatisfied());
        Assert.Equal(1, objective.GetRemainingThingsCount());
        Assert.True(things[0] == null);

        things[1].transform.position = new Vector3(1f, Managers.boardManager.floorY - 1f, 0f);
        EngineLoop.RunFor(0.1f);
        Assert.True(objective.IsSatisfied());
        Assert.Equal(0, objective.GetRemainingThingsCount());
        Assert.True(test.Exceptions.Count == 0, string.Join("\n----\n", test.Exceptions));
        Assert.Empty(test.Errors);
    }

    [Fact]
    public void AClearBoardObjectiveIsSatisfiedWhenEveryPegThatCanBeClearedWasTouched()
    {
        using TestWorld test = new TestWorld();
        // Three pegs and two bricks, the last brick indestructible: four to clear.
        Board board = TestLevel.Row(3);
        board.pegs.Add(new PegSpot { x = 1f, y = 0f, brick = true });
        board.pegs.Add(new PegSpot { x = 2f, y = 0f, brick = true });
        ClearBoardObjective objective = null;
        TestLevel.Load(test, board, managers =>
        {
            GameObject.Find("Brick5").GetComponent<Peg>().isIndestructible = true;
            objective = managers.transform.Find("Objectives").gameObject.AddComponent<ClearBoardObjective>();
        });
        Assert.Equal(4, objective.GetGoalValue());

        // As Peg.OnCollision does on a ball's first hit.
        Peg[] pegs = Managers.pegManager.allPegsAndBricks.ToArray();
        for (int i = 0; i < 3; i++)
        {
            Managers.pegManager.PegTouched(pegs[i], null);
        }
        Assert.False(objective.IsSatisfied());
        Managers.pegManager.PegTouched(pegs[3], null);
        Assert.True(objective.IsSatisfied());
        Assert.True(test.Exceptions.Count == 0, string.Join("\n----\n", test.Exceptions));
        Assert.Empty(test.Errors);
    }

    // A gem on the board (SerializableType.DroppableThing): it registers with the objective when it wakes.
    static DroppableThing Thing(float x)
    {
        GameObject go = new GameObject("Gem");
        go.transform.position = new Vector3(x, 1f, 0f);
        go.AddComponent<SphereCollider>().radius = 0.3f;
        return go.AddComponent<DroppableThing>();
    }
}

/// A level of Host's level scene (LevelScene.Build) on a made-up board, loaded as the game loads a level.
internal static class TestLevel
{
    public const string SceneName = "level001";

    /// A board of a row of pegs, the first of them orange.
    public static Board Row(int pegs)
    {
        Board board = new Board { sceneName = SceneName, descriptiveName = "Level001", orangePegs = 1, greenPegs = 0, purplePegs = 0 };
        for (int i = 0; i < pegs; i++)
        {
            board.pegs.Add(new PegSpot { x = i - 2f, y = 0f, orange = i == 0 ? Peg.AllowedState.Forced : Peg.AllowedState.Disallowed });
        }
        return board;
    }

    /// Loads the level (its web calls answered by a copy of stubs/Server); setup gets the scene's Managers object to add
    /// to it what a test needs before the scene's scripts wake. Returns once the board has started (OnBoardStart).
    public static void Load(TestWorld test, Board board, Action<GameObject> setup)
    {
        bool started = false;
        test.UseServerCopy();
        Scenes.RegisterAll();
        EngineLoop.RegisterScene(SceneName, () =>
        {
            LevelScene.Build(board);
            GameObject managers = GameObject.Find("Managers");
            managers.GetComponent<BoardManager>().OnBoardStart += () => started = true;
            setup(managers);
        });
        Application.LoadLevel(SceneName);
        for (int frame = 0; !started && frame < 600; frame++)
        {
            EngineLoop.Step(1f / 60f);
        }
        Assert.True(started, "the board did not start");
    }
}
