// A level scene: the LevelMonitor, the main camera, the Managers object (every component Managers.Awake looks up, the
// objectives child), the "masters" object (one MasterPower a master), and "/Scene Root" with the level objects (the
// board's pegs, the bucket, the bonus buckets, the board overlay) and the level prefabs (walls, ceiling, floor, the
// shooter, the HUD, the fever objects). The touch target that aims and fires covers the board.
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class LevelScene
    {
        // Board geometry, in the scene root's units (the board manager scales the root by 0.85 at start).
        private const float WallX = 6.2f;
        private const float FloorY = -11.5f;
        private const float CeilingY = 11f;
        private const float ShooterY = 9.6f;
        private const float BucketY = -10.2f;

        public static void Build(Board board)
        {
            Host.Build.Obj("LevelMonitor").AddComponent<LevelMonitor>();
            Scenes.MainCamera();

            // Managers comes first: its Awake must run before every other script of the level.
            GameObject managersObject = Host.Build.Obj("Managers");
            managersObject.AddComponent<Managers>();
            GameObject root = Host.Build.Obj("Scene Root");
            GameObject levelObjects = Host.Build.Obj("Level Objects", root);
            GameObject levelPrefabs = Host.Build.Obj("Level Prefabs", root);

            ObjectRegistry registry = BuildManagers(managersObject, board);
            registry.root = root;
            registry.levelObjects = levelObjects;

            BuildMasters();
            BuildWalls(levelPrefabs, registry);
            BuildShooter(levelPrefabs, registry);
            BuildHud(levelPrefabs, registry);
            BuildFever(levelPrefabs, registry);
            BuildBoard(levelObjects, registry, board);
            SpecialPieces.Build(managersObject, levelObjects, board);
            BuildTouchTarget(registry);
            Tutorials.Build(board, managersObject, registry);
            Services.BuildDebugDisplays(levelPrefabs);
            BoardPieces.Build(levelObjects, managersObject.transform.Find("Objectives").gameObject, board);
            BoardPieces.Zoom(levelPrefabs, registry);
            MasterPrefabs.Fill(managersObject.GetComponent<MasterPowersManager>(), levelPrefabs, registry, board);
            Minigames.Fill(managersObject.GetComponent<MinigameManager>(), levelPrefabs);

            BoostsAndBoss.BuildLevel(managersObject, levelPrefabs, registry, board);

            // The board manager starts last (Unity's script execution order): when the A/B data is already there, its
            // Start raises OnBoardStart at once, and the objectives, fever manager and boost buttons listen from their own
            // Start.
            AddBoardManager(managersObject, board);
        }

        private static void AddBoardManager(GameObject go, Board board)
        {
            BoardManager boardManager = go.AddComponent<BoardManager>();
            boardManager.levelDescriptiveName = board.descriptiveName;
            boardManager.ballCount = board.ballCount;
            boardManager.ballStuckTimeout = 1f;
            // A thing moving below the bucket is about to drop (the fever's slow motion): world units, the board scaled by 0.85.
            boardManager.dropYThreshold = (FloorY + 0.5f) * 0.85f;
            boardManager.gameTextPosition = new Vector3(0f, 2f, -1f);
            boardManager.stageRemixParams = new StageRemixParameters();
            boardManager.postLevelDialogPrefab = Host.Build.Prefab(LevelPrefabs.PostLevelDialog);
            boardManager.inLevelPauseMenuDialogPrefab = Host.Build.Prefab(LevelPrefabs.PauseDialog);
            boardManager.quitConfirmationDialogPrefab = Host.Build.Prefab(LevelPrefabs.QuitConfirmationDialog);
            boardManager.objectiveBannerPrefab = Host.Build.Prefab(LevelPrefabs.ObjectiveBanner);
            boardManager.introDialogPrefab = Host.Build.Prefab(DialogPrefabs.IntroDialog);
            boardManager.replayIntroDialogPrefab = Host.Build.Prefab(DialogPrefabs.IntroDialog);
            boardManager.lifeBankDialogPrefab = Host.Build.Prefab(DialogPrefabs.LifeBankDialog);
            boardManager.bossBattleResultDialogPrefab = Host.Build.Prefab(BoostsAndBoss.BossBattleResultDialog);
        }

        private static ObjectRegistry BuildManagers(GameObject go, Board board)
        {
            go.AddComponent<TouchScript.TouchManager>();
            go.AddComponent<tk2dUIManager>();

            PhysLibManager physLib = go.AddComponent<PhysLibManager>();
            physLib.defaultTimeStepMultiplier = 1f;
            physLib.fastForwardTimeStepModifier = 3f;
            physLib.fastForwardTweenTime = 0.5f;

            go.AddComponent<SoundManager>();

            ScoreManager playerScore = go.AddComponent<ScoreManager>();
            playerScore.isPlayerScoreManager = true;
            ScoreManager bossScore = go.AddComponent<ScoreManager>();
            bossScore.isPlayerScoreManager = false;
            foreach (ScoreManager score in new[] { playerScore, bossScore })
            {
                score.starThreshold1 = board.starThresholds[0];
                score.starThreshold2 = board.starThresholds[1];
                score.starThreshold3 = board.starThresholds[2];
                score.multiplierThresholds = BoardPieces.Multipliers(board.orangePegs);
                score.freeBallThresholds = new[] { 25000, 75000, 125000 };
            }

            MasterPowersManager masterPowers = go.AddComponent<MasterPowersManager>();
            masterPowers.defaultMasterPowerID = board.master;
            go.AddComponent<GameTextManager>();
            StyleShots(go.AddComponent<StyleShotsManager>());

            FeverManager fever = go.AddComponent<FeverManager>();
            fever.lookAheadTime = 0.5f;
            fever.lookAheadBallRadiusMultiplier = 1.5f;
            fever.maxSlowdownFactor = 0.25f;
            fever.minSlowdownFactor = 1f;
            fever.maxDroppableSlowdownFactor = 0.25f;
            fever.slowdownTime = 0.3f;
            fever.zoomFactor = 1.5f;
            fever.zoomInTime = 0.3f;
            fever.feverZoomOutTime = 0.5f;
            fever.missZoomOutTime = 0.5f;
            fever.cameraShakeAmount = 0.2f;
            fever.cameraShakeTime = 0.5f;
            fever.feverBumperRestitution = 0.5f;
            fever.autoBonusShotsDelay = 0.5f;
            fever.autoBonusShotNonEggStartDelay = 0.5f;
            fever.maxAutoShotAngle = 60f;
            fever.explosionEffect = Host.Build.Prefab(LevelPrefabs.Effect);

            DebugMenuManager debugMenu = go.AddComponent<DebugMenuManager>();
            debugMenu.buttonPrefab = Host.Build.Prefab(LevelPrefabs.DebugButton);
            debugMenu.backgroundPrefab = Host.Build.Prefab(LevelPrefabs.DebugBackground);
            debugMenu.buttonPosition = new Vector3(-5f, 9.5f, -1f);
            debugMenu.buttonScale = Vector3.one;

            ObjectRegistry registry = go.AddComponent<ObjectRegistry>();

            PegManager pegManager = go.AddComponent<PegManager>();
            pegManager.redPegsCount = board.orangePegs;
            pegManager.greenPegsCount = board.greenPegs;
            pegManager.purplePegsCount = board.purplePegs;
            pegManager.maxRandomSeed = board.maxRandomSeed;
            pegManager.minDistanceBetweenRedPegs = 0.5f;
            pegManager.minDistanceBetweenGreenPegs = 0.5f;
            pegManager.crumbleDelay = 0.05f;
            pegManager.preCrumbleDelay = 0.2f;
            pegManager.postCrumbleDelay = 0.2f;
            pegManager.bonusPegStarPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            pegManager.AGroupParameters = new PegGroupParams();
            pegManager.BGroupParameters = new PegGroupParams();
            pegManager.CGroupParameters = new PegGroupParams();
            pegManager.DGroupParameters = new PegGroupParams();

            go.AddComponent<BaddieManager>();
            go.AddComponent<CameraFXManager>().levelShadePrefab = Host.Build.Prefab(LevelPrefabs.LevelShade);
            go.AddComponent<EffectManager>().feedbackImageLocation = new Vector3(0f, 8f, -1f);
            go.AddComponent<MinigameManager>().minigamePrefabs = new GameObject[0];
            go.AddComponent<BossBattleManager>();
            go.AddComponent<ShotRefinementManager>();
            ScoreFeedbackManager feedback = go.AddComponent<ScoreFeedbackManager>();
            feedback.feedbackPrefabs = new GameObject[0];
            feedback.feedbackThresholds = new int[0];
            go.AddComponent<FramerateManager>().windowLength = 1f;
            go.AddComponent<AdaptiveDifficultyManager>();

            SerializationManager serialization = go.AddComponent<SerializationManager>();
            // Indexed by PeggleSerializable.SerializableType (Peg .. AutoCannon): what a restored snapshot re-creates.
            serialization.serializablePrefabs = new GameObject[14];
            serialization.serializablePrefabs[(int)PeggleSerializable.SerializableType.Peg] = Host.Build.Prefab(LevelPrefabs.Peg);
            serialization.serializablePrefabs[(int)PeggleSerializable.SerializableType.Brick] = Host.Build.Prefab(LevelPrefabs.Brick);
            serialization.maxStateSnapshots = 2;

            go.AddComponent<LogManager>();
            go.AddComponent<TimeBombManager>();
            MasterDialogManager masterDialogs = go.AddComponent<MasterDialogManager>();
            masterDialogs.dialogList = new List<MasterDialogData>();
            InstructionsDialogManager instructions = go.AddComponent<InstructionsDialogManager>();
            instructions.dialogList = new List<InstructionsDialogData>();

            ObjectPoolManager pools = go.AddComponent<ObjectPoolManager>();
            pools.pools = Pools();

            go.AddComponent<CuratedRandomnessManager>().armorSettings = new List<ArmorParameters>();
            PointOfLossPurchaseManager pointOfLoss = go.AddComponent<PointOfLossPurchaseManager>();
            pointOfLoss.pointOfLossDialogPrefab = Host.Build.Prefab(DialogPrefabs.PointOfLossDialog);
            pointOfLoss.pointOfLossBundleDialogPrefab = Host.Build.Prefab(DialogPrefabs.PointOfLossDialog);

            // The objectives: the orange pegs are the level's default (primary) objective.
            GameObject objectives = Host.Build.Obj("Objectives", go);
            objectives.AddComponent<ObjectivesManager>().defaultIconPrefab = Host.Build.Prefab(LevelPrefabs.ObjectiveIcon);
            RedPegObjective redPegs = objectives.AddComponent<RedPegObjective>();
            redPegs.isDefaultObjective = true;
            redPegs.iconSprite = BlankSprite();
            objectives.AddComponent<EggHatcherObjective>().iconSprite = BlankSprite();
            objectives.AddComponent<DropTheThingObjective>().iconSprite = BlankSprite();
            objectives.AddComponent<StyleShotObjective>().iconSprite = BlankSprite();
            return registry;
        }

        // The style shots: each shows a splash (image, name and points) or plays an effect.
        private static void StyleShots(StyleShotsManager style)
        {
            style.orangeAttackThresholds = new[] { 0, 0, 2, 3, 3, 4, 4, 5 };
            GameObject splash = Host.Build.Prefab(LevelPrefabs.StyleShotSplash);
            style.extremeSlidePrefab = style.coolClearPrefab = style.kickTheBucketPrefab = style.longShotPrefab = splash;
            style.luckyBouncePrefab = style.orangeAttackPrefab = style.superLongShotPrefab = style.freeBallPrefab = splash;
            style.blazeOfGloryPrefab = style.bonusPegPrefab = style.megaExtremeSlidePrefab = style.doubleGuidePrefab = splash;
            style.multiballMadnessPrefab = style.triplePlayPrefab = style.wallSkillzPrefab = style.freeBallFrenzyPrefab = splash;
            style.offTheWallPrefab = style.eggBasketPrefab = style.bejeweledPrefab = style.peggleBlastPrefab = splash;
            GameObject effect = Host.Build.Prefab(LevelPrefabs.Effect);
            style.slideFireEffectPrefab = style.rainbowWipePrefab = style.superRainbowWipePrefab = style.shamrockSpewPrefab = effect;
            style.extremeSlideTrailEffectPrefab = style.megaExtremeSlideTrailEffectPrefab = style.wallSkillzTrailEffectPrefab = effect;
            style.peggleBlastFireworksPrefab = effect;
        }

        // One pool a PoolType: the game texts share one prefab, the effects another (the peg explosion has its own).
        private static ObjectPoolManager.ObjectPool[] Pools()
        {
            int count = System.Enum.GetValues(typeof(ObjectPoolManager.PoolType)).Length;
            var pools = new ObjectPoolManager.ObjectPool[count];
            for (int i = 0; i < count; i++)
            {
                var type = (ObjectPoolManager.PoolType)i;
                string prefab = type.ToString().StartsWith("GameText_") ? LevelPrefabs.GameText
                    : type == ObjectPoolManager.PoolType.PegBlueExplosion ? LevelPrefabs.PegExplosion
                    : LevelPrefabs.PooledEffect;
                pools[i] = new ObjectPoolManager.ObjectPool { prefab = type == ObjectPoolManager.PoolType.Unknown ? null : Host.Build.Prefab(prefab) };
            }
            return pools;
        }

        // The "masters" object: one MasterPower component for each of the ten masters.
        private static void BuildMasters()
        {
            GameObject go = Host.Build.Obj("Masters");
            go.tag = "masters";
            Master<EmptyMaster>(go, MasterPowersManager.MasterPowerID.NONE, "None", MasterPowerType.IMMEDIATE);
            SuperGuide bjorn = Master<SuperGuide>(go, MasterPowersManager.MasterPowerID.BJORN, "Bjorn", MasterPowerType.ACTIVE_FOR_TURNS);
            bjorn.useCustomGuide = true;
            bjorn.customGuideParams = new GuideParams { guideMaterial = new Material((Shader)null) };
            AssemblyCSharp.EvilSuperGuide evil = Master<AssemblyCSharp.EvilSuperGuide>(go, MasterPowersManager.MasterPowerID.EVIL_BJORN, "Evil Bjorn", MasterPowerType.ACTIVE_FOR_TURNS);
            evil.isBossPower = true;
            evil.customGuideParams = new GuideParams { guideMaterial = new Material((Shader)null) };
            Master<BlueYourself>(go, MasterPowersManager.MasterPowerID.BLUE_YOURSELF, "Blue", MasterPowerType.ACTIVE_FOR_TURNS);
            Master<DraggableBucket>(go, MasterPowersManager.MasterPowerID.DRAGGABLE_BUCKET, "Bucket", MasterPowerType.ACTIVE_FOR_TURNS);
            Master<Multiball>(go, MasterPowersManager.MasterPowerID.JIMMY, "Jimmy", MasterPowerType.IMMEDIATE);
            Master<SpawnShooters>(go, MasterPowersManager.MasterPowerID.SPAWN_SHOOTERS, "Shooters", MasterPowerType.ACTIVE_FOR_TURNS);
            SuperSlime slime = Master<SuperSlime>(go, MasterPowersManager.MasterPowerID.SUPER_SLIME, "Slime", MasterPowerType.ACTIVE_FOR_TURNS);
            slime.slimeBallPrefab = Host.Build.Prefab(LevelPrefabs.Ball);
            SonicScream scream = Master<SonicScream>(go, MasterPowersManager.MasterPowerID.SONIC_SCREAM, "Scream", MasterPowerType.ACTIVE_FOR_TURNS);
            scream.customGuideParams = new GuideParams { guideMaterial = new Material((Shader)null) };
            scream.ballShotGuideParams = new GuideParams { guideMaterial = new Material((Shader)null) };
            GrowingBall growing = Master<GrowingBall>(go, MasterPowersManager.MasterPowerID.GROWING_BALL, "Growing", MasterPowerType.ACTIVE_FOR_TURNS);
            growing.growBallPrefab = Host.Build.Prefab(LevelPrefabs.Ball);
        }

        private static T Master<T>(GameObject go, MasterPowersManager.MasterPowerID id, string name, MasterPowerType type) where T : MasterPower
        {
            T power = go.AddComponent<T>();
            power.masterPowerID = id;
            power.masterName = name;
            power.powerType = type;
            power.numberOfTurnsActive = 2;
            power.superMasterTurnsActive = 3;
            return power;
        }

        // Walls (found by path by the style shots), ceiling and floor: lines the ball bounces off.
        private static void BuildWalls(GameObject levelPrefabs, ObjectRegistry registry)
        {
            registry.leftWall = Line(levelPrefabs, "Wall_L", -WallX, 0f, 0f, -14f, 0f, 14f, true);
            registry.rightWall = Line(levelPrefabs, "Wall_R", WallX, 0f, 0f, 14f, 0f, -14f, true);
            registry.ceiling = Line(levelPrefabs, "Ceiling", 0f, CeilingY, WallX, 0f, -WallX, 0f, false);
            registry.floor = Host.Build.Obj("Floor", levelPrefabs, 0f, FloorY);
        }

        public static GameObject Line(GameObject parent, string name, float x, float y, float x0, float y0, float x1, float y1, bool isWall)
        {
            GameObject go = Host.Build.Obj(name, parent, x, y);
            Host.Build.Obj("p0", go, x0, y0);
            Host.Build.Obj("p1", go, x1, y1);
            Host.Build.Obj("border_left", go);
            Host.Build.Sprite(go, name + "_sprite");
            LinePhysics line = go.AddComponent<LinePhysics>();
            line.isWall = isWall;
            line.restitution = 0.7f;
            return go;
        }

        // The cannon at the top (tag "shooter"): rotation point, fire point, guide, ball tube, character.
        private static void BuildShooter(GameObject levelPrefabs, ObjectRegistry registry)
        {
            GameObject go = Host.Build.Obj("Shooter", levelPrefabs, 0f, ShooterY, -0.5f);
            go.tag = "shooter";
            GameObject rotation = Host.Build.Obj("RotationPoint", go);
            GameObject fire = Host.Build.Obj("FirePoint", rotation, 0f, -1.2f);
            // The character stands just above the cannon (off the origin: the dialogs that borrow it put it back only then).
            GameObject character = Host.Build.Obj("CharacterRoot", go, 0f, 0.5f);
            tk2dSprite backing = Host.Build.Sprite(go, "Backing");

            GuideRenderer guide = Guide(go);
            guide.guideStartColor = Color.white;
            guide.guideEndColor = new Color(1f, 1f, 1f, 0.2f);

            ShooterCharacter shooterCharacter = go.AddComponent<ShooterCharacter>();
            shooterCharacter.rotationPoint = rotation;
            shooterCharacter.characterRoot = character;
            shooterCharacter.backingSpriteMeshFilter = backing.GetComponent<MeshFilter>();

            Shooter shooter = go.AddComponent<Shooter>();
            shooter.rotationPoint = rotation;
            shooter.firePoint = fire;
            shooter.ballPrefab = Host.Build.Prefab(LevelPrefabs.Ball);
            shooter.ballVelocity = 20f;
            shooter.bjornCannonShotEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            shooter.cannonFrame = Host.Build.Obj("CannonFrame", go);
            GameObject cannon = Host.Build.Sprite(rotation, "Cannon").gameObject;
            shooter.cannonAnimator = cannon.AddComponent<tk2dSpriteAnimator>();
            shooter.cannonAnimatorFront = Host.Build.Sprite(rotation, "CannonFront", 0f, 0f, -0.2f).gameObject.AddComponent<tk2dSpriteAnimator>();
            shooter.masterPowerCounter = Host.Build.Text(go, "MasterPowerCounter");
            shooter.ballCounterBgSprite = Host.Build.Sprite(go, "BallCounterBg");
            shooter.ballTubeSprite = Host.Build.Sprite(go, "BallTube");
            shooter.guideHitObject = Host.Build.Sprite(go, "GuideHit").gameObject;
            shooter.guideHitSlimeFX = Host.Build.Inactive(Host.Build.Obj("GuideHitSlimeFX", go));
            // The ball tube: one ball sprite a ball left (the shooter hides them as balls are shot).
            GameObject tube = Host.Build.Obj("TubeBalls", go, -1.5f, 0f);
            shooter.balls = new GameObject[20];
            for (int i = 0; i < shooter.balls.Length; i++)
            {
                shooter.balls[i] = Host.Build.Inactive(Host.Build.Sprite(tube, "TubeBall" + (i + 1), 0f, -0.3f * i).gameObject);
            }
            shooter.duelPlayerBalls = new GameObject[0];
            shooter.duelBossBalls = new GameObject[0];
            shooter.freeBallText = Host.Build.Text(go, "FreeBallText");
            shooter.characterRoot = character;
            shooter.backingSprite = backing;
            shooter.freeBallMeter = FreeBallMeter(go);
            registry.primaryShooter = shooter;
        }

        // The free-ball meter round the cannon: one ring a free-ball threshold, texts, flashes and a cover.
        private static FreeBallMeter FreeBallMeter(GameObject shooter)
        {
            GameObject go = Host.Build.Obj("FreeBallMeter", shooter);
            FreeBallMeter meter = go.AddComponent<FreeBallMeter>();
            meter.markers = new GameObject[0];
            meter.meters = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject ring = Host.Build.Obj("FreeBallRing" + (i + 1), go);
                Host.Build.AddQuad(ring, 2f, 2f);
                ring.AddComponent<tk2dClippedSprite>();
                meter.meters[i] = ring;
            }
            meter.freeBallText = Host.Build.Text(go, "FreeBallGoal");
            meter.freeBallThresholdPassedText = Host.Build.Text(go, "FreeBallEarned");
            meter.meterFlash = Host.Build.Sprite(go, "MeterFlash");
            meter.meterGlow = Host.Build.Sprite(go, "MeterGlow");
            meter.meterBeamGlow = Host.Build.Sprite(go, "MeterBeamGlow");
            meter.ballCounter = Host.Build.Sprite(go, "FreeBallCounter");
            meter.textColors = new Color32[] { new Color32(255, 255, 255, 255), new Color32(255, 255, 0, 255), new Color32(255, 128, 0, 255) };
            meter.meterFlashColors = new Color32[] { new Color32(255, 255, 255, 255), new Color32(255, 255, 0, 255), new Color32(255, 128, 0, 255) };
            meter.trailEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            meter.freeBallMeterCover = Host.Build.Sprite(go, "FreeBallMeterCover").gameObject;
            meter.freeBallMeterCoverTweenTime = 0.3f;
            return meter;
        }

        // The HUD: score, star meter, ball counter, objectives, settings and fire buttons, coin flip, ball-returned
        // prompt, and the boss-battle copies that BossBattleManager hides on normal levels.
        private static void BuildHud(GameObject levelPrefabs, ObjectRegistry registry)
        {
            GameObject scoreObject = Host.Build.Obj("ScoreUI", levelPrefabs, 0f, 10.5f, -1f);
            registry.scoreUI = registry.playerScoreUI = ScoreUI(scoreObject);
            Host.Build.Sprite(scoreObject, "ScoreBg");
            GameObject bossScoreObject = Host.Build.Obj("BossScoreUI", levelPrefabs, 0f, 10.5f, -1f);
            registry.bossScoreUI = ScoreUI(bossScoreObject);

            registry.starMeter = StarMeter(levelPrefabs, "StarMeter", 0f);
            registry.bossScoreMeter = StarMeter(levelPrefabs, "BossStarMeter", 1f).gameObject;

            GameObject ballCounter = Host.Build.Obj("BallCounter", levelPrefabs, -5f, 9f, -1f);
            registry.ballCounterText = registry.defaultBallCounterText = Host.Build.Text(ballCounter, "BallCount");
            GameObject yours = Host.Build.Obj("YourBallCounter", levelPrefabs, -5f, 9f, -1f);
            registry.yourBallCounterText = Host.Build.Text(yours, "YourBallCount");
            GameObject boss = Host.Build.Obj("BossBallCounter", levelPrefabs, 5f, 9f, -1f);
            registry.bossBallCounterText = Host.Build.Text(boss, "BossBallCount");

            GameObject objectivesObject = Host.Build.Obj("ObjectivesUI", levelPrefabs, 4f, 10.5f, -1f);
            ObjectivesUIController objectives = objectivesObject.AddComponent<ObjectivesUIController>();
            objectives.oneObjectiveLayout = Host.Build.Obj("OneObjective", objectivesObject);
            objectives.textField = Host.Build.Text(objectives.oneObjectiveLayout, "ObjectiveText").gameObject;
            objectives.oneObjectiveIcon = Host.Build.Sprite(objectives.oneObjectiveLayout, "ObjectiveIcon").gameObject;
            objectives.twoObjectiveLayout = Host.Build.Obj("TwoObjectives", objectivesObject);
            objectives.twoObjectivePegTextField = Host.Build.Text(objectives.twoObjectiveLayout, "PegObjectiveText").gameObject;
            objectives.twoObjectiveOtherTextField = Host.Build.Text(objectives.twoObjectiveLayout, "OtherObjectiveText").gameObject;
            objectives.twoObjectiveIcon = Host.Build.Sprite(objectives.twoObjectiveLayout, "OtherObjectiveIcon").gameObject;
            objectives.bgHighlight = Host.Build.Sprite(objectivesObject, "ObjectivesHighlight").gameObject;
            registry.objectivesUI = objectives;

            tk2dUIItem settings = Host.Build.Item(levelPrefabs, "SettingsButton", -5.5f, 10.5f);
            settings.gameObject.AddComponent<SettingsButton>();
            tk2dUIItem fireButton = Host.Build.Item(levelPrefabs, "FireButton", 5.5f, -10.5f);
            fireButton.gameObject.AddComponent<FireButton>();

            GameObject coinFlipObject = Host.Build.Obj("CoinFlip", levelPrefabs, 0f, 0f, -1f);
            CoinFlip coinFlip = coinFlipObject.AddComponent<CoinFlip>();
            coinFlip.freeBallSprite = Host.Build.Sprite(coinFlipObject, "FreeBall").gameObject;
            coinFlip.noBallSprite = Host.Build.Sprite(coinFlipObject, "NoBall").gameObject;
            coinFlip.yourTurnSprite = Host.Build.Sprite(coinFlipObject, "YourTurn").gameObject;
            coinFlip.theirTurnSprite = Host.Build.Sprite(coinFlipObject, "TheirTurn").gameObject;
            coinFlip.textPlacement = Host.Build.Obj("CoinFlipText", coinFlipObject, 0f, 1f);
            coinFlip.spinSpeed = 720f;
            coinFlip.spinTime = 1f;
            coinFlip.postSpinTime = 0.5f;
            coinFlip.successRate = 0.5f;
            coinFlip.successRateZeroBalls = 0.5f;
            registry.coinFlip = coinFlip;

            BallReturnedPrompt prompt = Host.Build.Obj("BallReturnedPrompt", levelPrefabs).AddComponent<BallReturnedPrompt>();
            prompt.splashPrefab = Host.Build.Prefab(BoostsAndBoss.BallReturnedSplash);
            prompt.tweenTime = 0.5f;
            registry.ballReturnedPrompt = prompt;
        }

        private static ScoreUIController ScoreUI(GameObject go)
        {
            ScoreUIController score = go.AddComponent<ScoreUIController>();
            score.scoreTotal = Host.Build.Text(go, "ScoreTotal", "0");
            score.scoreTallyUpper = Host.Build.Text(go, "ScoreTallyUpper");
            score.scoreTallyLower = Host.Build.Text(go, "ScoreTallyLower");
            score.scoreTallyStyle = Host.Build.Text(go, "ScoreTallyStyle");
            score.scoreDisplayTime = 1.5f;
            return score;
        }

        private static StarMeter StarMeter(GameObject parent, string name, float x)
        {
            GameObject go = Host.Build.Obj(name, parent, x, 9.8f, -1f);
            StarMeter meter = go.AddComponent<StarMeter>();
            meter.markers = new[]
            {
                Host.Build.Sprite(go, "star_1", 1f, 0f).gameObject,
                Host.Build.Sprite(go, "star_2", 2f, 0f).gameObject,
                Host.Build.Sprite(go, "star_3", 3f, 0f).gameObject,
            };
            GameObject fill = Host.Build.Obj("Filled", go);
            Host.Build.AddQuad(fill, 4f, 0.5f);
            fill.AddComponent<tk2dClippedSprite>();
            meter.clippedFill = fill;
            meter.normalBackground = Host.Build.Sprite(go, "Background").gameObject;
            meter.bossBattleText = Host.Build.Text(go, "BossBattleText");
            return meter;
        }

        // The fever objects: meter, rainbow, score tally, stars, the master's TV, the fever camera, the bonus buckets'
        // "ultra extreme" text.
        private static void BuildFever(GameObject levelPrefabs, ObjectRegistry registry)
        {
            GameObject meterObject = Host.Build.Obj("FeverMeter", levelPrefabs, 0f, FloorY + 0.5f, -1f);
            FeverMeter meter = meterObject.AddComponent<FeverMeter>();
            meter.filledMeter = Host.Build.Obj("FilledMeter", meterObject);
            Host.Build.AddQuad(meter.filledMeter, 10f, 0.5f);
            meter.filledMeter.AddComponent<tk2dClippedSprite>();
            meter.multipliersFull = new GameObject[5];
            for (int i = 0; i < 5; i++)
            {
                meter.multipliersFull[i] = Host.Build.Sprite(meterObject, "Multiplier" + (i + 1)).gameObject;
            }
            meter.meterBar = Host.Build.Obj("MeterBar", meterObject, -5f, 0f);
            meter.fillStartPlaceholder = Host.Build.Obj("FillStart", meterObject, -5f, 0f);
            meter.fillEndPlaceholder = Host.Build.Obj("FillEnd", meterObject, 5f, 0f);
            meter.orangePegEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            meter.multiplierEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            meter.shootParticles = false;
            registry.feverMeter = meter;

            GameObject rainbowObject = Host.Build.Obj("FeverRainbow", levelPrefabs, 0f, 0f, -1f);
            FeverRainbow rainbow = rainbowObject.AddComponent<FeverRainbow>();
            rainbow.radius = 5f;
            rainbow.thickness = 1f;
            rainbow.numQuads = 16;
            rainbow.rotationTime = 0.5f;
            rainbow.showStarsTime = 0.5f;
            rainbow.rainbowMesh = new Mesh();
            rainbow.rainbowObject = Host.Build.Obj("Rainbow", rainbowObject);
            Host.Build.AddQuad(rainbow.rainbowObject);
            rainbow.sparkleEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            registry.feverRainbow = rainbow;

            GameObject tallyObject = Host.Build.Obj("FeverScoreTally", levelPrefabs, 0f, 2f, -1.5f);
            FeverScoreTally tally = tallyObject.AddComponent<FeverScoreTally>();
            tally.slideTime = 0.3f;
            tally.pointsDrainTime = 1f;
            tally.delayTime = 0.3f;
            tally.postTallyDelay = 0.5f;
            tally.postBonusTallyDelay = 0.5f;
            tally.textUpper = Host.Build.Text(tallyObject, "TallyUpper");
            tally.textLower1 = Host.Build.Text(tallyObject, "TallyLower1");
            tally.textLower2 = Host.Build.Text(tallyObject, "TallyLower2");
            tally.textMinigame = Host.Build.Text(tallyObject, "TallyMinigame");
            registry.feverScoreTally = tally;

            GameObject starsObject = Host.Build.Obj("FeverStarUI", levelPrefabs, 0f, -2f, -1.5f);
            FeverStarUI stars = starsObject.AddComponent<FeverStarUI>();
            stars.slideInTime = 0.3f;
            stars.starShrinkScale = 0.8f;
            stars.starShrinkTime = 0.2f;
            stars.starPopTime = 0.2f;
            stars.filledStars = new tk2dClippedSprite[3];
            for (int i = 0; i < 3; i++)
            {
                GameObject star = Host.Build.Obj("FeverStar" + (i + 1), starsObject, -1.5f + 1.5f * i, 0f);
                Host.Build.AddQuad(star);
                stars.filledStars[i] = star.AddComponent<tk2dClippedSprite>();
            }
            stars.starFXPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            registry.feverStarUI = stars;

            GameObject tvObject = Host.Build.Obj("MasterTV", levelPrefabs, -4f, -6f, -1.5f);
            SlideInAndOut slide = tvObject.AddComponent<SlideInAndOut>();
            slide.slideTo = Host.Build.Obj("MasterTVShown", levelPrefabs, -4f, -4f, -1.5f);
            slide.slideInTime = 0.3f;
            slide.slideOutTime = 0.3f;
            FeverMasterTV tv = tvObject.AddComponent<FeverMasterTV>();
            tv.characterRoot = Host.Build.Obj("TVCharacterRoot", tvObject);
            registry.masterTVScreen = tv;

            GameObject feverCamera = Host.Build.Obj("FeverUICamera", levelPrefabs, 0f, 0f, -10f);
            Camera camera = feverCamera.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 10f;
            camera.enabled = false;
            registry.feverUICamera = camera;

            registry.ultraExtremeFeverText = Host.Build.Text(levelPrefabs, "UltraExtremeFever", "", 0f, 3f, -1.5f).gameObject.AddComponent<UltraExtremeFeverText>();
        }

        // The board: the pegs, the moving bucket, the bonus buckets that replace it in fever, and the overlay that
        // reveals the board.
        private static void BuildBoard(GameObject levelObjects, ObjectRegistry registry, Board board)
        {
            int n = 0;
            foreach (PegSpot spot in board.pegs)
            {
                PegObject(levelObjects, spot, ++n);
            }

            GameObject bucketObject = Host.Build.Obj("Bucket", levelObjects, 0f, BucketY, -0.2f);
            bucketObject.tag = "bucket";
            GameObject bucketRoot = Host.Build.Obj("BucketRoot", bucketObject);
            GameObject back = Host.Build.Sprite(bucketRoot, "bucket_back", 0f, 0f, 0.1f).gameObject;
            GameObject front = Host.Build.Sprite(bucketRoot, "bucket_front", 0f, 0f, -0.1f).gameObject;
            Bucket bucket = bucketObject.AddComponent<Bucket>();
            bucket.bucket_sprite_back = back;
            bucket.bucket_sprite_front = front;
            bucket.bucket_cover = Host.Build.Sprite(bucketRoot, "bucket_cover").gameObject;
            bucket.coverSprite = bucket.bucket_cover;
            bucket.bucketRoot = bucketRoot;
            bucket.draggableBucketRoot = Host.Build.Inactive(Host.Build.Obj("DraggableBucketRoot", bucketObject));
            bucket.manuallyControlledHandle = Host.Build.Obj("Handle", bucketObject);
            bucket.rocketPreview = Host.Build.Inactive(Host.Build.Obj("RocketPreview", bucketObject));
            bucket.textPlacement = Host.Build.Obj("BucketText", bucketObject, 0f, 1f);
            bucket.masterPowerCustomSprite = Host.Build.Sprite(bucketObject, "MasterPowerSprite");
            bucket.glowEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            bucket.movementAmplitude = 4f;
            bucket.movementFrequency = 0.15f;
            bucket.draggableRange = 5f;
            registry.bucket = bucket;

            GameObject bonusObject = Host.Build.Obj("BonusBuckets", levelObjects, 0f, BucketY, -0.2f);
            BonusBuckets bonus = bonusObject.AddComponent<BonusBuckets>();
            bonus.backs = new GameObject[5];
            bonus.bucketTextMeshes = new tk2dTextMesh[5];
            bonus.bumpers = new BonusBucketBumper[6];
            float width = 2f * WallX / 5f;
            for (int i = 0; i < 6; i++)
            {
                GameObject bumper = Host.Build.Sprite(bonusObject, "Bumper" + (i + 1), -WallX + i * width, 0.5f).gameObject;
                bumper.AddComponent<SphereCollider>().radius = 0.3f;
                bumper.AddComponent<tk2dSpriteAnimator>();
                bonus.bumpers[i] = bumper.AddComponent<BonusBucketBumper>();
            }
            for (int i = 0; i < 5; i++)
            {
                GameObject backObject = Host.Build.Obj("BonusBack" + (i + 1), bonusObject, -WallX + (i + 0.5f) * width, 0f);
                Host.Build.Sprite(backObject, "Blast" + (i + 1));
                bonus.backs[i] = backObject;
                bonus.bucketTextMeshes[i] = Host.Build.Text(backObject, "BonusPoints" + (i + 1));
            }
            bonus.verticalCutoff = Host.Build.Obj("VerticalCutoff", bonusObject, 0f, -0.3f);
            bonus.blastPopupAmount = 0.5f;
            bonus.blastPopupTime = 0.3f;
            registry.bonusBuckets = bonus;

            GameObject overlayObject = Host.Build.Obj("BoardOverlay", levelObjects, 0f, 0f, -0.3f);
            BackgroundScreenOverlay overlay = overlayObject.AddComponent<BackgroundScreenOverlay>();
            overlay.sprite = Host.Build.Sprite(overlayObject, "OverlaySprite").gameObject;
            Host.Build.Box(overlay.sprite, 2f * WallX, 24f);
            overlay.slideInTime = 0.5f;
        }

        /// A cannon's guide (the main shooter's and the spawned side cannons'): its line, meshes, materials and dashes.
        public static GuideRenderer Guide(GameObject go)
        {
            go.AddComponent<LineRenderer>();
            GuideRenderer guide = go.AddComponent<GuideRenderer>();
            guide.squareMesh = new Mesh();
            guide.material = new Material((Shader)null);
            guide.slideGuideMaterial = new Material((Shader)null);
            guide.masterPowerGuideMeshPrefab = new Mesh();
            guide.masterPowerEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            guide.guideRectWidth = 0.15f;
            guide.guideRectHeight = 0.3f;
            guide.guideRectSeparation = 0.2f;
            guide.guideDistanceToEndColor = 10f;
            return guide;
        }

        /// A peg (or brick) of the board: tagged "peg" or "brick", with its sprite, animator, collider and Peg.
        public static GameObject PegObject(GameObject parent, PegSpot spot, int number)
        {
            GameObject go = Host.Build.Obj((spot.brick ? "Brick" : "Peg") + (number > 0 ? number.ToString() : ""), parent, spot.x, spot.y);
            go.tag = spot.brick ? "brick" : "peg";
            Host.Build.AddSprite(go);
            go.AddComponent<tk2dSpriteAnimator>();
            if (spot.brick)
            {
                go.AddComponent<BoxCollider>().size = new Vector3(1f, 0.4f, 0.2f);
            }
            else
            {
                go.AddComponent<SphereCollider>().radius = 0.25f;
            }
            Peg peg = go.AddComponent<Peg>();
            peg.orangeStatus = spot.orange;
            peg.greenStatus = spot.green;
            peg.purpleStatus = Peg.AllowedState.Allowed;
            peg.restitution = 0.7f;
            if (spot.bonus) Minigames.MakeBonusPeg(peg);
            SpecialPieces.Armour(peg);
            return go;
        }

        // The touch target that covers the board: pan to aim the cannon, tap to fire.
        private static void BuildTouchTarget(ObjectRegistry registry)
        {
            GameObject go = Host.Build.Obj("TouchTarget", null, 0f, 0f, 1f);
            Host.Build.Box(go, 2f * WallX, 20f);
            go.AddComponent<PressGesture>();
            go.AddComponent<PanGesture>();
            go.AddComponent<TapGesture>();
            go.AddComponent<ReleaseGesture>();
            registry.touchTarget = go.AddComponent<TouchTargetController>();
        }

        public static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }
    }
}
