// Prefabs of the global objects and the meta map: the loading spinner (LevelManager's scene transition), the map HUDs,
// the player indicator and the age gate / terms dialogs.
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
            HeartUIHelper heartHelper = lives.AddComponent<HeartUIHelper>();
            heartHelper.heartUI = hearts;
            heartHelper.masterHeartUI = Build.Obj("MasterHeart", lives);
            MasterHeartHUD masterHeart = heartHelper.masterHeartUI.AddComponent<MasterHeartHUD>();
            masterHeart.expireLevelTextID = "MasterHeartExpireLevel";
            masterHeart.expireLevelText = Build.Label(heartHelper.masterHeartUI, "MasterHeartExpire");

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
