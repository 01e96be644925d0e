// The special board pieces and the curated level: what the scenes of level006 and level007 hold besides pegs, the
// prefabs the pieces instantiate (baddie, web, refill target, scorch mark), the armour sprites and physics a peg carries,
// the swarm emitter of the ball, and the screen lines that show the pieces' state.
//   level006: a time bomb, an exploding barrel resting on the top row, a fire pit, a key with the gate over the bucket,
//             a toggle button with its blocker, an auto cannon, pegs moving on a spline, a spider and two baddies.
//   level007: a curated level: its pegs refill and are recoloured after each shot (CuratedRandomnessManager.refillPegs).
//   level008: a peg grid: it fills its cells at the start and refills the emptied ones after each shot (PegGrid).
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class SpecialPieces
    {
        public const string PiecesLevel = "level006";
        public const string CuratedLevel = "level007";
        public const string GridLevel = "level008";

        public const string Baddie = "Host/Baddie";
        public const string SpiderWeb = "Host/SpiderWeb";
        public const string ScorchMark = "Host/ScorchMark";
        public const string RefillTarget = "Host/CuratedRandomnessRefillTarget";

        public static void RegisterPrefabs()
        {
            Prefabs.Register(Baddie, BaddiePrefab);
            Prefabs.Register(SpiderWeb, () => Host.Build.Sprite(null, "SpiderWeb", 0f, 0f, -0.1f).gameObject);
            Prefabs.Register(ScorchMark, () => Host.Build.Sprite(null, "ScorchMark").gameObject);
            Prefabs.Register(RefillTarget, () => Host.Build.Obj("RefillTarget").AddComponent<CuratedRandomnessRefillTarget>().gameObject);
        }

        // level006: a top row that the barrel rests on (orange pegs forced), a lower row, the pieces around them.
        public static Board PiecesBoard()
        {
            var board = new Board { sceneName = PiecesLevel, descriptiveName = "Level006", ballCount = 10, orangePegs = 3, greenPegs = 1, purplePegs = 1, starThresholds = new[] { 20000, 40000, 60000 } };
            for (int i = -5; i <= 5; i++)
            {
                bool orange = i == -3 || i == 0 || i == 3;
                board.pegs.Add(new PegSpot { x = i, y = 1f, orange = orange ? Peg.AllowedState.Forced : Peg.AllowedState.Disallowed, green = i == 2 ? Peg.AllowedState.Forced : Peg.AllowedState.Disallowed });
            }
            for (int i = -3; i <= 3; i++)
            {
                board.pegs.Add(new PegSpot { x = i * 1.5f, y = -2f, orange = Peg.AllowedState.Disallowed, green = Peg.AllowedState.Disallowed });
            }
            return board;
        }

        // level007: a staggered grid of refillable pegs; the curated randomness colours 2 to 3 of them orange at a time
        // (its tunables) until 6 are hit.
        public static Board CuratedBoard()
        {
            var board = new Board { sceneName = CuratedLevel, descriptiveName = "Level007", ballCount = 10, orangePegs = 6, greenPegs = 1, purplePegs = 1, starThresholds = new[] { 20000, 40000, 60000 } };
            for (int row = 0; row < 5; row++)
            {
                for (int c = 0; c < 9; c++)
                {
                    board.pegs.Add(new PegSpot { x = -4f + c + (row % 2) * 0.5f, y = 3f - row * 1.5f, orange = Peg.AllowedState.Allowed, green = Peg.AllowedState.Allowed });
                }
            }
            return board;
        }

        // level008: no pegs of its own; the peg grid fills the board (orange pegs 2 at a time) until 5 are hit.
        public static Board GridBoard()
        {
            return new Board { sceneName = GridLevel, descriptiveName = "Level008", ballCount = 10, orangePegs = 5, greenPegs = 1, purplePegs = 0, starThresholds = new[] { 20000, 40000, 60000 } };
        }

        /// The pieces of the level's scene (called once the pegs are built; their scripts wake after the build).
        public static void Build(GameObject managers, GameObject levelObjects, Board board)
        {
            ObjectPoolManager.ObjectPool[] pools = managers.GetComponent<ObjectPoolManager>().pools;
            pools[(int)ObjectPoolManager.PoolType.SpiderWeb].prefab = Host.Build.Prefab(SpiderWeb);
            pools[(int)ObjectPoolManager.PoolType.ScorchMark].prefab = Host.Build.Prefab(ScorchMark);
            if (board.sceneName == PiecesLevel)
            {
                BuildPieces(managers, levelObjects);
            }
            else if (board.sceneName == CuratedLevel)
            {
                BuildCurated(managers, levelObjects);
            }
            else if (board.sceneName == GridLevel)
            {
                BuildGrid(levelObjects);
            }
        }

        private static void BuildPieces(GameObject managers, GameObject levelObjects)
        {
            GameObject effect = Host.Build.Prefab(LevelPrefabs.Effect);

            // The time bomb: its counter shows the turns left.
            GameObject bombObject = Host.Build.Sprite(levelObjects, "TimeBomb", 2.5f, 5.3f).gameObject;
            TimeBomb bomb = bombObject.AddComponent<TimeBomb>();
            bomb.hitArea = Host.Build.Sphere(bombObject, 0.4f);
            bomb.turnsUntilExplosion = 3;
            bomb.explosionEffect = effect;
            bomb.timerText = Host.Build.Text(bombObject, "TimeBombCounter", "", 0f, 0f, -0.1f);
            bomb.timerTextScalePunchAmount = new Vector3(0.3f, 0.3f, 0f);
            bomb.timerTextScalePunchTime = 0.3f;
            bomb.explodedScale = 2f;
            bomb.sparkEffect = effect;
            bomb.sparkLocator = Host.Build.Obj("SparkLocator", bombObject, 0f, 0.5f);

            // The barrel rests between two pegs of the top row: whole, then exploded (empty) on the first hit.
            GameObject barrelObject = Host.Build.Obj("Barrel", levelObjects, -4.5f, 1.35f);
            ExplodingBarrel barrel = barrelObject.AddComponent<ExplodingBarrel>();
            barrel.sphereCollider = Host.Build.Sphere(barrelObject, 0.35f);
            barrel.stateProgression = new[]
            {
                Host.Build.Sprite(barrelObject, "BarrelWhole").gameObject,
                Host.Build.Inactive(Host.Build.Obj("BarrelExploded", barrelObject)),
            };
            barrel.explosionFX = effect;

            // The fire pit: one sprite and flame a ball it may still burn.
            GameObject pitObject = Host.Build.Sprite(levelObjects, "FirePit", 5.3f, 3f).gameObject;
            FirePit pit = pitObject.AddComponent<FirePit>();
            pit.killSphere = Host.Build.Sphere(pitObject, 0.5f);
            pit.burnEffect = effect;
            pit.burnEffectTime = 1f;
            pit.scorchEffectPrefab = effect;
            pit.particleEmissionPoint = Host.Build.Obj("EmissionPoint", pitObject);
            pit.spriteIDs = new[] { "firepit_3", "firepit_2", "firepit_1" };
            pit.fxPrefabs = new[] { effect, effect, effect };

            // The key and the gate over the bucket that it opens.
            GameObject gate = LevelScene.Line(levelObjects, "Gate", 0f, -8.5f, -3f, 0f, 3f, 0f, false);
            gate.GetComponent<LinePhysics>().serializeAsBlocker = true;
            GameObject keyObject = Host.Build.Sprite(levelObjects, "Key", -5.3f, 3f).gameObject;
            Host.Build.Box(keyObject, 0.6f, 0.4f);
            Key key = keyObject.AddComponent<Key>();
            key.unlockEffectPrefab = effect;
            key.unlockObjects = new[] { gate };

            // The toggle button and the blocker it switches on and off (faded when off).
            GameObject blocker = LevelScene.Line(levelObjects, "Blocker", 4f, -5f, -1.5f, 0f, 1.5f, 0f, false);
            LinePhysics blockerLine = blocker.GetComponent<LinePhysics>();
            blockerLine.serializeAsBlocker = true;
            blockerLine.toggleIndicatorImage = blocker.transform.Find("Blocker_sprite").gameObject;
            GameObject toggleObject = Host.Build.Obj("ToggleButton", levelObjects, 4.5f, 6f);
            Host.Build.Sphere(toggleObject, 0.35f);
            ToggleButton toggle = toggleObject.AddComponent<ToggleButton>();
            toggle.stateImageDefault = Host.Build.Sprite(toggleObject, "ToggleOn").gameObject;
            toggle.stateImageAlternate = Host.Build.Sprite(toggleObject, "ToggleOff").gameObject;
            toggle.toggledObjects = new[] { blocker };
            toggle.effectPrefab = effect;
            toggle.minimumTimeBetweenToggles = 3f;

            // The auto cannon: catches the ball and fires it down to the right.
            GameObject cannonObject = Host.Build.Obj("AutoCannon", levelObjects, -3.5f, 6.5f);
            cannonObject.transform.localRotation = Quaternion.Euler(0f, 0f, -120f);
            Host.Build.Sphere(cannonObject, 0.4f);
            AutoCannon cannon = cannonObject.AddComponent<AutoCannon>();
            cannon.spriteObject = Host.Build.Sprite(cannonObject, "AutoCannonSprite").gameObject;
            cannon.firePoint = Host.Build.Obj("AutoCannonFirePoint", cannonObject, 0f, 0.7f).transform;
            cannon.delayTime = 0.5f;
            cannon.swellScale = 1.2f;
            cannon.firePunchAmount = 0.2f;
            cannon.firePunchTime = 0.3f;
            cannon.ballVelocity = 12f;
            cannon.lockRotation = true;

            // Three pegs moving back and forth along a spline.
            GameObject path = Host.Build.Obj("MovingPegsPath", levelObjects, 0f, -5f);
            CurvySpline spline = path.AddComponent<CurvySpline>();
            spline.controlPoints.Add(new Vector3(-3f, 0f, 0f));
            spline.controlPoints.Add(new Vector3(3f, 0f, 0f));
            GameObject moving = Host.Build.Obj("MovingPegs", levelObjects, -3f, -5f);
            for (int i = 0; i < 3; i++)
            {
                LevelScene.PegObject(moving, new PegSpot { x = (i - 1) * 0.6f, orange = Peg.AllowedState.Disallowed, green = Peg.AllowedState.Disallowed }, 0).name = "MovingPeg" + (i + 1);
            }
            PathMover mover = moving.AddComponent<PathMover>();
            mover.Path = spline;
            mover.EndOfPathAction = PathMover.EndOfPathActionType.PINGPONG;
            mover.time = 6f;

            // The spider in the top left corner: webs a peg each turn until a ball makes it dizzy.
            GameObject spiderObject = Host.Build.Obj("Spider", levelObjects, -5f, 7f);
            Host.Build.Sphere(spiderObject, 0.4f);
            Spider spider = spiderObject.AddComponent<Spider>();
            spider.readySprite = Host.Build.Sprite(spiderObject, "SpiderReady").gameObject;
            spider.dizzySprite = Host.Build.Sprite(spiderObject, "SpiderDizzy").gameObject;
            spider.webProjectilePrefab = effect;
            spider.maxDizzyTurns = 2;
            spider.starSprites = new List<GameObject> { Host.Build.Sprite(spiderObject, "DizzyStar1").gameObject, Host.Build.Sprite(spiderObject, "DizzyStar2").gameObject };
            spider.shootWebBeforeFirstShot = true;
            spider.projectileFlightTime = 0.5f;
            spider.resitution = 0.5f;

            BaddieManager baddies = managers.GetComponent<BaddieManager>();
            baddies.baddieCount = 2;
            baddies.baddiePrefab = Host.Build.Prefab(Baddie);
        }

        // A baddie: it starts in the top right corner and hops onto a peg each turn.
        private static GameObject BaddiePrefab()
        {
            GameObject go = Host.Build.Sprite(null, "Baddie", 5f, 8f, -0.1f).gameObject;
            Host.Build.Sphere(go, 0.3f);
            go.AddComponent<tk2dSpriteAnimator>();
            Baddie baddie = go.AddComponent<Baddie>();
            baddie.moveTime = 0.6f;
            baddie.destroyEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            baddie.resitution = 0.5f;
            return go;
        }

        // The curated level: its pegs can be refilled; after each shot the manager drops the hit pegs back in from
        // above (refill targets) and recolours them; goop armour on at most one peg at a time.
        private static void BuildCurated(GameObject managers, GameObject levelObjects)
        {
            foreach (Peg peg in levelObjects.GetComponentsInChildren<Peg>())
            {
                peg.canRefill = true;
            }
            CuratedRandomnessManager curated = managers.GetComponent<CuratedRandomnessManager>();
            curated.refillPegs = true;
            // Hit pegs stay on the board (untouched again at the refill) instead of crumbling away.
            curated.doFakeCrumble = true;
            curated.newPegStartOffsetY = 3f;
            curated.newPegTweenDelayMax = 0.3f;
            curated.newPegTweenTime = 0.5f;
            curated.refillTargetPrefab = Host.Build.Prefab(RefillTarget);
            curated.pegPrefab = Host.Build.Prefab(LevelPrefabs.Peg);
            curated.obstaclePrefabs = new GameObject[0];
            curated.shuffleShakeTime = 0.5f;
            curated.shuffleShakeAmount = new Vector3(0.1f, 0.1f, 0f);
            curated.shuffleShifts = 2;
            curated.shuffleMaxDropPegs = 1;
            curated.shuffleDropPegsTime = 0.5f;
            curated.shuffleDropPegsTargetY = -15f;
            curated.shuffleDropPegsEaseType = iTween.EaseType.linear;
            curated.shuffleTextPosition = new Vector3(0f, 2f, -1f);
            curated.armorSettings.Add(new ArmorParameters { armorType = Peg.ArmorType.Goop, minCount = 0, maxCount = 1 });
        }

        // The peg grid: 7 by 5 staggered cells (wide enough apart for the ball to pass) in the middle of the board; new pegs drop into the empty cells from above.
        private static void BuildGrid(GameObject levelObjects)
        {
            PegGrid grid = Host.Build.Obj("PegGrid", levelObjects, 0f, 0f).AddComponent<PegGrid>();
            grid.width = 7;
            grid.height = 5;
            grid.intervalX = 1.6f;
            grid.intervalY = 1.5f;
            grid.pegPrefab = Host.Build.Prefab(LevelPrefabs.Peg);
            grid.maxSimultaneousRedPegs = 2;
            grid.redPegChance = 1f;
            grid.maxSimultaneousGreenPegs = 1;
            grid.greenPegChance = 0.5f;
            grid.newPegStartOffsetY = 3f;
            grid.newPegTweenDelay = 0.02f;
            grid.newPegTweenTime = 0.5f;
        }

        /// A peg's armour: the sprite of each armour state for each colour, and its bounce and burst when armoured.
        public static void Armour(Peg peg)
        {
            int states = System.Enum.GetValues(typeof(Peg.ArmorType)).Length - 1;
            peg.bluePegArmorSpriteIDs = ArmourSprites("ballpeg0", states);
            peg.orangePegArmorSpriteIDs = ArmourSprites("ballpeg1", states);
            peg.purplePegArmorSpriteIDs = ArmourSprites("ballpeg2", states);
            peg.greenPegArmorSpriteIDs = ArmourSprites("ballpeg3", states);
            peg.blueBrickArmorSpriteIDs = ArmourSprites("brick0", states);
            peg.orangeBrickArmorSpriteIDs = ArmourSprites("brick1", states);
            peg.purpleBrickArmorSpriteIDs = ArmourSprites("brick2", states);
            peg.greenBrickArmorSpriteIDs = ArmourSprites("brick3", states);
            peg.armoredRestitution = new float[states];
            peg.armoredRolly = new float[states];
            peg.armorExplosionTime = new float[states];
            peg.armorExplosionEffectPoolTypes = new ObjectPoolManager.PoolType[states];
            for (int i = 0; i < states; i++)
            {
                peg.armoredRestitution[i] = 0.5f;
                peg.armorExplosionTime[i] = 0.2f;
                peg.armorExplosionEffectPoolTypes[i] = ObjectPoolManager.PoolType.SlimeHit;
            }
        }

        private static string[] ArmourSprites(string prefix, int states)
        {
            var ids = new string[states];
            for (int i = 0; i < states; i++)
            {
                ids[i] = prefix + "_" + (Peg.ArmorType)i;
            }
            return ids;
        }

        /// The fever ball's swarm of sparkles (off until the fever turns it on).
        public static void Swarm(GameObject ball)
        {
            SwarmingEmitter swarm = ball.AddComponent<SwarmingEmitter>();
            swarm.enabled = false;
            swarm.flockSize = 6;
            swarm.startRadius = 0.5f;
            swarm.velocityScale = 1f;
            swarm.particlePrefab = Host.Build.Prefab(LevelPrefabs.Effect);
            swarm.flock = new Flock { maxForce = 20f, maxSpeed = 8f, separationWeight = 1.5f, alignmentWeight = 1f, cohesionWeight = 1f, followWeight = 2f, desiredSeparation = 0.3f, neighborDistance = 1f, zCoordinate = -0.5f };
        }

        /// The screen lines of the pieces on the board: where each is and the state that its picture shows.
        public static void Describe(StringBuilder sb)
        {
            if (SharedManagers.GetSelf() == null || !Managers.InstanceInitialized() || Managers.boardManager == null)
            {
                return;
            }
            var parts = new List<string>();
            foreach (PegglePhysicsComponent piece in Managers.physLibManager.physicsComponents)
            {
                if (piece == null || !piece.gameObject.activeInHierarchy) continue;
                string state = PieceState(piece);
                if (state != null) parts.Add(state + " at " + ScreenPoint(piece.transform.position));
            }
            foreach (Peg peg in Managers.pegManager.allPegsAndBricks)
            {
                if (peg != null && peg.IsArmored) parts.Add(peg.name + " " + peg.GetArmorType());
            }
            foreach (Ball ball in Managers.boardManager.GetBallList())
            {
                SwarmingEmitter swarm = ball != null ? ball.GetComponent<SwarmingEmitter>() : null;
                if (swarm != null && swarm.enabled) parts.Add("swarm of " + swarm.flock.boids.Count + " around the ball");
            }
            if (parts.Count > 0)
            {
                sb.Append("  special pieces: ").AppendLine(string.Join("; ", parts.ToArray()));
            }
        }

        private static string PieceState(PegglePhysicsComponent piece)
        {
            if (piece is TimeBomb) return "TimeBomb " + ((TimeBomb)piece).timerText.text + " turns";
            ExplodingBarrel barrel = piece as ExplodingBarrel;
            if (barrel != null) return "Barrel " + (barrel.Exploded ? "exploded" : "whole");
            FirePit pit = piece as FirePit;
            if (pit != null) return "FirePit " + (pit.GetComponent<MeshRenderer>().enabled ? pit.GetComponent<tk2dSprite>().CurrentSprite.name : "out");
            if (piece is Key) return "Key";
            ToggleButton toggle = piece as ToggleButton;
            if (toggle != null) return "ToggleButton " + (toggle.stateImageDefault.activeSelf ? "on" : "off");
            LinePhysics line = piece as LinePhysics;
            if (line != null && line.serializeAsBlocker) return line.name + (line.areCollisionsEnabled ? " shut" : " open");
            if (piece is AutoCannon) return "AutoCannon" + (Holds((AutoCannon)piece) ? " holding the ball" : "");
            Spider spider = piece as Spider;
            if (spider != null) return "Spider " + (spider.dizzySprite.activeSelf ? "dizzy" : "ready");
            if (piece is Baddie) return "Baddie";
            Peg peg = piece as Peg;
            if (peg != null && piece.IsMoving) return peg.name;
            return null;
        }

        /// The auto cannons holding the ball (for the run's look when one takes it).
        public static string Holding()
        {
            string holding = "";
            foreach (PegglePhysicsComponent piece in Managers.physLibManager.physicsComponents)
            {
                if (piece is AutoCannon && Holds((AutoCannon)piece)) holding += " " + piece.name + " holding the ball;";
            }
            return holding;
        }

        // AutoCannon._hasBall: from the catch (the ball hidden in it) to the end of the shot's punch.
        private static bool Holds(AutoCannon cannon)
        {
            return (bool)typeof(AutoCannon).GetField("_hasBall", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cannon);
        }

        private static string ScreenPoint(Vector3 world)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            return Mathf.RoundToInt(p.x).ToString(CultureInfo.InvariantCulture) + " " + Mathf.RoundToInt(p.y).ToString(CultureInfo.InvariantCulture);
        }
    }
}
