// Prefabs of the level scenes: the ball, the pooled game texts and effects, the level shade, the dialogs the board
// spawns (objective banner, post-level, pause, quit confirmation) and the small life display they carry.
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class LevelPrefabs
    {
        public const string Ball = "Host/Ball";
        public const string Peg = "Host/Peg";
        public const string Brick = "Host/Brick";
        public const string GameText = "Host/GameText";
        public const string Effect = "Host/Effect";
        public const string PooledEffect = "Host/PooledEffect";
        public const string PegExplosion = "Host/PegBlueExplosion";
        public const string LevelShade = "Host/LevelShade";
        public const string ObjectiveIcon = "Host/ObjectiveIcon";
        public const string StyleShotSplash = "Host/StyleShotSplash";
        public const string LifeUI = "Host/LifeUI";
        public const string ObjectiveBanner = "Host/ObjectiveBanner";
        public const string PostLevelDialog = "Host/PostLevelDialog";
        public const string PauseDialog = "Host/PauseDialog";
        public const string QuitConfirmationDialog = "Host/QuitConfirmationDialog";
        public const string DebugButton = "Host/DebugButton";
        public const string DebugBackground = "Host/DebugBackground";

        public static void RegisterAll()
        {
            Prefabs.Register(Ball, BallPrefab);
            Prefabs.Register(Peg, () => LevelScene.PegObject(null, new PegSpot(), 0));
            Prefabs.Register(Brick, () => LevelScene.PegObject(null, new PegSpot { brick = true }, 0));
            Prefabs.Register(GameText, GameTextPrefab);
            Prefabs.Register(Effect, () => Build.Effect("Effect"));
            Prefabs.Register(PooledEffect, PooledEffectPrefab);
            Prefabs.Register(PegExplosion, PegExplosionPrefab);
            Prefabs.Register(LevelShade, () => Build.Sprite(null, "LevelShade", 0f, 0f, -2f).gameObject);
            Prefabs.Register(LifeUI, LifeUIPrefab);
            Prefabs.Register(StyleShotSplash, StyleShotSplashPrefab);
            Prefabs.Register(ObjectiveIcon, () => Build.Sprite(null, "ObjectiveIcon").gameObject);
            Prefabs.Register(ObjectiveBanner, ObjectiveBannerPrefab);
            Prefabs.Register(PostLevelDialog, PostLevelDialogPrefab);
            Prefabs.Register(PauseDialog, PauseDialogPrefab);
            Prefabs.Register(QuitConfirmationDialog, QuitConfirmationPrefab);
            Prefabs.Register(DebugButton, DebugButtonPrefab);
            Prefabs.Register(DebugBackground, () => Build.Sprite(null, "DebugBackground", 0f, 0f, -3f).gameObject);
            SpecialPieces.RegisterPrefabs();
        }

        // The ball: the shooter sets its collider radius and scale when it spawns one.
        private static GameObject BallPrefab()
        {
            GameObject go = Build.Obj("Ball");
            go.tag = "ball";
            Build.AddSprite(go);
            go.AddComponent<SphereCollider>().radius = 0.2f;
            go.AddComponent<TrailRenderer>();
            Ball ball = go.AddComponent<Ball>();
            ball.restitution = 0.8f;
            ball.slidingDrag = 0.01f;
            ball.ringOfFireFX = Build.Inactive(Build.Obj("RingOfFireFX", go));
            ball.rainbowBallFX = Build.Inactive(Build.Obj("RainbowBallFX", go));
            ball.slimeBallFX = Build.Inactive(Build.Obj("SlimeBallFX", go));
            ball.slideSparksFX = Build.Inactive(Build.Effect("SlideSparksFX"));
            ball.slideSparksFX.transform.parent = go.transform;
            ball.rainbowSparklesPrefab = Build.Prefab(Effect);
            ball.rainbowTrailPrefab = Build.Prefab(Effect);
            ball.extraFeverBallFX = Build.Prefab(Effect);
            SpecialPieces.Swarm(go);
            return go;
        }

        // The floating texts ("Free Ball!", "Last Ball", score popups): pooled by ObjectPoolManager.
        private static GameObject GameTextPrefab()
        {
            tk2dTextMesh text = Build.Text(null, "GameText");
            text.gameObject.AddComponent<GameTextController>();
            return text.gameObject;
        }

        private static GameObject PooledEffectPrefab()
        {
            GameObject go = Build.Effect("PooledEffect");
            go.AddComponent<ReturnToPoolAfterDelay>().delay = 1f;
            return go;
        }

        private static GameObject PegExplosionPrefab()
        {
            GameObject go = Build.Effect("PegBlueExplosion");
            Build.AddSprite(go);
            go.AddComponent<SphereCollider>().radius = 0.5f;
            go.AddComponent<ReturnToPoolAfterDelay>().delay = 1f;
            return go;
        }

        // A style shot's splash: its picture, glow, name and points.
        private static GameObject StyleShotSplashPrefab()
        {
            tk2dSprite image = Build.Sprite(null, "StyleShotSplash", 0f, 0f, -1f);
            StyleShotSplash splash = image.gameObject.AddComponent<StyleShotSplash>();
            splash.image = image;
            splash.glow = Build.Sprite(image.gameObject, "Glow");
            splash.nameText = Build.Text(image.gameObject, "StyleShotName");
            splash.points = Build.Text(image.gameObject, "StyleShotPoints");
            return image.gameObject;
        }

        // The lives display that the intro, point-of-loss and post-level dialogs carry.
        private static GameObject LifeUIPrefab()
        {
            GameObject go = Build.Obj("LifeUI");
            MetaMapLifeUI lifeUI = go.AddComponent<MetaMapLifeUI>();
            lifeUI.emptyLifeHearts = new System.Collections.Generic.List<GameObject>();
            lifeUI.filledLifeHearts = new System.Collections.Generic.List<GameObject>();
            lifeUI.lifeTimerText = Build.Label(go, "LifeTimer");
            lifeUI.lifeCountText = Build.Label(go, "LifeCount");
            lifeUI.extraLifeEffectPrefab = Build.Prefab(Effect);
            return go;
        }

        // The banner naming the level's objective before the board is revealed (tap it to dismiss it early).
        private static GameObject ObjectiveBannerPrefab()
        {
            GameObject go = Prefabs.DialogRoot("ObjectiveBanner");
            Build.Box(go, 12f, 3f);
            go.AddComponent<TapGesture>();
            ObjectiveBanner banner = go.AddComponent<ObjectiveBanner>();
            banner.icon = Build.Obj("Icon", go).AddComponent<UI2DSprite>();
            banner.text = Build.Label(go, "Objective");
            banner.bossBattleText = Build.Label(go, "BossBattle");
            banner.bossBattleText.gameObject.SetActive(false);
            banner.easeInType = iTween.EaseType.easeOutCubic;
            banner.easeOutType = iTween.EaseType.easeInBack;
            return go;
        }

        // The end-of-level dialog: outcome, score, stars, objectives, and Retry / Next (or Map) / Close.
        private static GameObject PostLevelDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("PostLevelDialog");
            GUIPostLevelDialog dialog = go.AddComponent<GUIPostLevelDialog>();
            dialog.levelName = Build.Label(go, "LevelName");
            dialog.outcome = Build.Label(go, "Outcome");
            dialog.newScore = Build.Label(go, "Score");
            dialog.stars = new GameObject[3];
            dialog.emptyStars = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                dialog.emptyStars[i] = Build.UISprite(go, "EmptyStar" + (i + 1)).gameObject;
                dialog.stars[i] = Build.UISprite(go, "Star" + (i + 1)).gameObject;
            }
            dialog.objectivesText = new[] { Build.Label(go, "PointsObjective"), Build.Label(go, "Objective") };
            dialog.completeIcons = new[] { Build.UISprite(go, "PointsObjectiveDone").gameObject, Build.UISprite(go, "ObjectiveDone").gameObject };
            dialog.incompleteIcons = new[] { Build.UISprite(go, "PointsObjectiveNotDone").gameObject, Build.UISprite(go, "ObjectiveNotDone").gameObject };
            dialog.objectiveIconPlaceholder = Build.Obj("ObjectiveIcon", go).AddComponent<UI2DSprite>();
            dialog.successColor = Color.green;
            dialog.failureColor = Color.red;
            dialog.characterPlaceholder = Build.Obj("Character", go);
            dialog.closedMasterFrame = Build.Inactive(Build.UISprite(go, "ClosedMasterFrame").gameObject);
            dialog.lifeUIPrefab = Build.Prefab(LifeUI);
            dialog.targetWidgets = new UIWidget[] { Build.UISprite(go, "Background") };
            dialog.retryButton = Build.Button(go, "RetryButton", dialog, "OnRetryButtonRelease").gameObject;
            Build.Label(dialog.retryButton, "RetryLabel", "Retry");
            dialog.retryButtonCentered = Build.Button(go, "RetryButtonCentered", dialog, "OnRetryButtonRelease").gameObject;
            Build.Label(dialog.retryButtonCentered, "RetryCenteredLabel", "Retry");
            dialog.nextButton = Build.Button(go, "NextButton", dialog, "OnNextButtonRelease").gameObject;
            Build.Label(dialog.nextButton, "NextLabel");
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease").gameObject;
            return go;
        }

        private static GameObject PauseDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("PauseDialog");
            GUIInLevelPauseMenuDialog dialog = go.AddComponent<GUIInLevelPauseMenuDialog>();
            dialog.headerText = Build.Label(go, "Header", "Paused");
            Build.Button(go, "ResumeButton", dialog, "OnResumeButtonRelease");
            Build.Button(go, "ReplayButton", dialog, "OnReplayButtonRelease");
            Build.Button(go, "HomeButton", dialog, "OnHomeButtonRelease");
            Build.Button(go, "HelpButton", dialog, "OnHelpButtonRelease");
            dialog.facebookButton = Build.Button(go, "FacebookButton", dialog, "OnFacebookButtonRelease").gameObject;
            dialog.musicBtn = MapExtras.MixButton(go, "MusicButton", "ToggleMusicMute", dialog, "OnToggleMusicButtonRelease");
            dialog.musicOnIcon = Build.UISprite(dialog.musicBtn.gameObject, "MusicOn").gameObject;
            dialog.musicOffIcon = Build.UISprite(dialog.musicBtn.gameObject, "MusicOff").gameObject;
            UIButton sfx = MapExtras.MixButton(go, "SoundFXButton", "ToggleSFXMute", dialog, "OnToggleSoundFXButtonRelease");
            dialog.soundFXOnIcon = Build.UISprite(sfx.gameObject, "SoundFXOn").gameObject;
            dialog.soundFXOffIcon = Build.UISprite(sfx.gameObject, "SoundFXOff").gameObject;
            return go;
        }

        private static GameObject QuitConfirmationPrefab()
        {
            GameObject go = Prefabs.DialogRoot("QuitConfirmationDialog");
            GUIQuitConfirmationDialog dialog = go.AddComponent<GUIQuitConfirmationDialog>();
            dialog.headerText = Build.Label(go, "Header");
            dialog.subHeaderText = Build.Label(go, "SubHeader");
            UIButton play = Build.Button(go, "PlayOnButton", dialog, "OnPlayButtonRelease");
            dialog.playText = Build.Label(play.gameObject, "PlayOnLabel");
            UIButton quit = Build.Button(go, "QuitButton", dialog, "OnQuitButtonRelease");
            dialog.quitText = Build.Label(quit.gameObject, "QuitLabel");
            return go;
        }

        private static GameObject DebugButtonPrefab()
        {
            tk2dUIItem item = Build.Item(null, "DebugButton", 0f, 0f, 2f, 1f);
            Build.Text(item.gameObject, "DebugButtonText");
            return item.gameObject;
        }
    }
}
