// The services and settings as a new player meets them through the Host: the forced update, the A/B data, metrics,
// local notifications, rewarded videos, coin buying and purchase recovery at the point of loss, the debug menu and
// displays, and the device pausing the game.
using System;
using System.IO;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void TheForcedUpdateAlertShowsItsTextAndItsButtonOpensTheStore()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWith("tunableData.json", "\"appMinVersion_android\": \"1.0\"", "\"appMinVersion_android\": \"9.0\"");
        string[] logged = Play(() =>
        {
            Game.Boot();
            string screen = ScreenPrinter.Describe();
            Assert.True(screen.Contains("alert: Update Required | A new version of Peggle is available."), screen);
            Game.Execute("alert ok");
            Assert.Contains("opened: https://store.example/apps/details?id=com.example.peggle", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheLifeRechargeOfTheABDataIsUsed()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWith("abTestData.json", "\"life_recharge\": \"30\"", "\"life_recharge\": \"2\"");
        string[] logged = Play(() =>
        {
            QuitLevel000();
            Assert.Equal(4, LifeManager.instance.GetLifeCount());
            Assert.InRange(LifeManager.instance.GetTimeUntilNextLife().TotalMinutes, 1.5, 2.0);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheGamesCustomEventsArePosted()
    {
        using TestWorld test = new TestWorld();
        string server = test.UseServerCopy();
        string[] logged = Play(() =>
        {
            QuitLevel000();
            Game.Execute("wait 5");
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
        string posted = File.ReadAllText(Path.Combine(server, "copernicus.example", "metrics.posted"));
        // The pause menu's "confirm restart" event, sent once the throttles are loaded (an unlisted type is then dropped).
        Assert.Contains(posted.Split('}'), metric => metric.Contains("\"MetricsType\":\"PELBERIXCustomEvent\"") && metric.Contains("\"param2\":\"confirm_restart\""));
    }

    [Fact]
    public void LosingALifeWithNotificationsOnSchedulesOneThatArrivesWhenDue()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWith("abTestData.json", "\"life_recharge\": \"30\"", "\"life_recharge\": \"1\"");
        int received = 0;
        string[] logged = Play(() =>
        {
            Game.Boot();
            // What the life bank's checkbox sets.
            Preferences.SetPreference(Preferences.getLivesNotifications, true);
            LocalNotificationManager.GetInstance().OnLocalNotifications += data => received = data.numericCategory;
            QuitLevel000(false);
            Assert.Matches("notification #1 in (5[0-9]|60) s \"Your lives are full!", ScreenPrinter.Describe());
            Game.Execute("wait 61");
            Assert.DoesNotContain("notification #1", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
        Assert.Equal((int)LocalNotificationManager.NotificationCategory.LivesFull, received);
    }

    [Fact]
    public void ARestartWithTwoLivesMissingSchedulesTheNoticeWhenAllAreBack()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWith("abTestData.json", "\"life_recharge\": \"30\"", "\"life_recharge\": \"1\"");
        string[] logged = Play(() =>
        {
            Game.Boot();
            Preferences.SetPreference(Preferences.getLivesNotifications, true);
            QuitLevel000(false);
            QuitLevel000(false);
            Assert.Equal(3, PersistedDataManager.instance.GetLifeCount());
            test.Restart();
            Game.Boot();
            // The next life in a minute, the other one a minute later.
            Assert.Matches("notification #1 in (1[01][0-9]|120) s \"Your lives are full!", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void ARewardedVideoAtThePointOfLossPlaysAndGrantsBallsWithinItsCap()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            BoardManager board = LoseAllBalls();
            Game.Execute("click AdsPopUpButton");
            Assert.Contains("AdsConfirmation", DialogNames());
            Game.Execute("click AdsConfirmation/OkButton");
            Assert.Empty(DialogNames());
            Assert.Equal(BoardManager.State.ReadyToShoot, board.state);
            Assert.Equal(AdsPopUpButton.EXTRA_BALLS_POL_NUM, board.ballCount);

            // The point-of-loss cap (two videos): the second loss offers one more, the third none.
            FireUntilADialogShows();
            Assert.Equal(new[] { "PointOfLossDialog", "AdsPopUpButton" }, DialogNames());
            Game.Execute("click AdsPopUpButton");
            Game.Execute("click AdsConfirmation/OkButton");
            FireUntilADialogShows();
            Assert.Equal(new[] { "PointOfLossDialog" }, DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheIntroDialogOffersARewardedVideo()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            LevelFeatureTests.PlayToTheEnd(Managers.boardManager);
            Game.Execute("click PostLevelDialog/CloseButton");
            Game.Execute("click level001");
            Assert.Equal(new[] { "IntroDialog", "BoostTutorial", "AdsPopUpButton" }, DialogNames());
            Game.Execute("click AdsPopUpButton");
            Assert.Contains("AdsConfirmation", DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheFriendSelectorOpensFromTheLifeBankAndSendsAndTheFriendsFacesShowOnTheMap()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            QuitLevel000();
            Game.Execute("click SettingsButton");
            Game.Execute("click HomeButton");
            Game.Execute("link pegglex://facebook");
            Assert.Contains("friend on Node level001: picture shown", ScreenPrinter.Describe());

            Game.Execute("click LifeButton");
            Game.Execute("click AskFriendsButton");
            Assert.Contains("FriendName: \"Alex Friend\"", ScreenPrinter.DialogLines(Dialog("FriendSelectorDialog")));
            Game.Execute("click SendButton");
            Assert.Contains("Status: \"Sent!\"", ScreenPrinter.DialogLines(Dialog("FriendSelectorDialog")));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void WithNoVideoReadyNoneIsOffered()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        Supersonic.AdsAvailable = AdColony.AdsAvailable = false;
        try
        {
            string[] logged = Play(() => LoseAllBalls());
            Assert.True(logged.Length == 0, string.Join("\n", logged));
            Assert.Equal(new[] { "PointOfLossDialog" }, DialogNames());
        }
        finally
        {
            Supersonic.AdsAvailable = AdColony.AdsAvailable = true;
        }
    }

    [Fact]
    public void AVideoThatFailsToShowAnswersThePointOfLossDialog()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        int? result = null;
        try
        {
            string[] logged = Play(() =>
            {
                LoseAllBalls();
                SharedManagers.adsMediatorManager.OnRewardVideoResultChanged += (type, credit) => result = credit;
                // The video was offered, but none is left when it is asked to play.
                Supersonic.AdsAvailable = false;
                Game.Execute("click AdsPopUpButton");
            });
            Assert.True(logged.Length == 0, string.Join("\n", logged));
        }
        finally
        {
            Supersonic.AdsAvailable = true;
        }
        Assert.Equal(-1, result);
        Assert.Equal(new[] { "PointOfLossDialog", "AdsPopUpButton" }, DialogNames());
    }

    [Fact]
    public void CoinBuyingAtThePointOfLossSpendsCoins()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            BoardManager board = LoseAllBalls(100);
            Game.Execute("click CoinBuyButton");
            Assert.Equal(40, PersistedDataManager.instance.GetCoinBalance());
            Assert.True(board.ballCount > 0);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void APaidTransactionLeftUnfinishedIsRecoveredOnTheNextStart()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            LoseAllBalls();
            try
            {
                // The game's own debug delay between payment and grant: the program ends before the grant.
                TransactionManager.grantDelay = 1000f;
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Succeeded;
                Game.Execute("click PointOfLossDialog/BuyButton");
            }
            finally
            {
                TransactionManager.grantDelay = 0f;
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
            }
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBallsPointOfLoss));

            test.Restart();
            Game.Boot();
            Assert.True(BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBallsPointOfLoss) > 0);
            Assert.Empty(NimbleBridge_MTX.GetComponent().GetRecoveredTransactions());
            Assert.Empty(File.ReadAllLines(Path.Combine(test.DataPath, "NimbleMTX.txt")));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void EachDebugMenuItemIsReachedByItsLabelAndTheFramerateShows()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            Game.Execute("click Menu");
            Assert.Contains("[Delete save data]", ScreenPrinter.Describe());
            Game.Execute("click Show framerate");
            Assert.True(Preferences.GetPreference(Preferences.showFramerate));
            Assert.Matches("framerate: [0-9]+", ScreenPrinter.Describe());
            Game.Execute("click Select Level");
            Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheDevicePausingAndResumingTheGamePausesAndResumesItsSound()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            Game.Execute("device pause");
            Assert.Equal("Pause_All_Global", AkSoundEngine.PostedEvents.Last());
            Game.Execute("device resume");
            Assert.Contains("Resume_All_Global", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // A new player (with that many coins) in level000 fires every ball far to the left until the point-of-loss dialog shows.
    static BoardManager LoseAllBalls(long coins = 0)
    {
        Game.Boot();
        if (coins > 0) PersistedDataManager.instance.RecordCoinData(coins);
        Game.Execute("click AcceptButton");
        PassFirstLevelIntro();
        Game.Execute("drag GuideHit 40 300");
        Game.Execute("drag GuideHit 40 300");
        FireUntilADialogShows();
        Assert.Contains("PointOfLossDialog", DialogNames());
        return Managers.boardManager;
    }

    static void FireUntilADialogShows()
    {
        for (int taps = 0; DialogNames().Length == 0 && taps < 40; taps++)
        {
            Game.Execute("tap TouchTarget");
        }
    }

    // A new player fires one ball in level000 and quits it from the pause menu: a life is lost.
    static void QuitLevel000(bool boot = true)
    {
        if (boot) Game.Boot();
        Game.Execute("click AcceptButton");
        PassFirstLevelIntro();
        Game.Execute("tap TouchTarget");
        Game.Execute("click SettingsButton");
        Game.Execute("click ReplayButton");
        Game.Execute("click QuitButton");
    }
}
