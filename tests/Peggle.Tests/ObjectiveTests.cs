// The level objectives of issue 6 (StyleShotObjective, DropTheThingObjective, ClearBoardObjective), each counted
// through the calls the game makes: StyleShotsManager.AddStyleShot, a droppable thing falling off the board, pegs touched.
using System.Reflection;
using UnityEngine;
using Xunit;

public class ObjectiveTests
{
    [Fact]
    public void AStyleShotObjectiveCountsOnlyItsStyleShot()
    {
        using TestWorld test = new TestWorld();
        GameObject managers = LevelRig.Build(out GameObject objectives);
        StyleShotObjective objective = objectives.AddComponent<StyleShotObjective>();
        objective.styleShot = StyleShotsManager.StyleShot.DropIntoBucket;
        objective.styleShotCount = 2;
        int changes = 0;
        objective.OnSatisfiedChanged += () => changes++;
        managers.SetActive(true);
        EngineLoop.Step(1f / 60f);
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
        GameObject managers = LevelRig.Build(out GameObject objectives);
        objectives.AddComponent<StyleShotObjective>();
        DropTheThingObjective objective = objectives.AddComponent<DropTheThingObjective>();
        managers.SetActive(true);
        DroppableThing[] things = { Thing(-1f), Thing(1f) };
        LevelRig.Raise(Managers.boardManager, "OnBoardStart");
        EngineLoop.Step(1f / 60f);
        Assert.True(objective.IsActive());

        // Below the floor (BoardManager.floorY), a thing is dropped: it counts and leaves the board.
        things[0].transform.position = new Vector3(-1f, -1f, 0f);
        EngineLoop.RunFor(0.1f);
        Assert.Equal(1, objective.GetCurrentValue());
        Assert.False(objective.IsSatisfied());
        Assert.Equal(1, objective.GetRemainingThingsCount());
        Assert.True(things[0] == null);

        things[1].transform.position = new Vector3(1f, -1f, 0f);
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
        Peg[] pegs = { Peg("peg", 0f), Peg("peg", 1f), Peg("brick", 2f) };
        Peg("brick", 3f).isIndestructible = true;
        GameObject managers = LevelRig.Build(out GameObject objectives);
        ClearBoardObjective objective = objectives.AddComponent<ClearBoardObjective>();
        managers.SetActive(true);
        EngineLoop.Step(1f / 60f);
        LevelRig.Raise(Managers.boardManager, "OnBoardStart");
        Assert.Equal(3, objective.GetGoalValue());

        LevelRig.Raise(Managers.pegManager, "OnPegTouched", pegs[0], null);
        LevelRig.Raise(Managers.pegManager, "OnPegTouched", pegs[2], null);
        Assert.False(objective.IsSatisfied());
        LevelRig.Raise(Managers.pegManager, "OnPegTouched", pegs[1], null);
        Assert.True(objective.IsSatisfied());
        Assert.True(test.Exceptions.Count == 0, string.Join("\n----\n", test.Exceptions));
        Assert.Empty(test.Errors);
    }

