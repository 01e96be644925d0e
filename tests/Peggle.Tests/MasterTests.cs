// The masters and the bonus minigames, played through the Host from a new player's start: a beaten level's intro dialog
// offers each unlocked master, whose power a green peg hit starts and whose shots end normally; level002's SwitchMaster
// button; a bonus peg hit brings a minigame after the fever, played by taps, its points in the post-level score.
using System;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static HostSession;

public class MasterTests
{
    [Fact]
    public void ABeatenLevelOffersEachUnlockedMasterWhosePowerAGreenPegStartsAndWhoseShotsEnd()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            BeatLevel001();
            string[] masters = { "Bjorn", "Blue", "Jimmy", "Bucket", "Slime", "Shooters", "Scream", "Growing" };
            for (int i = 0; i < masters.Length; i++)
            {
                Game.Execute("click level001");
                for (int k = 0; k < i; k++) Game.Execute("click NextMasterButton");
                Game.Execute("click PlayButton");
                MasterPower master = Managers.masterPowersManager.currentMasterPower;
                Assert.Equal(masters[i], master.masterName);
                // The forced green peg in the middle of the top row.
                Game.Execute("drag GuideHit 310 641");
                Game.Execute("drag GuideHit 310 641");
                Game.Execute("tap TouchTarget");
                if (master is Multiball)
                {
                    // The shot split at the green peg: the screen shows the extra balls.
                    Assert.Contains("balls in play 3", ScreenPrinter.Describe());
                    Game.Execute("wait 10");
                }
                else
                {
                    Assert.True(master.IsActive(), masters[i]);
                    // The bucket's rail and handle are on the board while its power is on.
                    if (master is DraggableBucket) Assert.Contains("  power: BucketRail 1 at", ScreenPrinter.Describe());
                }
                Game.Execute("drag GuideHit 250 500");
                Game.Execute("tap TouchTarget");
                // (a shot that splits again hands control back while its balls are in play)
                for (int w = 0; w < 4 && (Managers.boardManager.state == BoardManager.State.ShotInProgress || Managers.boardManager.state == BoardManager.State.ShotComplete); w++) Game.Execute("wait 5");
                BoardManager.State state = Managers.boardManager.state;
                Assert.True(state == BoardManager.State.ReadyToShoot || state == BoardManager.State.ReadyToShootFromSecondaryCannon || state == BoardManager.State.LevelFinished, masters[i] + ": " + state);
                if (state == BoardManager.State.LevelFinished)
                {
                    Game.Execute("click PostLevelDialog/CloseButton");
                }
                else
                {
                    Game.Execute("click SettingsButton");
                    Game.Execute("click HomeButton");
                    Game.Execute("click QuitButton");
                }
                Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
            }
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Theory]
    [InlineData("BubbleOrgan")]
    [InlineData("BlueberryGame")]
    public void ABonusPegHitBringsAMinigameWhoseTapsAddToThePostLevelScore(string minigame)
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            BeatLevel001();
            Game.Execute("click level002");
            Game.Execute("click PlayButton");
            // The manager picks one of its minigames at random: the test keeps the one it plays, and gives it time for
            // the helper's waits that may run into it.
            MinigameManager minigames = Managers.minigameManager;
            minigames.minigamePrefabs = minigames.minigamePrefabs.Where(prefab => prefab.name == minigame).ToArray();
            minigames.minigameDuration = 30f;
            // The SwitchMaster button beside the cannon (once the board's objective banner has gone): a tap switches to
            // the next master, and back to Bjorn.
            Game.Execute("wait 1");
            Game.Execute("tap SwitchMaster");
            Assert.Equal("Evil Bjorn", Managers.masterPowersManager.currentMasterPower.masterName);
            for (int i = 0; i < 9; i++) Game.Execute("tap SwitchMaster");
            Assert.Equal("Bjorn", Managers.masterPowersManager.currentMasterPower.masterName);

            PlayRetrying(() =>
            {
                Vector3 bonus = Camera.main.WorldToScreenPoint(GameObject.Find("Peg59").transform.position);
                string aim = FormattableString.Invariant($"drag GuideHit {bonus.x:0} {bonus.y:0}");
                Game.Execute(aim);
                Game.Execute(aim);
                Game.Execute("tap TouchTarget");
                Assert.True(Managers.minigameManager.shouldActivateMinigame);
            }, Minigames.WaitingForTaps);
            Assert.True(Minigames.WaitingForTaps());
            Assert.Contains("minigame: \"Tap tap tap for bonus points!\"", ScreenPrinter.Describe());
            int before = Managers.playerScoreManager.runningTotalScore;
            if (minigame == "BubbleOrgan")
            {
                Game.Execute("click Key3");
                // A tap once the fever tally is done (the minigame still runs) is in the score shown too.
                Game.Execute("wait 5");
                Game.Execute("click Key1");
            }
            else
            {
                for (int i = 0; i < 40 && Managers.scoreManager.minigamePoints < 1000; i++)
                {
                    GameObject berry = GameObject.Find("Blueberry(Clone)");
                    if (berry != null && berry.GetComponent<tk2dUIItem>().enabled) Game.Execute("click Blueberry(Clone)");
                    else Game.Execute("wait 0.25");
                }
            }
            Assert.True(Managers.scoreManager.minigamePoints >= 1000);
            int points = Managers.scoreManager.minigamePoints;
            // The minigame's points are in the score that the post-level dialog shows (after the egg net's post-level
            // tutorial, level002 being won for the first time).
            Game.Execute("wait 35");
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("BoostTutorial")), line => line.StartsWith("Text: \"Egg hatched!"));
            Game.Execute("click BoostTutorial/NextButton");
            Assert.Equal(new[] { "PostLevelDialog" }, DialogNames());
            string shown = System.Text.RegularExpressions.Regex.Match(ScreenPrinter.Describe(), "Your Score: ([0-9,]+)").Groups[1].Value;
            int score = int.Parse(shown.Replace(",", ""));
            Assert.True(score >= before + points, shown + " < " + before + " + " + points);
            // The tally's minigame drain ends on that whole score, so the dialog shows its stars and the map keeps them.
            int stars = Math.Min(3, Managers.scoreManager.starThresholds.Count(threshold => threshold > 0 && threshold <= score));
            Assert.Equal(stars, ScreenPrinter.Dialogs()[0].GetComponent<GUIPostLevelDialog>().stars.Count(star => star.activeSelf));
            Game.Execute("click PostLevelDialog/CloseButton");
            Assert.Equal(stars, PersistedDataManager.instance.GetLevelMaxStars("level002"));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // A new player beats level000 and level001, and is back on the map.
    static void BeatLevel001()
    {
        LevelFeatureTests.StartLevel001();
        Game.Execute("click PlayButton");
        PlayRetrying(null, null);
        Game.Execute("click PostLevelDialog/CloseButton");
    }

    // Plays the level from its first shot to its end (or the stop), playing it again when the aiming helper gets stuck
    // behind pegs or runs out of balls.
    static void PlayRetrying(Action firstShot, Func<bool> stop)
    {
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                firstShot?.Invoke();
                LevelFeatureTests.PlayToTheEnd(Managers.boardManager, stop);
                return;
            }
            catch (Xunit.Sdk.XunitException) when (attempt < 3)
            {
                if (DialogNames().Contains("PointOfLossDialog"))
                {
                    Game.Execute("click PointOfLossDialog/EndGameButton");
                    Game.Execute("click PostLevelDialog/RetryButton");
                }
                else
                {
                    Game.Execute("click SettingsButton");
                    Game.Execute("click ReplayButton");
                    Game.Execute("click QuitButton");
                }
                Game.Execute("click PlayButton");
            }
        }
    }
}
