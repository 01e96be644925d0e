// The meta map's crew gate, settings menu and master heart dialogs: the gate between level002 and level003 (its
// definition in LevelManager.crewGateLevels and its scene object, tag "meta_map_crew_gate"), the gate's dialogs (plain,
// with its timer, master heart) and its confirmation, the settings menu (music and sound toggles, help, terms,
// privacy, EULA, Facebook logout and its warning, usage sharing, notifications) and the master heart's dialogs.
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class MapExtras
    {
        public const string GateRequiredLevel = "level002";
        public const string GatedLevel = "level003";

        public const string CrewGateDialogPath = "Host/CrewGateDialog";
        public const string CrewGateTimerDialogPath = "Host/CrewGateTimerDialog";
        public const string CrewGateMasterHeartDialogPath = "Host/CrewGateMasterHeartDialog";
        public const string CrewGateConfirmationPath = "Host/CrewGateConfirmation";
        public const string MasterHeartWarningPath = "Host/MasterHeartWarning";
        public const string MasterHeartInfoPath = "Host/MasterHeartInfo";
        public const string SettingsDialogPath = "Host/SettingsDialog";
        public const string FacebookLogOutPath = "Host/FacebookLogOutDialog";
        public const string FacebookWarningPath = "Host/FacebookWarningDialog";
        public const string NotificationsDialogPath = "Host/NotificationsDialog";
        public const string UsageSharingDialogPath = "Host/UsageSharingDialog";
        public const string EndOfGameDialogPath = "Host/EndOfGameDialog";
        public const string ReturningPlayerDialogPath = "Host/ReturningPlayerDialog";

        public static void RegisterAll()
        {
            Prefabs.Register(CrewGateDialogPath, () => CrewGateDialog("CrewGateDialog", false, false));
            Prefabs.Register(CrewGateTimerDialogPath, () => CrewGateDialog("CrewGateTimerDialog", true, false));
            Prefabs.Register(CrewGateMasterHeartDialogPath, () => CrewGateDialog("CrewGateMasterHeartDialog", true, true));
            Prefabs.Register(CrewGateConfirmationPath, CrewGateConfirmation);
            Prefabs.Register(MasterHeartWarningPath, () => MasterHeartInfo("MasterHeartWarning", "MasterHeartExpireWarning", true));
            Prefabs.Register(MasterHeartInfoPath, () => MasterHeartInfo("MasterHeartInfo", "MasterHeartCrewGateBody", true));
            Prefabs.Register(SettingsDialogPath, SettingsDialog);
            Prefabs.Register(FacebookLogOutPath, FacebookLogOut);
            Prefabs.Register(FacebookWarningPath, FacebookWarning);
            Prefabs.Register(NotificationsDialogPath, NotificationsDialog);
            Prefabs.Register(UsageSharingDialogPath, UsageSharingDialog);
            Prefabs.Register(EndOfGameDialogPath, EndOfGameDialog);
            Prefabs.Register(ReturningPlayerDialogPath, ReturningPlayerDialog);
        }

        /// LevelManager.crewGateLevels: one gate, opened after level002 is beaten, in front of level003.
        public static CrewGateDefinition[] CrewGateLevels()
        {
            return new[] { new CrewGateDefinition { requiredLevelName = GateRequiredLevel, unlockedLevelName = GatedLevel, masterNameID = "MasterNameBjorn" } };
        }

        /// The gate on the map (between its two nodes) and the map UI's dialog prefabs.
        public static void Build(GameObject mapRoot, MetaMapUIController ui)
        {
            float y = (mapRoot.transform.Find("Node " + GateRequiredLevel).localPosition.y + mapRoot.transform.Find("Node " + GatedLevel).localPosition.y) * 0.5f;
            tk2dUIItem item = Host.Build.Item(mapRoot, "CrewGate", 0f, y, 3f, 1f);
            GameObject go = item.gameObject;
            go.tag = "meta_map_crew_gate";
            go.AddComponent<PanGesture>();
            MetaMapCrewGate gate = go.AddComponent<MetaMapCrewGate>();
            gate.requiredLevelName = GateRequiredLevel;
            gate.unlockedLevelName = GatedLevel;
            gate.crewGateTitle = "CrewGateTitle";
            gate.crewGateFlavorTextUpper = "CrewGateDescription";
            gate.crewGateFlavorTextLower = "CrewGateDescriptionLower";
            gate.lockedGateSprite = Host.Build.Sprite(go, "GateLocked").gameObject;
            gate.unlockedGateSprite = Host.Build.Sprite(go, "GateReady").gameObject;
            gate.friendObjects = new GameObject[3];
            gate.friendProfilePics = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                gate.friendObjects[i] = Host.Build.Sprite(go, "GateFriendSlot" + (i + 1), -1f + i, 0f, -0.1f).gameObject;
                gate.friendProfilePics[i] = Host.Build.Sprite(gate.friendObjects[i], "GateFriendPic" + (i + 1), 0f, 0f, -0.1f).gameObject;
            }

            ui.crewGateDialogPrefab = Host.Build.Prefab(CrewGateDialogPath);
            ui.crewGateTimerDialogPrefab = Host.Build.Prefab(CrewGateTimerDialogPath);
            ui.crewGateMasterHeartDialogPrefab = Host.Build.Prefab(CrewGateMasterHeartDialogPath);
            ui.crewGateConfirmationDialogPrefab = Host.Build.Prefab(CrewGateConfirmationPath);
            ui.masterHeartExpireDialogPrefab = Host.Build.Prefab(MasterHeartWarningPath);
            ui.masterHeartConfirmationDialogPrefab = Host.Build.Prefab(MasterHeartInfoPath);
            ui.pauseDialogPrefab = Host.Build.Prefab(SettingsDialogPath);
            ui.endOfGameDialogPrefab = Host.Build.Prefab(EndOfGameDialogPath);
            ui.returningPlayerDialog = Host.Build.Prefab(ReturningPlayerDialogPath);
        }

        // The gate's dialog: title and description, the friends' pictures, the unlock (buy) button with its price or
        // coins, ask friends / connect, a result line and Close; the timer variant shows the time left, the master heart
        // variant the master heart texts.
        private static GameObject CrewGateDialog(string name, bool timer, bool masterHeart)
        {
            GameObject go = Prefabs.DialogRoot(name);
            GUICrewGateDialog dialog = go.AddComponent<GUICrewGateDialog>();
            dialog.connectLocalizationID = "FacebookConnectButton";
            dialog.askFriendsLocalizationID = "CrewGateAskFriends";
            dialog.titleLabel = Host.Build.Label(go, "Title");
            dialog.descriptionLabel = Host.Build.Label(go, "Description");
            if (timer)
            {
                dialog.timeRemainingLabel = Host.Build.Label(go, "TimeLeft");
            }
            dialog.defaultFriendPicture = new Texture2D(64, 64);
            dialog.bjornFriendPicture = new Texture2D(64, 64);
            dialog.friendPictures = new GameObject[3];
            dialog.friendPicturePlaceholders = new UITexture[3];
            dialog.friendPictureCheckmarks = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                dialog.friendPictures[i] = Host.Build.Obj("Friend" + (i + 1), go);
                dialog.friendPicturePlaceholders[i] = Host.Build.Obj("FriendPic" + (i + 1), dialog.friendPictures[i]).AddComponent<UITexture>();
                dialog.friendPictureCheckmarks[i] = Host.Build.Inactive(Host.Build.UISprite(dialog.friendPictures[i], "FriendHelped" + (i + 1)).gameObject);
            }
            dialog.moneyBuyButton = Host.Build.Button(go, "UnlockButton", dialog, "OnClickUnlockButton").gameObject;
            dialog.buyButtonTextManager = dialog.moneyBuyButton.AddComponent<BuyButtonTextWrangler>();
            dialog.buyButtonTextManager.buttonText = dialog.unlockButtonLabel = Host.Build.Label(dialog.moneyBuyButton, "UnlockLabel");
            dialog.coinBuyButton = Host.Build.Button(go, "CoinUnlockButton", dialog, "OnClickUnlockButton").gameObject;
            dialog.coinAmount = Host.Build.Label(dialog.coinBuyButton, "CoinAmount");
            dialog.facebookButton = Host.Build.Button(go, "AskFriendsButton", dialog, "OnClickFacebookButton").gameObject;
            dialog.facebookButtonLabel = Host.Build.Label(dialog.facebookButton, "AskFriendsLabel");
            dialog.resultText = Host.Build.Label(go, "Result");
            dialog.resultText.gameObject.SetActive(false);
            dialog.closeButton = Host.Build.Button(go, "CloseButton", dialog, "OnClickCloseButton");
            if (masterHeart)
            {
                dialog.masterHeartTextDescriptionID = "MasterHeartCrewGateOffer";
                dialog.masterHeartUnlockInTextID = "MasterHeartUnlockIn";
                dialog.masterHeartDescriptionTitleLabel = Host.Build.Label(go, "MasterHeartTitle", "Master Heart").gameObject;
                dialog.masterHeartTextDescriptionLabel = Host.Build.Label(go, "MasterHeartOffer");
                dialog.masterHeartUnlockInLabel = Host.Build.Label(go, "MasterHeartUnlockIn");
                dialog.remixStageMaster = Host.Build.UISprite(go, "RemixStageMaster").gameObject;
                dialog.characterPlaceholder = Host.Build.Obj("Character", go);
                dialog.targetWidgets = new UIWidget[] { Host.Build.UISprite(go, "Background") };
            }
            return go;
        }

        // "The gate is open": who opened it (Bjorn or the friends) and OK.
        private static GameObject CrewGateConfirmation()
        {
            GameObject go = Prefabs.DialogRoot("CrewGateConfirmation");
            CrewGateConfirmationDialog dialog = go.AddComponent<CrewGateConfirmationDialog>();
            dialog.bjornDescriptionLocalizationID = "CrewGateOpenedBjorn";
            dialog.friendsDescriptionLocalizationID = "CrewGateOpenedFriends";
            dialog.descriptionLabel = Host.Build.Label(go, "Description");
            Host.Build.Button(go, "OkButton", dialog, "OnClickButton");
            return go;
        }

        // The master heart's info (from its help button, or when a gate opens with it on) and its warning (few levels
        // left): the body text with the level and OK.
        private static GameObject MasterHeartInfo(string name, string bodyID, bool relativeLevel)
        {
            GameObject go = Prefabs.DialogRoot(name);
            MasterHeartInfoDialog dialog = go.AddComponent<MasterHeartInfoDialog>();
            dialog.bodyTextStringID = bodyID;
            dialog.useRelativeLevel = relativeLevel;
            dialog.bodyText = Host.Build.Label(go, "Body");
            Host.Build.Button(go, "OkButton", dialog, "OnButtonClick");
            return go;
        }

        // The map's settings menu. The music and sound buttons carry a MixManager: their click mutes or unmutes the mix
        // (and saves the preference), then the dialog redraws its on/off icons.
        private static GameObject SettingsDialog()
        {
            GameObject go = Prefabs.DialogRoot("SettingsDialog");
            GUIMetaMapPauseMenuDialog dialog = go.AddComponent<GUIMetaMapPauseMenuDialog>();
            dialog.headerText = Host.Build.Label(go, "Header", "Settings");
            dialog.musicBtn = MixButton(go, "MusicButton", "ToggleMusicMute", dialog, "OnToggleMusicRelease");
            dialog.musicOnIcon = Host.Build.UISprite(dialog.musicBtn.gameObject, "MusicOn").gameObject;
            dialog.musicOffIcon = Host.Build.UISprite(dialog.musicBtn.gameObject, "MusicOff").gameObject;
            UIButton sound = MixButton(go, "SoundButton", "ToggleSFXMute", dialog, "OnToggleSoundFXRelease");
            dialog.soundFXOnIcon = Host.Build.UISprite(sound.gameObject, "SoundOn").gameObject;
            dialog.soundFXOffIcon = Host.Build.UISprite(sound.gameObject, "SoundOff").gameObject;
            Host.Build.Label(Host.Build.Button(go, "HelpButton", dialog, "OnHelpButtonRelease").gameObject, "HelpLabel", "Help");
            dialog.termsOfServiceText = Host.Build.Label(Host.Build.Button(go, "TermsButton", dialog, "OnTermsOfServiceRelease").gameObject, "TermsLabel", "Terms of Service");
            dialog.privacyPolicyText = Host.Build.Label(Host.Build.Button(go, "PrivacyButton", dialog, "OnPrivacyPolicyRelease").gameObject, "PrivacyLabel", "Privacy Policy");
            dialog.EndUserLicenseAgreementText = Host.Build.Label(Host.Build.Button(go, "EulaButton", dialog, "OnEULARelease").gameObject, "EulaLabel", "EULA");
            dialog.facebookButtonText = Host.Build.Label(Host.Build.Button(go, "FacebookButton", dialog, "OnFBButtonRelease").gameObject, "FacebookLabel");
            Host.Build.Button(go, "UsageSharingButton", dialog, "OnUsageSharingButtonRelease");
            Host.Build.Button(go, "NotificationsButton", dialog, "OnNotificationsButtonRelease");
            Host.Build.Button(go, "ResumeButton", dialog, "OnResumeRelease");
            dialog.userIdText = Host.Build.Label(go, "PlayerId");
            dialog.appVersionText = Host.Build.Label(go, "Version");
            dialog.fbLogOutDialogPrefab = Host.Build.Prefab(FacebookLogOutPath);
            dialog.notificationsDialogPrefab = Host.Build.Prefab(NotificationsDialogPath);
            dialog.usageSharingDialogPrefab = Host.Build.Prefab(UsageSharingDialogPath);
            return go;
        }

        /// A sound toggle button: its own MixManager flips the mix, then target.method runs.
        public static UIButton MixButton(GameObject parent, string name, string mixMethod, MonoBehaviour target, string method)
        {
            UIButton button = Host.Build.Button(parent, name, null, null);
            button.onClick.Add(new EventDelegate(button.gameObject.AddComponent<MixManager>(), mixMethod));
            button.onClick.Add(new EventDelegate(target, method));
            return button;
        }

        // "Log out of Facebook?": Yes opens the warning, No and Close close it.
        private static GameObject FacebookLogOut()
        {
            GameObject go = Prefabs.DialogRoot("FacebookLogOutDialog");
            GUIFacebookLogOutPopUpDialog dialog = go.AddComponent<GUIFacebookLogOutPopUpDialog>();
            Host.Build.Label(go, "Question", "Do you want to log out of Facebook?");
            dialog.warningDialogPrefab = Host.Build.Prefab(FacebookWarningPath);
            Host.Build.Button(go, "YesButton", dialog, "OnYesButtonRelease");
            Host.Build.Button(go, "NoButton", dialog, "OnNoButtonRelease");
            Host.Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            return go;
        }

        // The warning before logging out (what the player loses); after the logout it offers to reconnect.
        private static GameObject FacebookWarning()
        {
            GameObject go = Prefabs.DialogRoot("FacebookWarningDialog");
            GUIFacbookWarningDialog dialog = go.AddComponent<GUIFacbookWarningDialog>();
            dialog.title = Host.Build.Label(go, "Title", "Are you sure?");
            dialog.content = Host.Build.Label(go, "Content", "Your friends will no longer see your progress or send you lives.");
            GameObject disconnect = Host.Build.Button(go, "DisconnectButton", dialog, "OnDisconnectRelease").gameObject;
            dialog.buttonText = Host.Build.Label(disconnect, "DisconnectLabel", "Log out");
            Host.Build.Button(go, "CloseButton", dialog, "OnCloseRelease");
            return go;
        }

        private static GameObject NotificationsDialog()
        {
            GameObject go = Prefabs.DialogRoot("NotificationsDialog");
            NotificationPreferencesDialog dialog = go.AddComponent<NotificationPreferencesDialog>();
            Host.Build.Label(go, "LivesLabel", "Get full lives notifications");
            GameObject checkbox = Host.Build.Obj("LivesCheckbox", go);
            Host.Build.Box(checkbox, 50f, 50f);
            dialog.livesCheckbox = checkbox.AddComponent<UIToggle>();
            dialog.livesCheckbox.onChange.Add(new EventDelegate(dialog, "OnLivesToggle"));
            Host.Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            return go;
        }

        private static GameObject UsageSharingDialog()
        {
            GameObject go = Prefabs.DialogRoot("UsageSharingDialog");
            GUIUsageSharingDialog dialog = go.AddComponent<GUIUsageSharingDialog>();
            dialog.title = Host.Build.Label(go, "Title");
            dialog.message = Host.Build.Label(go, "Message");
            dialog.yesButton = Host.Build.Label(Host.Build.Button(go, "YesButton", dialog, "OnYesButtonRelease").gameObject, "YesLabel", "Yes");
            dialog.noButton = Host.Build.Label(Host.Build.Button(go, "NoButton", dialog, "OnCloseRelease").gameObject, "NoLabel", "No");
            return go;
        }

        // After the last level, with no gate after it: the end of the content so far.
        private static GameObject EndOfGameDialog()
        {
            GameObject go = Prefabs.DialogRoot("EndOfGameDialog");
            GenericAlertDialog dialog = go.AddComponent<GenericAlertDialog>();
            dialog.title = Host.Build.Label(go, "Title");
            dialog.content = Host.Build.Label(go, "Content");
            dialog.buttonLabel = Host.Build.Label(Host.Build.Button(go, "OkButton", dialog, "OnButtonPress").gameObject, "OkLabel");
            return go;
        }

        // A player who had finished everything finds a new gate: it opens for free.
        private static GameObject ReturningPlayerDialog()
        {
            GameObject go = Prefabs.DialogRoot("ReturningPlayerDialog");
            ReturningPlayerDialog dialog = go.AddComponent<ReturningPlayerDialog>();
            dialog.endOfGameNextMasterID = "MasterNameBjorn";
            dialog.title = Host.Build.Label(go, "Title");
            dialog.content = Host.Build.Label(go, "Content");
            dialog.buttonLabel = Host.Build.Label(Host.Build.Button(go, "PlayButton", dialog, "OnButtonPress").gameObject, "PlayLabel");
            return go;
        }
    }
}
