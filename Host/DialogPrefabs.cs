// The larger dialog prefabs: the intro dialog of a level (stars, level name, objectives, master, three boost slots,
// Play / Close), the point-of-loss dialog (out of balls: use or buy more, or end the game), the life bank (out of
// lives), and the ad button / ad confirmation that these dialogs may add.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class DialogPrefabs
    {
        public const string IntroDialog = "Host/IntroDialog";
        public const string PointOfLossDialog = "Host/PointOfLossDialog";
        public const string LifeBankDialog = "Host/LifeBankDialog";
        public const string AdsPopUpButton = "Host/AdsPopUpButton";
        public const string AdsConfirmation = "Host/AdsConfirmation";

        public static void RegisterAll()
        {
            Prefabs.Register(IntroDialog, IntroDialogPrefab);
            Prefabs.Register(PointOfLossDialog, PointOfLossDialogPrefab);
            Prefabs.Register(LifeBankDialog, LifeBankDialogPrefab);
            Prefabs.Register(AdsPopUpButton, AdsPopUpButtonPrefab);
            Prefabs.Register(AdsConfirmation, AdsConfirmationPrefab);
        }

        private static GameObject IntroDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("IntroDialog");
            GUIIntroDialog dialog = go.AddComponent<GUIIntroDialog>();
            dialog.levelNameText = Build.Label(go, "LevelName");
            dialog.filledStars = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                Build.UISprite(go, "EmptyStar" + (i + 1));
                dialog.filledStars[i] = Build.Inactive(Build.UISprite(go, "Star" + (i + 1)).gameObject);
            }
            dialog.objectivesText = new[] { Build.Label(go, "PointsObjective"), Build.Label(go, "Objective") };
            dialog.objectiveIconPlaceholder = Build.Obj("ObjectiveIcon", go).AddComponent<UI2DSprite>();
            dialog.characterPlaceholder = Build.Obj("Character", go);
            dialog.stageRemixMasterIcon = Build.UISprite(go, "StageRemixMaster").gameObject;
            dialog.nextMasterButton = Build.Button(go, "NextMasterButton", dialog, "OnNextMasterButtonClick").gameObject;
            dialog.previousMasterButton = Build.Button(go, "PreviousMasterButton", dialog, "OnPrevMasterButtonClick").gameObject;
            dialog.selectableBoostTypes = new[] { Boost.BoostType.ExtraBalls, Boost.BoostType.SuperGuide, Boost.BoostType.RingOfFire, Boost.BoostType.ExtraGreenPegs };
            dialog.introDialogBoosts = new List<IntroDialogBoost>();
            for (int i = 1; i <= 3; i++)
            {
                dialog.introDialogBoosts.Add(BoostSlot(go, dialog, i));
            }
            dialog.pyroBallBadge = Build.Inactive(Build.UISprite(go, "PyroBallBadge").gameObject);
            dialog.lifeUIPrefab = Build.Prefab(LevelPrefabs.LifeUI);
            dialog.adsButtonPrefab = Build.Prefab(AdsPopUpButton);
            dialog.adsConfirmationPrefab = Build.Prefab(AdsConfirmation);
            dialog.targetWidgets = new UIWidget[] { Build.UISprite(go, "Background") };
            Build.Label(Build.Button(go, "PlayButton", dialog, "OnPlayButtonRelease").gameObject, "PlayLabel", "Play");
            Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            Tutorials.AddBoostTutorials(go);
            return go;
        }

        // A boost slot of the intro dialog: the boost's button (toggles it on for this level), its locked look, how
        // many the player has, a tick when it is on, and a buy icon when there are none left.
        private static IntroDialogBoost BoostSlot(GameObject dialogObject, GUIIntroDialog dialog, int number)
        {
            GameObject slot = Build.Obj("Boost" + number, dialogObject);
            var boost = new IntroDialogBoost();
            boost.unlockedButton = Build.Button(slot, "BoostButton" + number, dialog, "OnBoostButton" + number + "Toggle");
            boost.lockedButton = Build.Button(slot, "LockedBoost" + number, null, null);
            boost.iconSprite = Build.UISprite(boost.unlockedButton.gameObject, "BoostIcon" + number);
            boost.counter = Build.Obj("BoostCounter" + number, slot);
            boost.counterText = Build.Label(boost.counter, "BoostCount" + number);
            boost.check = Build.Inactive(Build.UISprite(slot, "BoostOn" + number).gameObject);
            boost.buyIcon = Build.UISprite(slot, "BuyBoost" + number).gameObject;
            return boost;
        }

        // Shown when the balls run out (or a time bomb / an egg is about to end the level): use or buy the boost that
        // keeps the level going, or end it. The bundle variant shows the bonus items of the offer.
        private static GameObject PointOfLossDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("PointOfLossDialog");
            GUIPointOfLossDialog dialog = go.AddComponent<GUIPointOfLossDialog>();
            dialog.headerText = Build.Label(go, "Header");
            dialog.objectiveText = Build.Label(go, "ObjectiveLeft");
            dialog.objectiveIconPlaceholder = Build.Obj("ObjectiveIcon", go).AddComponent<UI2DSprite>();
            dialog.primaryBoostIcon = Build.UISprite(go, "BoostIcon");
            dialog.boostCounterBg = Build.Obj("BoostCounterBg", go);
            dialog.boostCounterText = Build.Label(dialog.boostCounterBg, "BoostCount");
            dialog.resultText = Build.Label(go, "Result");
            dialog.resultText.gameObject.SetActive(false);
            dialog.moneyBuyButton = Build.Button(go, "BuyButton", dialog, "OnAddBallsClicked").gameObject;
            dialog.buyButtonTextManager = dialog.moneyBuyButton.AddComponent<BuyButtonTextWrangler>();
            dialog.buyButtonTextManager.buttonText = Build.Label(dialog.moneyBuyButton, "BuyLabel");
            dialog.coinBuyButton = Build.Button(go, "CoinBuyButton", dialog, "OnAddBallsClicked").gameObject;
            dialog.coinAmount = Build.Label(dialog.coinBuyButton, "CoinAmount");
            dialog.retryButton = Build.Button(go, "RetryButton", dialog, "OnAddBallsClicked").gameObject;
            dialog.retryButton.SetActive(false);
            dialog.endGameButton = Build.Button(go, "EndGameButton", dialog, "OnEndGameClicked").gameObject;
            Build.Label(dialog.endGameButton, "EndGameLabel", "End Game");
            dialog.okButton = Build.Button(go, "OkButton", dialog, "DoDestroy").gameObject;
            dialog.okButton.SetActive(false);
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnEndGameClicked").gameObject;
            dialog.bonusArea = Build.Obj("BonusArea", go);
            dialog.singleBonusItemRoot = Build.Obj("SingleBonus", dialog.bonusArea);
            dialog.singleBonusItemSprite = Build.UISprite(dialog.singleBonusItemRoot, "SingleBonusIcon");
            dialog.singleBonusItemText = Build.Label(dialog.singleBonusItemRoot, "SingleBonusCount");
            dialog.multiBonusItemRoot = Build.Obj("MultiBonus", dialog.bonusArea);
            dialog.multiBonusItemSprites = new UISprite[3];
            dialog.multiBonusItemTexts = new UILabel[3];
            for (int i = 0; i < 3; i++)
            {
                dialog.multiBonusItemSprites[i] = Build.UISprite(dialog.multiBonusItemRoot, "BonusIcon" + (i + 1));
                dialog.multiBonusItemTexts[i] = Build.Label(dialog.multiBonusItemRoot, "BonusCount" + (i + 1));
            }
            dialog.lifeUIPrefab = Build.Prefab(LevelPrefabs.LifeUI);
            dialog.adsButtonPrefab = Build.Prefab(AdsPopUpButton);
            dialog.adsConfirmationPrefab = Build.Prefab(AdsConfirmation);
            return go;
        }

        // The life bank: lives, time to the next life, buy more, ask friends, the full-lives notification box.
        private static GameObject LifeBankDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("LifeBankDialog");
            GUILifeBankDialog dialog = go.AddComponent<GUILifeBankDialog>();
            dialog.titleText = Build.Label(go, "Title");
            dialog.timeToNextLife = Build.Label(go, "TimeToNextLife");
            dialog.nextLifeTime = Build.Label(go, "NextLifeTime");
            dialog.resultText = Build.Label(go, "Result");
            dialog.signInText = Build.Label(go, "SignIn").gameObject;
            dialog.moneyBuyButton = Build.Button(go, "BuyLivesButton", dialog, "OnMoreLivesButtonRelease").gameObject;
            dialog.buyButtonTextManager = dialog.moneyBuyButton.AddComponent<BuyButtonTextWrangler>();
            dialog.buyButtonTextManager.buttonText = Build.Label(dialog.moneyBuyButton, "BuyLivesLabel");
            dialog.coinBuyButton = Build.Button(go, "CoinBuyLivesButton", dialog, "OnMoreLivesButtonRelease").gameObject;
            dialog.coinAmount = Build.Label(dialog.coinBuyButton, "CoinAmount");
            dialog.askButton = Build.Button(go, "AskFriendsButton", dialog, "OnAskFriendsButtonRelease").gameObject;
            dialog.facebookDialogPrefab = Build.Prefab(MapPrefabs.FacebookLoginDialogPath);
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            GameObject checkbox = Build.Obj("LivesNotifications", go);
            Build.Box(checkbox, 50f, 50f);
            dialog.livesNotificationCheckbox = checkbox.AddComponent<UIToggle>();
            dialog.livesNotificationCheckbox.onChange.Add(new EventDelegate(dialog, "OnNotifcationCheckboxToggle"));
            dialog.adsButtonPrefab = Build.Prefab(AdsPopUpButton);
            dialog.adsConfirmationPrefab = Build.Prefab(AdsConfirmation);
            return go;
        }

        // The "watch a video for a reward" button (anchored on screen) with one icon a reward.
        private static GameObject AdsPopUpButtonPrefab()
        {
            GameObject go = Prefabs.DialogRoot("AdsPopUpButton");
            go.AddComponent<UIAnchor>();
            Build.Box(go, 200f, 80f);
            AdsPopUpButton ads = go.AddComponent<AdsPopUpButton>();
            ads.button = go.AddComponent<UIButton>();
            ads.button.onClick.Add(new EventDelegate(ads, "OnButtonClicked"));
            ads.label = Build.Label(go, "AdsLabel");
            ads.livesIcon = Build.UISprite(go, "LivesIcon").gameObject;
            ads.extraBallsIcon = Build.UISprite(go, "ExtraBallsIcon").gameObject;
            ads.extraGreenPegsIcon = Build.UISprite(go, "ExtraGreenPegsIcon").gameObject;
            ads.superGuideIcon = Build.UISprite(go, "SuperGuideIcon").gameObject;
            ads.ringOfFireIcon = Build.UISprite(go, "RingOfFireIcon").gameObject;
            ads.timeBombExtenderIcon = Build.UISprite(go, "TimeBombExtenderIcon").gameObject;
            return go;
        }

        // After a rewarded video: what was earned, and OK.
        private static GameObject AdsConfirmationPrefab()
        {
            GameObject go = Prefabs.DialogRoot("AdsConfirmation");
            AdsConfirmation confirmation = go.AddComponent<AdsConfirmation>();
            confirmation.label = Build.Label(go, "RewardLabel");
            confirmation.livesIcon = Build.UISprite(go, "LivesIcon").gameObject;
            confirmation.extraBallsIcon = Build.UISprite(go, "ExtraBallsIcon").gameObject;
            confirmation.extraGreenPegsIcon = Build.UISprite(go, "ExtraGreenPegsIcon").gameObject;
            confirmation.superGuideIcon = Build.UISprite(go, "SuperGuideIcon").gameObject;
            confirmation.ringOfFireIcon = Build.UISprite(go, "RingOfFireIcon").gameObject;
            confirmation.timeBombExtenderIcon = Build.UISprite(go, "TimeBombExtenderIcon").gameObject;
            Build.Button(go, "OkButton", confirmation, "onButtonClicked");
            return go;
        }
    }
}
