// The boosts and the boss battle: what the GlobalObjects prefab's boosts hold in the inspector (the level each unlocks
// and is seeded on, the fields each boost's effect reads, the purchase dialog), the level HUD's boost buttons, the
// boss battle's scene objects (the flag and objective icon on BossBattleManager, the HUD objects it finds by path, the
// result dialog and the rebattle purchase dialog), and the screen's line of boosts and boss turns.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class BoostsAndBoss
    {
        public const string BoostConfirmationDialog = "Host/BoostConfirmationDialog";
        public const string BossBattleResultDialog = "Host/BossBattleResultDialog";
        public const string BossBattlePurchaseDialog = "Host/BossBattlePurchaseDialog";
        public const string EggNetPrefab = "Host/EggNet";
        public const string EndOfGameMasterDialog = "Host/EndOfGameMasterDialog";
        public const string BallReturnedSplash = "Host/BallReturnedSplash";

        // The HUD's boost buttons, left to right along the bottom of the board; RainbowBall shows in boss battles only.
        private static readonly Boost.BoostType[] HudBoosts =
        {
            Boost.BoostType.ExtraGreenPegs, Boost.BoostType.ExtraPurplePegs, Boost.BoostType.SuperMaster,
            Boost.BoostType.RingOfFire, Boost.BoostType.TimeBombExtender, Boost.BoostType.EggNet, Boost.BoostType.RainbowBall,
        };

        public static void RegisterAll()
        {
            Prefabs.Register(BoostConfirmationDialog, BoostConfirmationDialogPrefab);
            Prefabs.Register(BossBattleResultDialog, BossBattleResultDialogPrefab);
            Prefabs.Register(BossBattlePurchaseDialog, BossBattlePurchaseDialogPrefab);
            Prefabs.Register(EggNetPrefab, EggNetNetPrefab);
            Prefabs.Register(EndOfGameMasterDialog, EndOfGameMasterDialogPrefab);
            Prefabs.Register(BallReturnedSplash, BallReturnedSplashPrefab);
        }

        /// The boosts' inspector data: where each unlocks (and is seeded, on a first attempt there; the amounts are in
        /// the tunables' gameData.boosts, which also seed ExtraBalls and SuperGuide, unlocked from the start, on
        /// level002), its purchase dialog's strings, its tutorials (the HUD buttons' TutorialHandlers hold them) and the
        /// fields its effect reads.
        public static void SetUpBoosts(BoostManager manager)
        {
            manager.purchaseConfirmationDialogPrefab = Build.Prefab(BoostConfirmationDialog);
            Boost[] boosts = manager.boosts;
            UIAtlas icons = new UIAtlas();
            foreach (Boost boost in boosts)
            {
                boost.iconSpriteAtlas = icons;
                boost.purchaseConfirmationTitle = "BoostTitle" + boost.boostType;
                boost.purchaseConfirmationDescription = "BoostDescription" + boost.boostType;
            }
            Unlock(boosts, "level001", Boost.BoostType.ExtraGreenPegs, Boost.BoostType.ExtraPurplePegs, Boost.BoostType.SuperMaster,
                Boost.BoostType.RingOfFire);
            Unlock(boosts, "level002", Boost.BoostType.TimeBombExtender, Boost.BoostType.EggNet);
            Unlock(boosts, "level005", Boost.BoostType.PyroBall);
            Unlock(boosts, "level009", Boost.BoostType.RainbowBall, Boost.BoostType.UnlimitedLives);

            boosts[(int)Boost.BoostType.ExtraGreenPegs].tutorialName = Tutorials.ExtraGreenPegsTutorial;
            boosts[(int)Boost.BoostType.EggNet].postLevelTutorialName = Tutorials.EggNetPostLevelTutorial;
            boosts[(int)Boost.BoostType.SuperMaster].reminderTutorialName = Tutorials.SuperMasterReminder;
            boosts[(int)Boost.BoostType.SuperMaster].reminderLossFrequency = 1;
            ((ExtraGreenPegs)boosts[(int)Boost.BoostType.ExtraGreenPegs]).boostRevealFX = Build.Prefab(LevelPrefabs.Effect);
            ((SuperGuideBoost)boosts[(int)Boost.BoostType.SuperGuide]).numberOfTurns = 3;
            ((TimeBombExtender)boosts[(int)Boost.BoostType.TimeBombExtender]).turnsToAdd = 3;
            ((EggNet)boosts[(int)Boost.BoostType.EggNet]).netPrefab = Build.Prefab(EggNetPrefab);
            ((BossBattleRetry)boosts[(int)Boost.BoostType.BossBattleRetry]).RainbowBallAmount = 3;
            PyroBall pyro = (PyroBall)boosts[(int)Boost.BoostType.PyroBall];
            pyro.ballSpriteName = "pyroball";
            pyro.ballCounterSpriteName = "pyroball_counter";
            pyro.ballTubeSpriteName = "pyroball_tube";
            pyro.ballTubeFXPrefab = pyro.smallBallFXPrefab = pyro.mediumBallFXPrefab = pyro.largeBallFXPrefab = Build.Prefab(LevelPrefabs.Effect);
        }

        private static void Unlock(Boost[] boosts, string level, params Boost.BoostType[] types)
        {
            foreach (Boost.BoostType type in types)
            {
                boosts[(int)type].unlockedAtLevel = level;
            }
        }

        /// The level scene's part: the boost buttons on the HUD, the boss-battle HUD objects (on every level, as the
        /// level prefabs hold them) and the boss battle's flag and objective icon.
        public static void BuildLevel(GameObject managers, GameObject levelPrefabs, ObjectRegistry registry, Board board)
        {
            for (int i = 0; i < HudBoosts.Length; i++)
            {
                HudBoostButton(levelPrefabs, HudBoosts[i], -4.8f + 1.5f * i);
            }

            // What BossBattleManager.SetupUI finds under "Level Prefabs" and swaps (frames, ball feeds).
            GameObject topUi = Build.Obj("top_ui", registry.primaryShooter.gameObject);
            Build.Sprite(Build.Obj("cannon_frame", topUi), "backing_sprite");
            Build.Obj("ball_counter", topUi);
            Build.Obj("balls", Build.Sprite(topUi, "orb_sprite").gameObject);
            Build.Inactive(Build.Obj("boss_ball_feed", topUi));
            Build.Inactive(Build.Obj("boss_battle_your_ball_feed", topUi));
            Build.Sprite(Build.Obj("Border", levelPrefabs), "border_right", WallRight, 0f);
            Build.Sprite(levelPrefabs, "BottomHUD", 0f, -11.8f);

            BossBattleManager boss = managers.GetComponent<BossBattleManager>();
            boss.isBossBattleActive = board.bossBattle;
            boss.objectiveIconSprite = LevelScene.BlankSprite();
            boss.objectiveBannerIconPrefab = Build.Prefab(LevelPrefabs.ObjectiveIcon);
        }

        private const float WallRight = 6.2f;

        // A HUD boost button: the 2D Toolkit item, its icon, the count the player owns and its tutorials.
        private static void HudBoostButton(GameObject levelPrefabs, Boost.BoostType type, float x)
        {
            tk2dUIItem item = Build.Item(levelPrefabs, type + "Boost", x, -11.2f, 1.4f, 1f);
            BoostButton button = item.gameObject.AddComponent<BoostButton>();
            button.boostType = type;
            button.available = true;
            button.isBossBattleBoost = type == Boost.BoostType.RainbowBall;
            button.icon = Build.Sprite(item.gameObject, type + "Icon").gameObject;
            button.counterText = Build.Text(item.gameObject, type + "Count", "", 0.5f, -0.3f, -0.1f);
            Tutorials.AddHudBoostTutorials(item.gameObject, type);
        }

        // The boost purchase dialog: title, description, icon, price (coins or money), the buy buttons and close.
        private static GameObject BoostConfirmationDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("BoostConfirmationDialog");
            GUIBoostConfirmationDialog dialog = go.AddComponent<GUIBoostConfirmationDialog>();
            dialog.titleLabel = Build.Label(go, "Title");
            dialog.bodyLabel = Build.Label(go, "Body");
            dialog.boostIcon = Build.UISprite(go, "BoostIcon");
            dialog.resultText = Build.Label(go, "Result");
            dialog.moneyBuyButton = Build.Button(go, "BuyButton", dialog, "OnBuyButtonRelease").gameObject;
            dialog.buyButtonTextManager = dialog.moneyBuyButton.AddComponent<BuyButtonTextWrangler>();
            dialog.buyButtonTextManager.buttonText = Build.Label(dialog.moneyBuyButton, "BuyLabel");
            dialog.coinBuyButton = Build.Button(go, "CoinBuyButton", dialog, "OnBuyButtonRelease").gameObject;
            dialog.coinAmount = Build.Label(dialog.coinBuyButton, "CoinAmount");
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "OnCloseButtonRelease");
            return go;
        }

        // The boss battle's result: the two masters' frames (winner on top), the title, Next / Rematch and Give Up.
        private static GameObject BossBattleResultDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("BossBattleResultDialog");
            GUIBossBattleResultDialog dialog = go.AddComponent<GUIBossBattleResultDialog>();
            dialog.playerTopFrame = Frame(go, "PlayerTop");
            dialog.playerBottomFrame = Frame(go, "PlayerBottom");
            dialog.bossTopFrame = Frame(go, "BossTop");
            dialog.bossBottomFrame = Frame(go, "BossBottom");
            dialog.titleText = Build.Label(go, "Title");
            GameObject confirm = Build.Button(go, "ConfirmButton", dialog, "OnConfirmButtonRelease").gameObject;
            dialog.confirmButtonText = Build.Label(confirm, "ConfirmLabel");
            dialog.giveUpButton = Build.Button(go, "GiveUpButton", dialog, "OnGiveUpButtonRelease").gameObject;
            dialog.giveUpButtonText = Build.Label(dialog.giveUpButton, "GiveUpLabel");
            dialog.bossWinPortraitSprite = "boss_win";
            dialog.bossLossPortraitSprite = "boss_loss";
            dialog.scoreTallyDelay = 0.3f;
            dialog.scoreTallyTime = 1f;
            dialog.scoreScaleTime = 0.3f;
            dialog.scoreScaleFactor = 1.2f;
            dialog.purchasePrefab = Build.Prefab(BossBattlePurchaseDialog);
            return go;
        }

        private static BossBattleFrameData Frame(GameObject dialog, string name)
        {
            GameObject frame = Build.Obj(name, dialog);
            return new BossBattleFrameData
            {
                frame = frame,
                background = Build.UISprite(frame, name + "Background"),
                portrait = Build.UISprite(frame, name + "Portrait"),
                masterName = Build.Label(frame, name + "Name"),
                masterScore = Build.Label(frame, name + "Score"),
            };
        }

        // The rematch offer after a lost boss battle: title, description, round, buy (coins or money), no and close.
        private static GameObject BossBattlePurchaseDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("BossBattlePurchaseDialog");
            BossBattlePurchaseConfirmationDialog dialog = go.AddComponent<BossBattlePurchaseConfirmationDialog>();
            dialog.title = Build.Label(go, "Title");
            dialog.description = Build.Label(go, "Description");
            dialog.boostDescription = Build.Label(go, "Round");
            dialog.moneyBuyButton = Build.Button(go, "BuyButton", dialog, "YesButtonClicked").gameObject;
            dialog.buyButtonTextManager = dialog.moneyBuyButton.AddComponent<BuyButtonTextWrangler>();
            dialog.buyButtonTextManager.buttonText = Build.Label(dialog.moneyBuyButton, "BuyLabel");
            dialog.coinBuyButton = Build.Button(go, "CoinBuyButton", dialog, "YesButtonClicked").gameObject;
            dialog.coinAmount = Build.Label(dialog.coinBuyButton, "CoinAmount");
            dialog.noButton = Build.Button(go, "NoButton", dialog, "NoButtonClicked");
            Build.Label(dialog.noButton.gameObject, "NoLabel", "No Thanks");
            dialog.closeButton = Build.Button(go, "CloseButton", dialog, "NoButtonClicked");
            return go;
        }

        /// LevelManager.endOfGameDialogList: what the masters say when the last level of the map (the boss) is beaten,
        /// before the result dialog.
        public static List<MasterDialogData> EndOfGameDialogs()
        {
            return new List<MasterDialogData> { new MasterDialogData { overrideWithPrefab = Build.Prefab(EndOfGameMasterDialog) } };
        }

        // The masters' end-of-game words on the board: the text and the OK item that dismisses them.
        private static GameObject EndOfGameMasterDialogPrefab()
        {
            GameObject go = Prefabs.DialogRoot("EndOfGameMasterDialog");
            Build.Text(go, "EndOfGameText", "You have beaten every level. More are coming soon!");
            Build.Item(go, "EndOfGameOkButton", 0f, -2f, 2f, 1f);
            return go;
        }

        // The floating "ball returned" picture that BallReturnedPrompt shows (through EffectManager.DisplayFeedbackImage)
        // when a stuck ball is given back: a sprite and its text.
        private static GameObject BallReturnedSplashPrefab()
        {
            GameObject go = Build.Sprite(null, "BallReturnedSplash").gameObject;
            Build.Text(go, "BallReturnedText");
            return go;
        }

        // The egg net: a row of lines that eggs rest on, with the counter of the turns it stays (EggNet.numberOfTurns).
        private static GameObject EggNetNetPrefab()
        {
            GameObject go = Build.Obj("EggNet");
            for (int i = 0; i < 4; i++)
            {
                GameObject line = Build.Obj("NetLine" + (i + 1), go, -4.5f + 3f * i, 0f);
                Build.Obj("p0", line, -1.5f, 0f);
                Build.Obj("p1", line, 1.5f, 0f);
                // The game keeps eggs on the net itself (EggHatcher hands a dropped egg to EggNet.RescueEgg, which sets it on
                // the nearest line): the lines mark the net, the balls fall through it to the bucket.
                line.AddComponent<LinePhysics>().collideableByDefault = false;
            }
            Build.Text(go, "EggNetTurns", "3", 5f, 0.5f);
            return go;
        }

        /// The screen's lines of the boosts and the boss battle: the HUD's boost buttons with the counts they show, the
        /// green and purple pegs on the board, the next ball on fire or a rainbow ball, the egg net's turns, unlimited
        /// lives; in a boss battle whose turn it is, the boss's score and turns left.
        public static void AppendScreen(StringBuilder sb)
        {
            ObjectRegistry registry = Managers.objectRegistry;
            if (registry == null || registry.root == null)
            {
                return;
            }
            sb.Append("  boosts:");
            foreach (BoostButton button in registry.root.GetComponentsInChildren<BoostButton>())
            {
                sb.Append(" [").Append(button.name).Append("] ").Append(button.counterText.text).Append(';');
            }
            int green = 0, purple = 0;
            foreach (Peg peg in Managers.pegManager.allPegsAndBricks)
            {
                if (peg != null && !peg.IsTouched())
                {
                    green += peg.type == Peg.Type.Green ? 1 : 0;
                    purple += peg.type == Peg.Type.Purple ? 1 : 0;
                }
            }
            sb.Append(" green pegs ").Append(green).Append(", purple pegs ").Append(purple);
            GameObject next = registry.primaryShooter != null ? registry.primaryShooter.nextBall : null;
            Ball ball = next != null ? next.GetComponent<Ball>() : null;
            if (ball != null && ball.rainbowBallFX.activeSelf)
            {
                sb.Append(", next ball: rainbow ball");
            }
            else if (ball != null && ball.ringOfFireEnabled)
            {
                sb.Append(", next ball: fire ball");
            }
            GameObject net = GameObject.Find("EggNet(Clone)");
            if (net != null)
            {
                sb.Append(", egg net ").Append(net.GetComponentInChildren<tk2dTextMesh>().text).Append(" turns");
            }
            if (PersistedDataManager.instance.GetUnlimitedLivesActive())
            {
                sb.Append(", unlimited lives");
            }
            sb.AppendLine();
            BossBattleManager boss = Managers.bossBattleManager;
            if (boss != null && boss.isBossBattleActive)
            {
                sb.Append("  boss battle: ").Append(boss.isBossControllingShooter ? "boss's turn" : "your turn")
                    .Append(", boss score ").Append(Managers.bossScoreManager.runningTotalScore)
                    .Append(", boss turns left ").Append(boss.aiTurnsRemaining).AppendLine();
            }
        }
    }
}
