// A new player's first session, played through the Host as Host/example-session.txt plays it: the terms dialog, level000
// won by aiming at the orange pegs and firing, the post-level dialog, the map with level001 open; then a second program
// start on the same data folder finds that progress saved.
using System;
using System.IO;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class FirstSessionTests
{
    [Fact]
    public void ANewPlayerWinsTheFirstLevelAndFindsItSavedOnTheNextStart()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        // Game.Boot resets the engine and with it the log callback that TestWorld set, so the exceptions and errors
        // logged are read from what the game writes out (Debug writes "Exception: ..." / "Error: ..." lines).
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Game.Boot();
            Assert.Equal(new[] { "TermsDialog" }, DialogNames());
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            Assert.Equal(Scenes.TutorialLevel, Application.loadedLevelName);

            // Fire at the first orange peg still to hit, aiming with the guide as the example session does, until the
            // level ends (every ball is a shot at most).
            BoardManager board = Managers.boardManager;
            for (int shots = 0; board.state != BoardManager.State.LevelFinished && board.ballCount > 0 && shots < 20; shots++)
            {
                Peg target = Managers.pegManager.redPegsAndBricks.First(peg => peg != null && !peg.IsTouched());
                Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
                string aim = FormattableString.Invariant($"drag GuideHit {point.x:0} {point.y:0}");
                Game.Execute(aim);
                Game.Execute(aim);
                Game.Execute("tap TouchTarget");
            }
            // (the run hands back while the fever's tally shows)
            Game.Execute("wait 3");
            Assert.Equal(BoardManager.State.LevelFinished, board.state);
            Assert.Equal(0, Managers.pegManager.GetNumberOfRedPegsLeft());

            int score = Managers.playerScoreManager.runningTotalScore;
            int stars = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);
            Assert.True(stars > 0, "stars earned: " + stars);
            Assert.Equal(new[] { "PostLevelDialog" }, DialogNames());
            GUIPostLevelDialog dialog = ScreenPrinter.Dialogs()[0].GetComponent<GUIPostLevelDialog>();
            Assert.StartsWith("Your Score: ", dialog.newScore.text);
            Assert.Equal(score.ToString(), new string(dialog.newScore.text.Where(char.IsDigit).ToArray()));
            Assert.Equal(stars, dialog.stars.Count(star => star.activeSelf));

            Game.Execute("click PostLevelDialog/CloseButton");
            Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
            AssertProgress(stars, score);

            // The second program start.
            test.Restart();
            Game.Boot();
            Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
            Assert.Empty(DialogNames());
            AssertProgress(stars, score);
        }
        finally
        {
            Console.SetOut(console);
        }
        string[] logged = output.ToString().Split('\n').Where(line => line.StartsWith("Exception:") || line.StartsWith("Error:")).ToArray();
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    static void AssertProgress(int stars, int score)
    {
        PersistedDataManager data = PersistedDataManager.instance;
        Assert.Equal(stars, data.GetLevelMaxStars(Scenes.TutorialLevel));
        Assert.Equal(score, data.GetLevelMaxScore(Scenes.TutorialLevel));
        Assert.False(data.IsLevelLocked("level001"));
        Assert.True(data.IsLevelLocked("level002"));
    }
}
