// The features of level001, played through the Host as a player reaches them: the intro dialog's boost slots (a boost
// that costs coins the player does not have opens the coin store and grants nothing), the master's power started by
// hitting the green peg, fever from the last orange peg with the bonus buckets and the score tally, and the pause menu
// (pause, resume, retry at the cost of a life).
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class LevelFeatureTests
{
    [Fact]
    public void ABoostThatCostsMoreCoinsThanThePlayerHasOpensTheCoinStoreAndGrantsNothing()
    {
        using TestWorld test = new TestWorld();
        UseServerCopyWithoutIntroVideo(test);
        string[] logged = Play(() =>
        {
            StartLevel001();
            // A second attempt (the first offers only the new boost, with its tutorial).
            PersistedDataManager.instance.RecordLostLife("level001");
            Application.LoadLevel("level001");
            Game.Execute("wait 3");
            Assert.True(SharedManagers.transactionDecider.PreferCoins());
            Game.Execute("click BoostButton1");
            Assert.Equal(new[] { "IntroDialog", "BoostConfirmationDialog" }, DialogNames());
            Game.Execute("click BoostConfirmationDialog/CoinBuyButton");
            Assert.Equal(new[] { "IntroDialog", "BoostConfirmationDialog", "CoinStore" }, DialogNames());
            Assert.Contains("Balance: \"10\"", ScreenPrinter.DialogLines(Dialog("CoinStore")));
            Game.Execute("click CoinStore/CloseButton");
            Game.Execute("click BoostConfirmationDialog/CloseButton");
            Game.Execute("click PlayButton");

            Assert.Empty(DialogNames());
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
            Assert.Equal(10, Managers.boardManager.ballCount);
            Assert.Equal(10, PersistedDataManager.instance.GetCoinBalance());
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBalls));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void HittingTheGreenPegTurnsTheMastersPowerOnForItsTurns()
    {
        using TestWorld test = new TestWorld();
        UseServerCopyWithoutIntroVideo(test);
        string[] logged = Play(() =>
        {
            StartLevel001();
            Game.Execute("click PlayButton");
            MasterPower master = Managers.masterPowersManager.currentMasterPower;
            Assert.Equal(MasterPowersManager.MasterPowerID.BJORN, master.masterPowerID);
            Assert.False(master.IsActive());

            // The forced green peg in the middle of the top row.
            Game.Execute("drag GuideHit 310 641");
            Game.Execute("drag GuideHit 310 641");
            Game.Execute("tap TouchTarget");
            Assert.True(master.IsActive());
            // Two turns a green peg (one more when the other green peg is hit while the power is on).
            int turns = master.GetNumberOfTurnsLeftActive();
            Assert.True(turns >= 2, "turns: " + turns);
            // Each shot uses a turn, and the power goes off when none are left.
            bool countedDown = false;
            for (int shots = 0; master.IsActive() && shots < 10; shots++)
            {
                Game.Execute("tap TouchTarget");
                countedDown |= master.GetNumberOfTurnsLeftActive() == turns - 1;
                turns = master.GetNumberOfTurnsLeftActive();
            }
            Assert.True(countedDown);
            Assert.False(master.IsActive());
            Assert.Equal(0, master.GetNumberOfTurnsLeftActive());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void ThePauseMenuResumesAndARetryAfterAShotCostsALife()
    {
        using TestWorld test = new TestWorld();
        UseServerCopyWithoutIntroVideo(test);
        string[] logged = Play(() =>
        {
            StartLevel001();
            Game.Execute("click PlayButton");
            // The new boost's tutorial on its HUD button (a first attempt) ends on Next.
            Game.Execute("click BoostTutorial/NextButton");
            Game.Execute("tap TouchTarget");
            Game.Execute("click SettingsButton");
            Assert.Equal(new[] { "PauseDialog" }, DialogNames());
            Assert.Equal(0f, Time.timeScale);
            Game.Execute("click ResumeButton");
            Assert.Empty(DialogNames());
            Assert.NotEqual(0f, Time.timeScale);

            Game.Execute("click SettingsButton");
            Game.Execute("click ReplayButton");
            Assert.Equal(new[] { "QuitConfirmationDialog" }, DialogNames());
            Game.Execute("click QuitButton");
            Assert.Equal("level001", Application.loadedLevelName);
            Assert.Equal(new[] { "IntroDialog" }, DialogNames());
            Assert.Equal(4, PersistedDataManager.instance.GetLifeCount());
            Game.Execute("click PlayButton");
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
            Assert.Equal(10, Managers.boardManager.ballCount);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // The intro dialog without its rewarded-video button (the ads A/B test names no level for it).
    static void UseServerCopyWithoutIntroVideo(TestWorld test)
    {
        test.UseServerCopyWith("abTestData.json", "\"PreLvlLevel\": \"level000\", ", "");
    }

    // Boots a new player, wins level000 (aiming at each orange peg left) and opens level001 from the map: its intro
    // dialog shows.
    internal static void StartLevel001()
    {
        Game.Boot();
        Game.Execute("click AcceptButton");
        PassFirstLevelIntro();
        BoardManager board = Managers.boardManager;
        PlayToTheEnd(board);
        Game.Execute("click PostLevelDialog/CloseButton");
        Game.Execute("click level001");
        Assert.Equal("level001", Application.loadedLevelName);
        Assert.Contains("IntroDialog", DialogNames());
    }

    // Fires at the orange pegs until the level is won; when the balls run out, a purchase that the test makes succeed
    // brings more.
    internal static void PlayToTheEnd(BoardManager board, Func<bool> stop = null)
    {
        for (int turns = 0; board.state != BoardManager.State.LevelFinished && !(stop != null && stop()) && turns < 80; turns++)
        {
            if (DialogNames().Contains("PointOfLossDialog"))
            {
                try
                {
                    NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Succeeded;
                    Game.Execute("click PointOfLossDialog/BuyButton");
                }
                finally
                {
                    NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
                }
                Game.Execute("click PointOfLossDialog/OkButton");
            }
            else if (board.state == BoardManager.State.ReadyToShoot && board.ballCount > 0)
            {
                FireAtAnOrangePeg();
            }
            else
            {
                // The fever's bonus shots and tally may still be going on.
                Game.Execute("wait 5");
            }
        }
        Assert.True(board.state == BoardManager.State.LevelFinished || (stop != null && stop()), ScreenPrinter.Describe());
    }

    // Aims at the orange pegs left, nearest the cannon first, and fires at the first one that the guide shows the ball
    // will hit.
    static readonly System.Random Aside = new System.Random(1);

    static void FireAtAnOrangePeg()
    {
        GameObject guideHit = Managers.objectRegistry.primaryShooter.guideHitObject;
        // A cannon aimed through a gap shows no guide hit to drag: a pan on the board turns it first.
        if (!guideHit.activeInHierarchy) Game.Execute("drag TouchTarget 200 568");
        // On a board whose objective is its egg, the egg first: its hatching ends the level.
        GameObject egg = GameObject.Find("Egg");
        if (egg != null)
        {
            Vector3 eggPoint = Camera.main.WorldToScreenPoint(egg.transform.position);
            Game.Execute(FormattableString.Invariant($"drag GuideHit {eggPoint.x:0} {eggPoint.y:0}"));
            Game.Execute(FormattableString.Invariant($"drag GuideHit {eggPoint.x:0} {eggPoint.y:0}"));
            Game.Execute("tap TouchTarget");
            return;
        }
        // A peg hidden behind others may show through a gap a little to its side.
        foreach (float offset in new[] { 0f, -20f, 20f })
        {
            foreach (Peg target in Managers.pegManager.redPegsAndBricks.Where(peg => peg != null && !peg.IsTouched())
                .OrderByDescending(peg => peg.transform.position.y).ToArray())
            {
                Vector3 point = Camera.main.WorldToScreenPoint(target.transform.position);
                string aim = FormattableString.Invariant($"drag GuideHit {point.x + offset:0} {point.y:0}");
                Game.Execute(aim);
                Game.Execute(aim);
                if (Vector2.Distance(guideHit.transform.position, target.transform.position) < 0.6f)
                {
                    Game.Execute("tap TouchTarget");
                    return;
                }
            }
        }
        // None shows: fire a little above and to a side of the first, to clear a peg in front of it.
        Peg first = Managers.pegManager.redPegsAndBricks.Where(peg => peg != null && !peg.IsTouched()).OrderByDescending(peg => peg.transform.position.y).First();
        Vector3 at = Camera.main.WorldToScreenPoint(first.transform.position);
        Game.Execute(FormattableString.Invariant($"drag GuideHit {at.x + Aside.Next(-60, 61):0} {at.y + 72:0}"));
        Game.Execute("tap TouchTarget");
    }
}
