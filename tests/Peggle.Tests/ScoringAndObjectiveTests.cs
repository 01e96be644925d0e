// The scoring and board pieces on the host's levels (Boards.All): the multiplier and the fever meter as
// orange pegs are hit, bricks, the bumper and the inner wall hit by shots, the four objectives that the boards' pieces
// make active, each ending its level done, and the zoom on hold.
using System.Collections.Generic;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class ScoringAndObjectiveTests
{
    [Fact]
    public void TheMultiplierStepsUpAtTheBoardsThresholdsAndTheFeverMeterFills()
    {
        using TestWorld test = new TestWorld();
        Assert.Equal(new[] { 0, 0, 0, 0, 2, 0, 3, 0, 5, 10, 0 }, BoardPieces.Multipliers(10));
        string[] logged = Play(() =>
        {
            StartLevel(test, "level002");
            FeverMeter meter = Managers.objectRegistry.feverMeter;
            float start = meter.meterBar.transform.position.x;
            Assert.Equal(1, Managers.playerScoreManager.GetMultiplier());
            Peg[] orange = Managers.pegManager.redPegsAndBricks.ToArray();
            for (int i = 0; i < 4; i++)
            {
                // As Peg.OnCollision does on a ball's first hit.
                Managers.pegManager.PegTouched(orange[i], null);
                Assert.Equal(i < 3 ? 1 : 2, Managers.playerScoreManager.GetMultiplier());
            }
            EngineLoop.RunFor(0.5f);
            Assert.True(meter.multipliersFull[1].activeSelf);
            Assert.True(meter.meterBar.transform.position.x > start);
            Assert.Equal(4f / 9f, meter.filledMeter.GetComponent<tk2dClippedSprite>().clipTopRight.x, 2);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void ABallBouncesOffTheBumperAndTheInnerWallAndClearsTheCurvedBricks()
    {
        using TestWorld test = new TestWorld();
        var hit = new HashSet<string>();
        string[] logged = Play(() =>
        {
            StartLevel(test, "level004");
            var balls = new HashSet<Ball>();
            EngineLoop.BeforeUpdate += () =>
            {
                foreach (Ball ball in Managers.boardManager.GetBallList().Where(b => b != null && balls.Add(b)))
                {
                    ball.OnBallCollision += shape => hit.Add(((Component)shape.GetUserData()).name);
                }
            };
            Fire(GameObject.Find("Bumper"));
            Assert.Contains("Bumper", hit);
            // Its upper half (the bowl is in the way of the lower end's path).
            Fire(GameObject.Find("InnerWall"), new Vector3(-0.4f, 0.25f, 0f));
            Assert.Contains("InnerWall", hit);
            // The bowl: the bricks the ball hits are cleared when the shot ends.
            Fire(GameObject.Find("CurvedBrick3"));
            string[] bricks = hit.Where(name => name.StartsWith("CurvedBrick")).ToArray();
            Assert.NotEmpty(bricks);
            Assert.All(bricks, name => Assert.Null(GameObject.Find(name)));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Theory]
    [InlineData("level002", "EggHatcherObjective", "Hatch")]
    [InlineData("level003", "StyleShotObjective", "Extreme Slide")]
    [InlineData("level004", "DropTheThingObjective", "Drop")]
    public void TheBoardsObjectiveCountsAndEndsTheLevelDone(string level, string objective, string description)
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            StartLevel(test, level);
            Assert.Equal(objective, Managers.objectivesManager.GetPrimaryObjective().GetType().Name);
            GameObject target = GameObject.Find(level == "level002" ? "Egg" : level == "level003" ? "Ramp2" : "Gem");
            for (int shots = 0; Managers.boardManager.state != BoardManager.State.LevelFinished && shots < 6; shots++)
            {
                Fire(target);
            }
            Assert.True(Managers.objectivesManager.GetPrimaryObjective().IsSatisfied());
            Game.Execute("wait 5");
            List<string> lines = ScreenPrinter.DialogLines(Dialog("PostLevelDialog"));
            Assert.Contains("Outcome: \"Level Complete!\"", lines);
            Assert.Contains(lines, line => line.StartsWith("Objective: ") && line.Contains(description));
            Assert.Contains("ObjectiveDone", lines.Last());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // level003 under its own name, on a first attempt: no fire ball is forced there (it would burn the ramp), and the
    // first shot down the ramp makes the Extreme Slide.
    [Fact]
    public void Level003sFirstAttemptIsWonByTheSlide()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PersistedDataManager.instance.UnlockLevel("level003");
            Application.LoadLevel("level003");
            Game.Execute("wait 3");
            Game.Execute("click PlayButton");
            Fire(GameObject.Find("Ramp2"));
            Assert.True(Managers.objectivesManager.GetPrimaryObjective().IsSatisfied());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // level004: a shot at the bowl's right brick frees the gem, which falls after the ball is gone; its drop's slow motion
    // starts below the bucket, so it reaches the floor before the shot lets go of it and counts in that shot.
    [Fact]
    public void TheGemThatFallsCountsWithoutAnotherShot()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            StartLevel(test, "level004");
            Game.Execute("wait 2");
            Fire(GameObject.Find("CurvedBrick4"));
            Assert.Null(GameObject.Find("Gem"));
            Assert.Contains("objective DropTheThingObjective 1/1", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheClearBoardLevelCountsEveryPegAndBrick()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            StartLevel(test, "level005");
            LevelObjective objective = Managers.objectivesManager.GetPrimaryObjective();
            Assert.IsType<ClearBoardObjective>(objective);
            Assert.Equal(9, objective.GetGoalValue());
            Assert.Contains("objective ClearBoardObjective 0/9", ScreenPrinter.Describe());
            foreach (Peg peg in Managers.pegManager.allPegsAndBricks.ToArray())
            {
                Managers.pegManager.PegTouched(peg, null);
            }
            Assert.True(objective.IsSatisfied());
            Assert.True(Managers.feverManager.IsFeverModeActive());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void HoldingAFingerOnTheAimOrTheWheelShowsTheZoom()
    {
        using TestWorld test = new TestWorld();
        string[] logged = Play(() =>
        {
            StartLevel(test, "level002");
            Camera zoom = GameObject.Find("ZoomCamera").GetComponent<Camera>();
            Game.Execute("touch down 320 300");
            Game.Execute("wait 0.5");
            Assert.False(zoom.enabled);
            Game.Execute("wait 1");
            Assert.True(zoom.enabled);
            Assert.Contains("zoom on", ScreenPrinter.Describe());
            Game.Execute("touch up 320 300");
            Assert.False(zoom.enabled);

            Vector3 wheel = Camera.main.WorldToScreenPoint(GameObject.Find("Wheel").transform.position);
            Game.Execute("touch down " + (int)wheel.x + " " + (int)wheel.y);
            Assert.True(zoom.enabled);
            Game.Execute("touch up " + (int)wheel.x + " " + (int)wheel.y);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // The level as the map starts it (its scene registered under TestLevel's name), past its intro dialog.
    static void StartLevel(TestWorld test, string level)
    {
        TestLevel.Load(test, Boards.Find(level), managers => { });
        Game.RunUntilIdle();
        Game.Execute("click PlayButton");
    }

    // Once the board waits for a shot (a moving gem holds the shot a while), drags the guide's end onto the object (or a
    // point of it) until it is there, as a player aims, and fires.
    static void Fire(GameObject target, Vector3 offset = default)
    {
        Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position + offset);
        GameObject guideHit = Managers.objectRegistry.primaryShooter.guideHitObject;
        for (int waits = 0; Managers.boardManager.state != BoardManager.State.ReadyToShoot && waits < 20; waits++)
        {
            Game.Execute("wait 1");
        }
        for (int drags = 0; drags < 6 && Vector2.Distance(Camera.main.WorldToScreenPoint(guideHit.transform.position), point) > 15f; drags++)
        {
            Game.Execute("drag GuideHit " + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y));
        }
        Game.Execute("tap TouchTarget");
    }
}
