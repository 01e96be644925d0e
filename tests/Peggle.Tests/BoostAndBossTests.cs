// The boosts and the boss battle, played through the Host: the boosts that the game's seeding hands a new player on the
// level where each unlocks, used from the intro dialog or the HUD's buttons; buying one with coins; the boss level
// (level009): coin flip, turns, the result dialog and the rematch offer.
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class BoostAndBossTests
{
    [Fact]
    public void Level001SeedsItsBoostsAndEachOneShowsOnTheBoard()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level001");
            Assert.Equal(3, BoostManager.GetBoostInventoryCount(Boost.BoostType.RingOfFire));
            // The intro's second slot is the extra green peg: a blue peg turns green once the board is ready.
            Game.Execute("click BoostButton2");
            Game.Execute("click PlayButton");
            Game.Execute("wait 2");
            Assert.Equal(3, Pegs(Peg.Type.Green));
            Assert.Equal(2, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraGreenPegs));

            Game.Execute("click ExtraPurplePegsBoost");
            Assert.Equal(2, Managers.pegManager.purplePegsCount);
            Game.Execute("click RingOfFireBoost");
            Assert.True(Managers.objectRegistry.primaryShooter.nextBall.GetComponent<Ball>().ringOfFireEnabled);
            Assert.Contains("next ball: fire ball", ScreenPrinter.Describe());
            // Super master: the green peg (Peg72, the forced one) starts the power for its super turns.
            Game.Execute("click SuperMasterBoost");
            Game.Execute("drag GuideHit 310 641");
            Game.Execute("drag GuideHit 310 641");
            Game.Execute("tap TouchTarget");
            Assert.True(Managers.masterPowersManager.currentMasterPower.GetNumberOfTurnsLeftActive() >= 3);
            Assert.Equal(2, Pegs(Peg.Type.Purple) + Managers.pegManager.allPegsAndBricks.Count(p => p.IsTouched() && p.type == Peg.Type.Purple));
            foreach (var type in new[] { Boost.BoostType.ExtraPurplePegs, Boost.BoostType.RingOfFire, Boost.BoostType.SuperMaster })
            {
                Assert.Equal(2, BoostManager.GetBoostInventoryCount(type));
            }
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // The boost that unlocks on level001 has its tutorial in the intro dialog, shown on the first attempt until Next.
    [Fact]
    public void Level001IntroShowsTheNewBoostsTutorialUntilNext()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level001");
            Assert.Contains("Text: \"New boost: Extra Green Peg! Turn it on and a blue peg turns green when you play.\"",
                ScreenPrinter.DialogLines(Dialog("BoostTutorial")));
            Game.Execute("click BoostTutorial/NextButton");
            Assert.DoesNotContain("BoostTutorial", DialogNames());
            Game.Execute("click PlayButton");
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // The HUD's boost buttons start their boosts' tutorials: the new boost's once level001's first attempt is under way
    // (the button itself ends it), and the super master's reminder on level003 after a life lost there.
    [Fact]
    public void TheHudsBoostButtonsShowTheNewBoostsTutorialAndAReminder()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level001");
            Game.Execute("click PlayButton");
            Assert.Contains("Text: \"Tap the Extra Green Peg button below the board: a blue peg turns green.\"",
                ScreenPrinter.DialogLines(Dialog("BoostTutorial")));
            Game.Execute("click ExtraGreenPegsBoost");
            Assert.DoesNotContain("BoostTutorial", DialogNames());

            PersistedDataManager.instance.RecordLevelData("level001", 100000, 1);
            PersistedDataManager.instance.RecordLostLife("level003");
            PersistedDataManager.instance.UnlockLevel("level003");
            Application.LoadLevel("level003");
            Game.Execute("wait 3");
            Game.Execute("click PlayButton");
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("BoostTutorial")), line => line.StartsWith("Text: \"Stuck on the slide?"));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void Level002SeedsTheGuideTheNetAndTheBombTurnsAndLevel005ForcesThePyroBall()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level002");
            // SuperGuide is unlocked from the start and extra-seeded here; the intro's first slot uses it.
            Game.Execute("click BoostButton1");
            Game.Execute("click PlayButton");
            MasterPower bjorn = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
            Assert.True(bjorn.IsActive());
            Assert.Equal(3, bjorn.GetNumberOfTurnsLeftActive());
            Game.Execute("click EggNetBoost");
            Assert.Contains("egg net 3 turns", ScreenPrinter.Describe());
            Game.Execute("click TimeBombExtenderBoost");
            Assert.Equal(2, BoostManager.GetBoostInventoryCount(Boost.BoostType.TimeBombExtender));
            Assert.Equal(3, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBalls));

            // PyroBall is seeded on level005 and forced on as its board starts: every ball is a fire ball.
            PersistedDataManager.instance.UnlockLevel("level005");
            Application.LoadLevel("level005");
            Game.Execute("wait 3");
            Game.Execute("click PlayButton");
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.PyroBall));
            Assert.Contains("next ball: fire ball", ScreenPrinter.Describe());
            Game.Execute("tap TouchTarget");
            for (int i = 0; i < 10 && Managers.boardManager.state != BoardManager.State.ReadyToShoot; i++)
            {
                Game.Execute("wait 1");
            }
            Assert.Contains("next ball: fire ball", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void BuyingABoostWithEnoughCoinsSpendsThemAndTurnsItOn()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            StartLevel("level001");
            // A second attempt (the first offers only the new boost, with its tutorial).
            PersistedDataManager.instance.RecordLostLife("level001");
            Application.LoadLevel("level001");
            Game.Execute("wait 3");
            PersistedDataManager.instance.RecordCoinData(110);
            Game.Execute("click BoostButton1");
            Assert.Contains("Title: \"Super Guide\"", ScreenPrinter.DialogLines(Dialog("BoostConfirmationDialog")));
            Game.Execute("click BoostConfirmationDialog/CoinBuyButton");
            Assert.Contains("IntroDialog", DialogNames());
            Assert.Equal(50, PersistedDataManager.instance.GetCoinBalance());
            Game.Execute("click PlayButton");
            Assert.True(Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN));
            Assert.Equal(2, BoostManager.GetBoostInventoryCount(Boost.BoostType.SuperGuide));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheBossBattleTakesTurnsAndItsResultLeadsOnOrOffersAnUnpaidRematch()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            StartLevel("level009");
            Assert.Contains("Objective: \"Beat the boss!\"", ScreenPrinter.DialogLines(Dialog("IntroDialog")));
            Game.Execute("click PlayButton");
            BossBattleManager boss = Managers.bossBattleManager;
            Assert.Equal(MasterPowersManager.MasterPowerID.EVIL_BJORN, boss.bossMasterPower.masterPowerID);
            // The player's turn (after the coin flip, or after the boss's first shot): a rainbow ball from the boss-battle
            // button.
            WaitForThePlayersTurn();
            Game.Execute("click RainbowBallBoost");
            Assert.Contains("next ball: rainbow ball", ScreenPrinter.Describe());
            for (int i = 0; i < 60 && DialogNames().Length == 0; i++)
            {
                bool playersTurn = !boss.isBossControllingShooter && Managers.boardManager.state == BoardManager.State.ReadyToShoot;
                Game.Execute(playersTurn ? "tap TouchTarget" : "wait 1");
            }
            Assert.True(boss.aiTurnsTaken >= 1);
            Assert.True(Managers.bossScoreManager.runningTotalScore > 0);
            if (boss.IsPlayersScoreHigher())
            {
                // A win: the boss is the map's last level, so the end-of-game dialog comes first; then Next leaves the
                // boss level, which is recorded as beaten.
                Assert.Equal(new[] { "EndOfGameMasterDialog" }, DialogNames());
                Game.Execute("click EndOfGameOkButton");
                Assert.Contains("Title: \"You Win!\"", ScreenPrinter.DialogLines(Dialog("BossBattleResultDialog")));
                // The player's score is the level's best, whoever took the last shot.
                Assert.Equal(Managers.playerScoreManager.runningTotalScore, PersistedDataManager.instance.GetLevelMaxScore("level009"));
                Game.Execute("click BossBattleResultDialog/ConfirmButton");
                Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
                Assert.True(SharedManagers.levelManager.HasCompletedLevel("level009"));
                return;
            }
            Assert.True(DialogNames().SequenceEqual(new[] { "BossBattleResultDialog" }), ScreenPrinter.Describe());
            // A loss: the rematch offer, unpaid; then a rematch that the test pays for: three more rainbow balls and
            // the level again.
            Assert.Contains("Title: \"Evil Bjorn Wins!\"", ScreenPrinter.DialogLines(Dialog("BossBattleResultDialog")));
            Game.Execute("click BossBattleResultDialog/ConfirmButton");
            Assert.Contains("Round: \"Round 1 of 1\"", ScreenPrinter.DialogLines(Dialog("BossBattlePurchaseDialog")));
            Game.Execute("click BossBattlePurchaseDialog/BuyButton");
            Assert.Contains("Title: \"Payment Canceled\"", ScreenPrinter.DialogLines(Dialog("BossBattlePurchaseDialog")));
            Assert.Equal(2, BoostManager.GetBoostInventoryCount(Boost.BoostType.RainbowBall));
            // The offer comes back after a while.
            Game.Execute("wait 6");
            try
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Succeeded;
                Game.Execute("click BossBattlePurchaseDialog/BuyButton");
            }
            finally
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
            }
            Assert.True(5 == BoostManager.GetBoostInventoryCount(Boost.BoostType.RainbowBall), ScreenPrinter.Describe());
            Assert.Equal("level009", Application.loadedLevelName);
            Assert.Contains("IntroDialog", DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    static void WaitForThePlayersTurn()
    {
        for (int i = 0; i < 20 && (Managers.bossBattleManager.isBossControllingShooter || Managers.boardManager.state != BoardManager.State.ReadyToShoot); i++)
        {
            Game.Execute("wait 1");
        }
    }

    static int Pegs(Peg.Type type)
    {
        return Managers.pegManager.allPegsAndBricks.Count(peg => peg != null && !peg.IsTouched() && peg.type == type);
    }

    // Boots a new player, accepts the terms, opens the given level on the map (as if the levels before it were played)
    // and starts it: its intro dialog shows.
    static void StartLevel(string level)
    {
        Game.Boot();
        Game.Execute("click AcceptButton");
        PersistedDataManager.instance.UnlockLevel(level);
        Application.LoadLevel(Scenes.MetaMap);
        Game.Execute("wait 2");
        Game.Execute("click " + level);
        Assert.Equal(level, Application.loadedLevelName);
        Assert.Contains("IntroDialog", DialogNames());
    }
}