    // A peg or a brick of the level (tagged as PegManager finds them), as the Host's boards build them.
    static Peg Peg(string tag, float x)
    {
        GameObject go = new GameObject(tag);
        go.tag = tag;
        go.transform.position = new Vector3(x, 0f, 0f);
        if (tag == "brick")
        {
            go.AddComponent<BoxCollider>().size = new Vector3(1f, 0.3f, 0.2f);
        }
        else
        {
            go.AddComponent<SphereCollider>().radius = 0.25f;
        }
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        go.AddComponent<tk2dSprite>();
        go.AddComponent<tk2dSpriteAnimator>();
        return go.AddComponent<Peg>();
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

/// The board scene's Managers object with the managers that the objectives and the minigame reach, and the shared
/// managers they use. The managers whose Start needs the whole board scene (walls, shooter, cameras) are disabled.
internal static class LevelRig
{
    public static GameObject Build(out GameObject objectives)
    {
        GameObject shared = new GameObject("SharedManagers");
        shared.SetActive(false);
        shared.AddComponent<ServerTunablesManager>();
        shared.AddComponent<SharedManagers>().csvFiles = new TextAsset[0];
        Child("ABTestManager", shared).AddComponent<ABTestManager>().enabled = false;
        shared.SetActive(true);

        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        GameObject managers = new GameObject("Managers");
        managers.SetActive(false);
        managers.AddComponent<Managers>();
        managers.AddComponent<SerializationManager>();
        managers.AddComponent<PhysLibManager>();
        managers.AddComponent<SoundManager>().enabled = false;
        BoardManager board = managers.AddComponent<BoardManager>();
        board.stageRemixParams = new StageRemixParameters();
        board.enabled = false;
        managers.AddComponent<StyleShotsManager>().enabled = false;
        PegManager pegManager = managers.AddComponent<PegManager>();
        pegManager.AGroupParameters = new PegGroupParams();
        pegManager.BGroupParameters = new PegGroupParams();
        pegManager.CGroupParameters = new PegGroupParams();
        pegManager.DGroupParameters = new PegGroupParams();
        managers.AddComponent<CuratedRandomnessManager>();
        managers.AddComponent<BossBattleManager>();
        managers.AddComponent<ScoreManager>().enabled = false;
        ScoreManager bossScore = managers.AddComponent<ScoreManager>();
        bossScore.isPlayerScoreManager = false;
        bossScore.enabled = false;
        managers.AddComponent<GameTextManager>();
        ObjectPoolManager pools = managers.AddComponent<ObjectPoolManager>();
        pools.pools = new ObjectPoolManager.ObjectPool[(int)ObjectPoolManager.PoolType.GameText_FreeBall + 1];
        GameObject gameText = new GameObject("GameText");
        gameText.SetActive(false);
        gameText.AddComponent<MeshFilter>();
        gameText.AddComponent<MeshRenderer>();
        gameText.AddComponent<tk2dTextMesh>();
        gameText.AddComponent<GameTextController>();
        pools.pools[(int)ObjectPoolManager.PoolType.GameText_FreeBall] = new ObjectPoolManager.ObjectPool { prefab = gameText };
        ObjectRegistry registry = managers.AddComponent<ObjectRegistry>();
        registry.scoreUI = ScoreUI("ScoreUI");
        registry.bossScoreUI = ScoreUI("BossScoreUI");
        registry.bossScoreMeter = new GameObject("BossScoreMeter");
        registry.yourBallCounterText = Text("YourBallCounter", new GameObject("YourBallCounterRoot"));
        registry.bossBallCounterText = Text("BossBallCounter", new GameObject("BossBallCounterRoot"));

        objectives = Child("Objectives", managers);
        return managers;
    }

    static ScoreUIController ScoreUI(string name)
    {
        ScoreUIController ui = new GameObject(name).AddComponent<ScoreUIController>();
        ui.scoreTotal = Text("ScoreTotal", ui.gameObject);
        ui.scoreTallyUpper = Text("ScoreTallyUpper", ui.gameObject);
        ui.scoreTallyLower = Text("ScoreTallyLower", ui.gameObject);
        ui.scoreTallyStyle = Text("ScoreTallyStyle", ui.gameObject);
        return ui;
    }

    /// Raises a manager's event as the manager does: BoardManager.OnBoardStart when its start-up coroutine ends (after
    /// the A/B tests; the intro dialog comes next), PegManager.OnPegTouched from PegTouched (which then hands the peg
    /// to FeverManager, whose last-peg path starts the fever): both need the whole board scene.
    public static void Raise(object manager, string name, params object[] args)
    {
        FieldInfo field = manager.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        ((System.Delegate)field.GetValue(manager))?.DynamicInvoke(args);
    }

    public static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    public static tk2dTextMesh Text(string name, GameObject parent)
    {
        return Child(name, parent).AddComponent<tk2dTextMesh>();
    }
}
