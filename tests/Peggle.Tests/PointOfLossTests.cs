// The losing path of a level, played through the Host: a new player fires every ball of level000 away from the orange
// pegs and the point-of-loss dialog offers more balls. The store stand-in answers unpaid (the purchase ends cancelled,
// nothing granted), ending the game costs a life and a second start finds it lost; when a test makes the store pay,
// the bundle's balls are granted and used and play goes on.
using System;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class PointOfLossTests
{
    [Fact]
    public void AnUnpaidPurchaseGrantsNothingAndEndingTheGameCostsALifeThatStaysLost()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            BoardManager board = LoseAllBalls();

            Game.Execute("click PointOfLossDialog/BuyButton");
            Assert.Contains("Result: \"Purchase canceled.\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Assert.Equal(0, board.ballCount);
            Assert.Equal(BoardManager.State.ShotComplete, board.state);
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBallsPointOfLoss));

            Game.Execute("click PointOfLossDialog/EndGameButton");
            Assert.Equal(new[] { "PostLevelDialog" }, DialogNames());
            Assert.Contains("Outcome: \"Level Failed\"", ScreenPrinter.DialogLines(Dialog("PostLevelDialog")));
            Assert.Equal(4, PersistedDataManager.instance.GetLifeCount());

            // The second program start.
            test.Restart();
            Game.Boot();
            Assert.Equal(Scenes.MetaMap, Application.loadedLevelName);
            Assert.Equal(4, PersistedDataManager.instance.GetLifeCount());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void APaidPurchaseGrantsTheBallsAndPlayGoesOn()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            BoardManager board = LoseAllBalls();
            try
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Succeeded;
                Game.Execute("click PointOfLossDialog/BuyButton");
            }
            finally
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
            }
            Assert.Contains("Result: \"Purchase complete!\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Game.Execute("click PointOfLossDialog/OkButton");

            Assert.Empty(DialogNames());
            Assert.Equal(BoardManager.State.ReadyToShoot, board.state);
            Assert.True(board.ballCount > 0, "balls left: " + board.ballCount);
            // The bundle's extra balls were granted and used at once, not left in the inventory.
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.ExtraBallsPointOfLoss));
            Assert.Equal(5, PersistedDataManager.instance.GetLifeCount());
            Assert.True(PersistedDataManager.instance.GetBoughtPOLPurchase());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void AFailedPurchaseIsNotRecordedAsBought()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        string[] logged = Play(() =>
        {
            LoseAllBalls();
            try
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Failed;
                Game.Execute("click PointOfLossDialog/BuyButton");
            }
            finally
            {
                NimbleBridge_MTX.TestNextPurchase = NimbleBridge_MTX.PurchaseOutcome.Cancelled;
            }
            Assert.Contains("Result: \"Purchase failed.\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
            Assert.False(PersistedDataManager.instance.GetBoughtPOLPurchase());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheCoinStoreOpenedForTooFewCoinsLeavesOneAdButtonAndOneConfirmation()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            LoseAllBalls();
            Game.Execute("click PointOfLossDialog/CoinBuyButton");
            Game.Execute("click CoinStore/CloseButton");
            Assert.Equal(new[] { "PointOfLossDialog", "AdsPopUpButton" }, DialogNames());
            Game.Execute("click AdsPopUpButton");
            Assert.Equal(new[] { "PointOfLossDialog", "AdsPopUpButton", "AdsConfirmation" }, DialogNames());
            Game.Execute("click AdsConfirmation/OkButton");
            Assert.Empty(DialogNames());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // Boots a new player, accepts the terms and fires every ball of level000 far to the left until the point-of-loss
    // dialog shows.
    static BoardManager LoseAllBalls()
    {
        Game.Boot();
        Game.Execute("click AcceptButton");
        PassFirstLevelIntro();
        Assert.Equal(Scenes.TutorialLevel, Application.loadedLevelName);
        BoardManager board = Managers.boardManager;
        Game.Execute("drag GuideHit 40 300");
        Game.Execute("drag GuideHit 40 300");
        for (int taps = 0; DialogNames().Length == 0 && taps < 40; taps++)
        {
            Game.Execute("tap TouchTarget");
        }
        // With the rewarded video's button beside it (the ads A/B test is on in the server data).
        Assert.Equal(new[] { "PointOfLossDialog", "AdsPopUpButton" }, DialogNames());
        Assert.Contains("Header: \"Out of Balls!\"", ScreenPrinter.DialogLines(Dialog("PointOfLossDialog")));
        Assert.Equal(0, board.ballCount);
        Assert.True(Managers.pegManager.GetNumberOfRedPegsLeft() > 0);
        Assert.Equal(5, PersistedDataManager.instance.GetLifeCount());
        return board;
    }
}
