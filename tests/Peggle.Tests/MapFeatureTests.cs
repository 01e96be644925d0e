// The meta map's own jobs, played through the Host from a new player's start: the player loses level000 and goes back
// to the map. With no life left the map's level node opens the life bank instead of the level, and a life comes back
// when the (real-clock) refill time has passed; the coin store opens from the map's coin button and the store stand-in
// answers unpaid, so the balance stays; a coin pack that the test pays, left ungranted, is granted on the next start.
using System;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class MapFeatureTests
{
    [Fact]
    public void WithoutALifeTheNodeOpensTheLifeBankAndALifeComesBackAfterTheRefillTime()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            LoseLevelAndGoToTheMap();
            PersistedDataManager pdm = PersistedDataManager.instance;
            pdm.RecordLifeData(0, DateTime.UtcNow.AddMinutes(10));

            Game.Execute("click " + Scenes.TutorialLevel);
            Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
            Assert.Equal(new[] { "LifeBankDialog", "AdsPopUpButton" }, DialogNames());
            Game.Execute("click LifeBankDialog/BuyLivesButton");
            // Unpaid: the store ends the purchase cancelled (or failed), nothing is granted.
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("LifeBankDialog")), line => line == "Result: \"Purchase canceled.\"" || line == "Result: \"Purchase failed.\"");
            Assert.Equal(0, pdm.GetLifeCount());
            Game.Execute("click LifeBankDialog/CloseButton");

            // Regeneration reads the device's UTC clock, not game time: the next-life time is put in the past.
            pdm.RecordLifeData(0, DateTime.UtcNow.AddSeconds(-1));
            Game.Execute("wait 1");
            Assert.Equal(1, pdm.GetLifeCount());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheCoinStoreOpensFromTheMapAndAnUnpaidPurchaseKeepsTheBalance()
    {
        using TestWorld test = new TestWorld();
        // Coins shown (the A/B test, on in the server data), and with them the map's coin button.
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            LoseLevelAndGoToTheMap();
            long balance = PersistedDataManager.instance.GetCoinBalance();

            Game.Execute("click AddCoinsButton");
            Assert.Equal(new[] { "CoinStore" }, DialogNames());
            string[] store = ScreenPrinter.DialogLines(Dialog("CoinStore")).ToArray();
            Assert.Equal(5, store.Count(line => line.Contains("[BuyCoinsButton]")));
            Assert.Contains("Price: \"$0.99\"", store);

            Game.Execute("click BuyCoinsButton");
            Assert.Single(DialogNames(), name => name == "CoinPurchaseFailed");
            Assert.Equal(balance, PersistedDataManager.instance.GetCoinBalance());
            Game.Execute("click CoinPurchaseFailed/CloseButton");
            Game.Execute("click CoinStore/CloseButton");
            Assert.Empty(DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void ACoinPackPaidButNotGrantedIsGrantedOnTheNextStartAndItsMetricPosted()
    {
        using TestWorld test = new TestWorld();
        string server = test.UseServerCopy();
        string[] logged = Play(() =>
        {
            LoseLevelAndGoToTheMap();
            Game.Execute("click AddCoinsButton");
            try
            {
                // The game's own debug delay between payment and grant: the program ends before the grant.
                TransactionManager.grantDelay = 1000f;
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Succeeded;
                Game.Execute("click BuyCoinsButton");
            }
            finally
            {
                TransactionManager.grantDelay = 0f;
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
            }
            long balance = PersistedDataManager.instance.GetCoinBalance();

            test.Restart();
            Game.Boot();
            Assert.Equal(balance + 100, PersistedDataManager.instance.GetCoinBalance());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
        string posted = System.IO.File.ReadAllText(System.IO.Path.Combine(server, "copernicus.example", "metrics.posted"));
        Assert.Contains(posted.Split('}'), metric => metric.Contains("\"eventID\":\"2642\"") && metric.Contains("\"param3\":\"CoinsDeferred\""));
    }

    // Boots a new player, accepts the terms, fires every ball of level000 far to the left, ends the game and closes the
    // post-level dialog: back on the map.
    static void LoseLevelAndGoToTheMap()
    {
        Game.Boot();
        Game.Execute("click AcceptButton");
        PassFirstLevelIntro();
        Assert.Equal(Scenes.TutorialLevel, Application.loadedLevelName);
        Game.Execute("drag GuideHit 40 300");
        Game.Execute("drag GuideHit 40 300");
        for (int taps = 0; DialogNames().Length == 0 && taps < 40; taps++)
        {
            Game.Execute("tap TouchTarget");
        }
        Game.Execute("click PointOfLossDialog/EndGameButton");
        Game.Execute("click PostLevelDialog/CloseButton");
        Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
        Assert.Empty(DialogNames());
    }
}
