// Prefabs of the global objects and the meta map: the loading spinner (LevelManager's scene transition), the map HUDs,
// the player indicator, the age gate / terms dialogs, the Facebook login dialog, the message center and the coin store.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class MapPrefabs
    {
        public static GameObject LoadingSpinner()
        {
            GameObject go = Build.Obj("LoadingSpinner", null, 0f, 0f, -5f);
            LoadingSpinner spinner = go.AddComponent<LoadingSpinner>();
            spinner.whiteFillSprite = Build.Sprite(go, "WhiteFill");
            Build.Sprite(go, "Spinner");
            spinner.startScale = 0.01f;
            spinner.endScale = 1f;
            spinner.transitionTime = 0.3f;
            spinner.pulseTime = 0.3f;
            spinner.pulseAmount = 0.1f;
            spinner.transitionOutDelay = 0.2f;
            spinner.loadingSpinnerMaterial = new Material((Shader)null) { name = "LoadingSpinner" };
            spinner.loadingTextHelper = Build.Prefab(Prefabs.LoadingText);
            return go;
        }

        // The "Loading..." text drawn into the spinner's texture by its own camera.
        public static GameObject LoadingText()
        {
            GameObject go = Build.Obj("LoadingText");
            Build.Text(go, "Text");
            GameObject cam = Build.Obj("TextCamera", go, 0f, 0f, -1f);
            cam.AddComponent<Camera>().orthographic = true;
            return go;
        }

        // The map HUD: lives (hearts, timer, count), the messages buttons, the overscroll indicators and an input
        // blocker; the coins variant also shows the coin balance.
        public static GameObject Hud(bool withCoins)
        {
            GameObject go = Build.Obj(withCoins ? "MapHUDCoins" : "MapHUD");
            MetaMapHUD hud = go.AddComponent<MetaMapHUD>();
            hud.messagesFacebookButton = Build.Button(go, "MessagesFacebookButton", hud, "OnMessageButtonRelease").gameObject;
            hud.messagesButton = Build.Inactive(Build.Button(go, "MessagesButton", hud, "OnMessageButtonRelease").gameObject);
            hud.messageCountText = Build.Label(hud.messagesButton, "MessageCount");
            hud.inputBlocker = Build.Inactive(Build.Obj("HudInputBlocker", go));
            hud.overscrollIndicatorTop = Build.UISprite(go, "OverscrollTop");
            hud.overscrollIndicatorBottom = Build.UISprite(go, "OverscrollBottom");

            GameObject lives = Build.Obj("Lives", go);
            MetaMapLifeUI lifeUI = lives.AddComponent<MetaMapLifeUI>();
            GameObject hearts = Build.Obj("Hearts", lives);
            lifeUI.emptyLifeHearts = new List<GameObject>();
            lifeUI.filledLifeHearts = new List<GameObject>();
            for (int i = 0; i < LifeManager.DefaultMaxLives; i++)
            {
                lifeUI.emptyLifeHearts.Add(Build.UISprite(hearts, "EmptyHeart" + (i + 1)).gameObject);
                lifeUI.filledLifeHearts.Add(Build.UISprite(hearts, "Heart" + (i + 1)).gameObject);
            }
            lifeUI.lifeTimerText = Build.Label(lives, "LifeTimer");
            lifeUI.lifeCountText = Build.Label(lives, "LifeCount");
            lifeUI.extraLifeEffectPrefab = Build.Prefab(Prefabs.NodeEffect);
            Build.Button(lives, "LifeButton", lifeUI, "OnLifeButtonRelease");
            // Facebook connect / disconnect beside the hearts (MetaMapUIController.FacebookLogin).
            lifeUI.facebookButton = Build.Button(lives, "FacebookButton", lifeUI, "OnFacebookButtonRelease").gameObject;
            HeartUIHelper heartHelper = lives.AddComponent<HeartUIHelper>();
            heartHelper.heartUI = hearts;
            heartHelper.masterHeartUI = Build.Obj("MasterHeart", lives);
            MasterHeartHUD masterHeart = heartHelper.masterHeartUI.AddComponent<MasterHeartHUD>();
            masterHeart.expireLevelTextID = "MasterHeartExpireLevel";
            masterHeart.expireLevelText = Build.Label(heartHelper.masterHeartUI, "MasterHeartExpire");
            Build.Button(heartHelper.masterHeartUI, "MasterHeartHelpButton", masterHeart, "OnHelpButtonClicked");
            Build.Button(go, "SettingsButton", hud, "OnSettingsButtonRelease");

            if (withCoins)
            {
                GameObject coins = Build.Obj("Coins", go);
                MetaMapCoinUI coinUI = coins.AddComponent<MetaMapCoinUI>();
                coinUI.coinBalance = Build.Label(coins, "CoinBalance");
                coinUI.saleTimer = Build.Obj("SaleTimer", coins);
                coinUI.timeLabel = Build.Label(coinUI.saleTimer, "SaleTime");
                Build.Button(coins, "AddCoinsButton", coinUI, "OnAddCoinPressed");
                hud.currencyUI = coins;
            }
            return go;
        }

        // The "you are here" marker that the map moves to the focused node.
        public static GameObject Indicator()
        {
            GameObject go = Build.Obj("PlayerIndicator", null, 0f, 0f, -0.5f);
            MetaMapIndicator indicator = go.AddComponent<MetaMapIndicator>();
            indicator.profilePicPlaceholder = Build.Sprite(go, "ProfilePic").gameObject;
            indicator.youText = Build.Text(go, "You", "YOU").gameObject;
            return go;
        }

        public const string FacebookLoginDialogPath = "Host/FacebookLoginDialog";
        public const string MessageCenterDialogPath = "Host/MessageCenterDialog";
        public const string MessageCenterRowPath = "Host/MessageCenterRow";
        public const string FriendIndicatorPath = "Host/FriendIndicator";
        public const string CoinStorePath = "Host/CoinStore";
        public const string CoinStoreRowPath = "Host/CoinStoreRow";
        public const string CoinPurchaseSuccessPath = "Host/CoinPurchaseSuccess";
        public const string CoinPurchaseFailedPath = "Host/CoinPurchaseFailed";

        public static void RegisterAll()
        {
            Prefabs.Register(FacebookLoginDialogPath, FacebookLoginDialog);
            Prefabs.Register(MessageCenterDialogPath, MessageCenterDialog);
            Prefabs.Register(MessageCenterRowPath, MessageCenterRow);
            Prefabs.Register(FriendIndicatorPath, FriendIndicator);
            Prefabs.Register(CoinStorePath, CoinStore);
            Prefabs.Register(CoinStoreRowPath, CoinStoreRow);
            Prefabs.Register(CoinPurchaseSuccessPath, CoinPurchaseSuccess);
            Prefabs.Register(CoinPurchaseFailedPath, CoinPurchaseFailed);
        }

        // "Connect to Facebook" (from the map's HUD button): the title, the reward line, Connect and Close.
        public static GameObject FacebookLoginDialog()
        {
            GameObject go = Prefabs.DialogRoot("FacebookLoginDialog");
            GUIFacebookLoginDialog dialog = go.AddComponent<GUIFacebookLoginDialog>();
            dialog.dialogTitle = Build.Label(go, "Title");
            dialog.contentLines = new[] { Build.Label(go, "Reward", "Connect to Facebook and get an extra life!") };
            dialog.fbButton = Build.Button(go, "ConnectButton", dialog, "OnFacebookButtonRelease");
            dialog.buttonText = Build.Label(dialog.fbButton.gameObject, "ConnectLabel", "Connect");
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            return go;
        }

        // A friend's picture on the node of the furthest level they played (a tap fans the stack out), or the
        // "+N more" text of the friends beyond the node's maximum.
        public static GameObject FriendIndicator()
        {
            GameObject go = Build.Obj("FriendIndicator", null, 0.6f, 0.6f, -0.2f);
            MetaMapFriendIndicator indicator = go.AddComponent<MetaMapFriendIndicator>();
            tk2dUIItem pic = Build.Item(go, "FriendPic", 0f, 0f, 0.6f, 0.6f);
            Build.AddQuad(pic.gameObject, 0.6f, 0.6f);
            indicator.picPlaceholder = pic.gameObject;
            indicator.text = Build.Text(go, "MoreFriends");
            indicator.text.gameObject.SetActive(false);
            return go;
        }

        // The message center: a list of the friends' requests (a grid in a scroll view) that opens with a scale tween,
        // select all / accept, a status line with OK, and Close.
        public static GameObject MessageCenterDialog()
        {
            GameObject go = Prefabs.DialogRoot("MessageCenterDialog");
            MessageCenterDialog dialog = go.AddComponent<MessageCenterDialog>();
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease").gameObject;
            dialog.listContainer = Build.Obj("MessageList", go);
            dialog.listContainer.AddComponent<UIGrid>();
            dialog.listContainer.AddComponent<UIScrollView>();
            dialog.selectAllButton = Build.Button(go, "SelectAllButton", dialog, "OnSelectAllButtonRelease");
            dialog.selectAllButtonText = Build.Label(dialog.selectAllButton.gameObject, "SelectAllLabel");
            dialog.acceptButton = Build.Button(go, "AcceptButton", dialog, "OnAcceptButtonRelease");
            dialog.confirmButton = Build.Button(go, "OkButton", dialog, "OnConfirmButtonRelease");
            dialog.statusText = Build.Label(go, "Status");
            dialog.messageRowPrefab = Build.Prefab(MessageCenterRowPath);
            TweenScale open = go.AddComponent<TweenScale>();
            open.from = new Vector3(0.1f, 0.1f, 1f);
            open.duration = 0.2f;
            open.onFinished.Add(new EventDelegate(dialog, "OnScaleTweenFinished"));
            return go;
        }

        public static GameObject MessageCenterRow()
        {
            GameObject go = Build.Obj("MessageRow");
            MessageCenterRow row = go.AddComponent<MessageCenterRow>();
            row.titleText = Build.Label(go, "MessageTitle");
            row.descriptionText = Build.Label(go, "MessageText");
            row.icon = Build.UISprite(go, "MessageIcon");
            row.friendPic = Build.Obj("FriendPic", go).AddComponent<UITexture>();
            GameObject checkbox = Build.Obj("MessageCheckbox", go);
            Build.Box(checkbox, 50f, 50f);
            row.checkbox = checkbox.AddComponent<UIToggle>();
            row.checkbox.onChange.Add(new EventDelegate(row, "OnToggle"));
            return go;
        }

        // The coin store (UIHelper.storeFrontPrefab): the balance, five rows of coin packs (the tunables' storeItems,
        // else these product ids) and Close.
        public static GameObject CoinStore()
        {
            GameObject go = Prefabs.DialogRoot("CoinStore");
            CoinStoreFront store = go.AddComponent<CoinStoreFront>();
            store.balanceText = Build.Label(go, "Balance");
            store.balanceIcon = Build.UISprite(go, "BalanceIcon");
            store._rowContainer = Build.Obj("Rows", go);
            store.productIdentifiers = new[] { "Coins_Pack1", "Coins_Pack2", "Coins_Pack3", "Coins_Pack4", "Coins_Pack5" };
            store.currencyRowPrefab = Build.Prefab(CoinStoreRowPath);
            store.closeButton = Build.Button(go, "CloseButton", store, "OnCloseButtonClosed");
            return go;
        }

        // A row of the coin store: the coin amount (or the old and new amounts of a sale), a sale badge, the buy button
        // with the price, and one icon per pack size.
        public static GameObject CoinStoreRow()
        {
            GameObject go = Build.Obj("CoinRow");
            CoinStoreFrontRow row = go.AddComponent<CoinStoreFrontRow>();
            row.priceObject = Build.Label(go, "Coins").gameObject;
            row.oldPriceObject = Build.Label(go, "OldCoins").gameObject;
            row.newPriceObject = Build.Label(go, "NewCoins").gameObject;
            row.onSaleBadge = Build.Obj("SaleBadge", go);
            row.saleBadgeLine1 = Build.Label(row.onSaleBadge, "SaleBadge1");
            row.saleBadgeLine2 = Build.Label(row.onSaleBadge, "SaleBadge2");
            row.buyButton = Build.Button(go, "BuyCoinsButton", row, "OnBuyButtonClicked");
            row.buyButtonText = Build.Label(row.buyButton.gameObject, "Price");
            row.tweenScale = row.buyButton.gameObject.AddComponent<TweenScale>();
            row.tweenScale.style = TweenScale.Style.PingPong;
            row.tweenScale.to = new Vector3(1.1f, 1.1f, 1f);
            row.tweenScale.enabled = false;
            row.normalBackground = Build.UISprite(go, "Background").gameObject;
            row.highlightedBackground = Build.UISprite(go, "HighlightedBackground").gameObject;
            row.icons = new GameObject[5];
            for (int i = 0; i < row.icons.Length; i++)
            {
                row.icons[i] = Build.UISprite(go, "CoinIcon" + (i + 1)).gameObject;
            }
            row.coinPurchaseSuccessPrefab = Build.Prefab(CoinPurchaseSuccessPath);
            row.coinPurchaseFailedPrefab = Build.Prefab(CoinPurchaseFailedPath);
            return go;
        }

        public static GameObject CoinPurchaseSuccess()
        {
            GameObject go = Prefabs.DialogRoot("CoinPurchaseSuccess");
            CoinPurchaseSuccess success = go.AddComponent<CoinPurchaseSuccess>();
            success.coinLabel = Build.Label(go, "CoinsBought");
            success.coinSprite = Build.UISprite(go, "CoinIcon");
            success.coinEffectPrefab = Build.Prefab(Prefabs.NodeEffect);
            Build.Button(go, "ContinueButton", success, "OnContinueButtonClicked");
            return go;
        }

        public static GameObject CoinPurchaseFailed()
        {
            GameObject go = Prefabs.DialogRoot("CoinPurchaseFailed");
            CoinPurchaseFailed failed = go.AddComponent<CoinPurchaseFailed>();
            failed.label = Build.Label(go, "Reason");
            Build.Button(go, "CloseButton", failed, "OnCloseButtonClicked");
            return go;
        }

        // The legal dialog a new player sees on the map: with the age slider (COPPA) or the terms only (ToS). Accept
        // is disabled on the slider variant until an age above 0 is chosen.
        public static GameObject AgeGate(bool withSlider)
        {
            GameObject go = Prefabs.DialogRoot(withSlider ? "AgeGateDialog" : "TermsDialog");
            AgeGateTOSDialog dialog = go.AddComponent<AgeGateTOSDialog>();
            dialog.hasAgeSlider = withSlider;
            Build.Label(go, "Title", withSlider ? "How old are you?" : "Terms of Service");
            Build.Label(go, "Body", "By tapping Accept you agree to the Terms of Service, the Privacy Policy and the End User License Agreement.");
            if (withSlider)
            {
                dialog.slider = Build.Obj("AgeSlider", go).AddComponent<UISlider>();
                dialog.slider.onChange.Add(new EventDelegate(dialog, "OnSliderValueChanged"));
                dialog.value = Build.Label(go, "Age", "0");
            }
            dialog.acceptBtn = Build.Button(go, "AcceptButton", dialog, "OnAcceptButtonClicked");
            Build.Label(dialog.acceptBtn.gameObject, "AcceptLabel", "Accept");
            Build.Button(go, "TermsButton", dialog, "OnToSButtonClicked");
            Build.Button(go, "PrivacyButton", dialog, "OnPPButtonClicked");
            Build.Button(go, "EulaButton", dialog, "OnEULAButtonClicked");
            return go;
        }
    }
}
