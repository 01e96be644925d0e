// The masters' data and the prefabs their powers spawn: the level each master is unlocked at (the intro dialog offers
// the unlocked ones once the level is beaten), the prompt each gives for a minigame, each power's prefab fields (Blue's
// explosion, the slime's drop and residue, the draggable bucket's rail, touch target and phoenix, the scream and screen
// crack, the spawned shooters and their root, the growing ball's sizes), the in-shot touch target, and a SwitchMaster
// button on the boards that have one.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class MasterPrefabs
    {
        public const string BlueExplosion = "Host/BlueExplosion";
        public const string SlimeDrop = "Host/SlimeDrop";
        public const string SlimeResidue = "Host/SlimeResidue";
        public const string BucketRail = "Host/BucketRail";
        public const string BucketTouchTarget = "Host/BucketTouchTarget";
        public const string MasterTouchTarget = "Host/MasterTouchTarget";
        public const string BucketPhoenix = "Host/BucketPhoenix";
        public const string Scream = "Host/Scream";
        public const string ScreenCrack = "Host/ScreenCrack";
        public const string SpawnedShooter = "Host/SpawnedShooter";
        public const string Character = "Host/MasterCharacter";

        public static void RegisterAll()
        {
            Prefabs.Register(BlueExplosion, BlueExplosionPrefab);
            Prefabs.Register(SlimeDrop, SlimeDropPrefab);
            Prefabs.Register(SlimeResidue, () => Build.Sprite(null, "SlimeResidue", 0f, 0f, -0.05f).gameObject);
            Prefabs.Register(BucketRail, () => Build.Sprite(null, "BucketRail", 0f, -10.2f * 0.85f, -0.1f).gameObject);
            Prefabs.Register(BucketTouchTarget, () => TouchTargetPrefab("BucketTouchTarget", -10.2f, 12.4f, 3f));
            Prefabs.Register(MasterTouchTarget, () => TouchTargetPrefab("MasterTouchTarget", 0f, 12.4f, 24f));
            Prefabs.Register(BucketPhoenix, BucketPhoenixPrefab);
            Prefabs.Register(Scream, ScreamPrefab);
            Prefabs.Register(ScreenCrack, ScreenCrackPrefab);
            Prefabs.Register(SpawnedShooter, SpawnedShooterPrefab);
            Prefabs.Register(Character, CharacterPrefab);
            // The "ball returned" splash (when a multiball's or spawned shooter's ball comes back): a plain text.
        }

        /// The masters' data and prefab fields, the in-shot touch target, the spawned shooters' root and, when the board
        /// has one, the SwitchMaster button.
        public static void Fill(MasterPowersManager manager, GameObject levelPrefabs, ObjectRegistry registry, Board board)
        {
            manager.touchTargetPrefab = Build.Prefab(MasterTouchTarget);
            GameObject masters = GameObject.Find("Masters");
            // The playable masters, by the level whose completion unlocks them (the boss's master and NONE have none).
            Unlock<SuperGuide>(masters, "level000");
            Unlock<Multiball>(masters, "level000");
            Unlock<BlueYourself>(masters, "level000");
            Unlock<DraggableBucket>(masters, "level001");
            Unlock<SuperSlime>(masters, "level001");
            Unlock<SonicScream>(masters, "level002");
            Unlock<SpawnShooters>(masters, "level002");
            Unlock<GrowingBall>(masters, "level002");
            foreach (MasterPower power in masters.GetComponents<MasterPower>())
            {
                power.characterPrefab = Build.Prefab(Character);
                power.promptString = "Tap tap tap for bonus points!";
            }

            BlueYourself blue = masters.GetComponent<BlueYourself>();
            blue.explosionPrefab = Build.Prefab(BlueExplosion);
            blue.effectPrefab = Build.Prefab(LevelPrefabs.Effect);
            blue.effectDelay = 0.2f;
            blue.effectLength = 0.5f;

            SuperSlime slime = masters.GetComponent<SuperSlime>();
            slime.slimeDropPrefab = Build.Prefab(SlimeDrop);
            slime.slimeResiduePrefab = Build.Prefab(SlimeResidue);
            slime.customGuideHitScale = Vector3.one;
            slime.slimeRadius = 0.6f;
            slime.simulationRadius = 0.6f;
            slime.velocityMultiplierPerHit = 0.9f;
            slime.slimeWobbleTime = 0.3f;
            slime.slimeWobbleAmount = new Vector3(0.2f, 0.2f, 0f);

            DraggableBucket bucket = masters.GetComponent<DraggableBucket>();
            bucket.bucketRailPrefab = Build.Prefab(BucketRail);
            bucket.touchTargetBucketPrefab = Build.Prefab(BucketTouchTarget);
            bucket.bucketPhoenixPrefab = Build.Prefab(BucketPhoenix);

            SonicScream scream = masters.GetComponent<SonicScream>();
            scream.useCustomGuide = true;
            scream.screamPrefab = Build.Prefab(Scream);
            scream.screenCrackPrefab = Build.Prefab(ScreenCrack);

            masters.GetComponent<SpawnShooters>().shooterPrefab = Build.Prefab(SpawnedShooter);
            registry.spawnedShooterRoot = SpawnedShooterRoot(levelPrefabs);

            Multiball multiball = masters.GetComponent<Multiball>();
            multiball.constantVelocity = 10f;
            multiball.multiballSpriteID = "ball_multi";

            GrowingBall growing = masters.GetComponent<GrowingBall>();
            growing.numberOfHitsByBall = 1;
            growing.customGuideHitScale = Vector3.one;
            growing.minimumVelocityThreshold = 1f;
            growing.growAnimationTime = 0.2f;
            // Small, middle and largest ball: the larger, the wider and harder its explosion.
            growing.ballParametersPerSize = new List<BallParameters>
            {
                new BallParameters { restitution = 0.8f, explosionHits = 1, explosionRadius = 1f, overrideSpriteScale = Vector3.one, explosionFX = Build.Prefab(LevelPrefabs.Effect) },
                new BallParameters { restitution = 0.7f, explosionHits = 2, explosionRadius = 1.5f, overrideSpriteScale = Vector3.one * 1.5f, explosionFX = Build.Prefab(LevelPrefabs.Effect) },
                new BallParameters { restitution = 0.6f, explosionHits = 3, explosionRadius = 2f, overrideSpriteScale = Vector3.one * 2f, explosionFX = Build.Prefab(LevelPrefabs.Effect) },
            };

            if (board.switchMaster)
            {
                // A button beside the cannon: a tap switches to the next master.
                GameObject button = Build.Sprite(levelPrefabs, "SwitchMaster", 4.5f, 9.5f, -1f).gameObject;
                Build.Box(button, 1.5f, 1.5f);
                button.AddComponent<TapGesture>();
                button.AddComponent<SwitchMaster>();
            }
        }

        /// One "power:" line while a power's objects are on the board.
        public static void AppendScreen(StringBuilder sb)
        {
            string line = PowerLine(true);
            if (line.Length > 0) sb.Append("  power:").Append(line).AppendLine();
        }

        /// Each kind of a power's objects on the board with their screen points, the scream's slowed time and the growing
        /// ball's radius during a shot; or, not "at", only the kinds a shot makes (for the run's look when they come).
        public static string PowerLine(bool at)
        {
            var line = new StringBuilder();
            string[] hitMade = { "BlueExplosion", "SlimeDrop", "SlimeResidue", "BucketPhoenix", "ScreenCrack" };
            foreach (string kind in at ? new[] { "BlueExplosion", "SlimeDrop", "SlimeResidue", "BucketRail", "BucketTouchTarget", "BucketPhoenix", "ScreenCrack", "SpawnedShooter" } : hitMade)
            {
                var points = new List<string>();
                foreach (Transform t in Object.FindObjectsOfType<Transform>())
                {
                    if (t.name == kind + "(Clone)")
                    {
                        Vector3 p = Camera.main.WorldToScreenPoint(t.position);
                        points.Add(Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y));
                    }
                }
                if (points.Count > 0) line.Append(' ').Append(kind).Append(at ? " " + points.Count + " at " + string.Join(", ", new HashSet<string>(points)) : "").Append(';');
            }
            MasterPower master = Managers.masterPowersManager != null ? Managers.masterPowersManager.currentMasterPower : null;
            if (at && master is SonicScream && Time.timeScale < 0.99f) line.Append(" scream, time x").Append(Time.timeScale.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).Append(';');
            float radius = GrowingRadius();
            if (at && radius > 0f) line.Append(" growing ball radius ").Append(radius.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).Append(';');
            return line.ToString();
        }

        /// The radius of Growing's ball during a shot; 0 without it.
        public static float GrowingRadius()
        {
            MasterPower master = Managers.masterPowersManager != null ? Managers.masterPowersManager.currentMasterPower : null;
            float radius = 0f;
            if (master is GrowingBall && master.IsActive() && Managers.boardManager.state == BoardManager.State.ShotInProgress)
            {
                foreach (Ball ball in Managers.boardManager.GetBallList())
                {
                    if (ball != null && ball.gameObject != Managers.objectRegistry.primaryShooter.nextBall)
                    {
                        radius = Mathf.Max(radius, ball.GetComponent<SphereCollider>().radius);
                    }
                }
            }
            return radius;
        }

        private static void Unlock<T>(GameObject masters, string level) where T : MasterPower
        {
            masters.GetComponent<T>().unlockedAtLevel = level;
        }

        // A master's character on the cannon and the fever TV: its animation clips, one a mood (blank art).
        private static GameObject CharacterPrefab()
        {
            GameObject go = Build.Obj("MasterCharacter");
            go.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material((Shader)null);
            Animation animation = go.AddComponent<Animation>();
            CharacterAnimation character = go.AddComponent<CharacterAnimation>();
            System.Func<string, AnimationClip> clip = name =>
            {
                AnimationClip c = new AnimationClip { name = name, length = 1f };
                animation.AddClip(c, name);
                return c;
            };
            character.shooterIdleClip = clip("idle");
            character.shooterIdleVariationClips = new[] { clip("idle_variation") };
            character.shooterActivePowerClip = clip("active_power");
            character.shooterNervousClip = clip("nervous");
            character.shooterExcitedClip = clip("excited");
            character.shooterDisappointedClip = clip("disappointed");
            character.feverIdleClip = clip("fever_idle");
            character.feverExcitedClip = clip("fever_excited");
            character.feverDisappointedClips = new[] { clip("fever_disappointed") };
            character.feverNervousClip = clip("fever_nervous");
            return go;
        }

        // Blue's blast: an explosion animation that the power scales to the blast radius.
        private static GameObject BlueExplosionPrefab()
        {
            GameObject go = Build.Sprite(null, "BlueExplosion", 0f, 0f, -0.5f).gameObject;
            go.AddComponent<Animation>().AddClip(new AnimationClip { length = 0.5f }, "explosion");
            return go;
        }

        // A drop of slime that hangs under a slimed peg, then falls as a small physics ball.
        private static GameObject SlimeDropPrefab()
        {
            GameObject go = Build.Obj("SlimeDrop");
            Build.Sphere(go, 0.1f);
            GameObject drip = Build.Sprite(go, "Drip").gameObject;
            SlimeDrop drop = go.AddComponent<SlimeDrop>();
            drop.dripAnimation = drip.AddComponent<tk2dSpriteAnimator>();
            drop.restitution = 0.3f;
            drop.mass = 1f;
            drop.dropDelay = 0.3f;
            drop.physicsDelay = 0.2f;
            drop.numberOfHits = 1;
            drop.dropResiduePrefab = Build.Prefab(SlimeResidue);
            return go;
        }

        // A touch target for the master's power during a shot: a collider with the five gestures it forwards.
        private static GameObject TouchTargetPrefab(string name, float y, float width, float height)
        {
            GameObject go = Build.Obj(name, null, 0f, y, 0.5f);
            Build.Box(go, width, height);
            go.AddComponent<TapGesture>();
            go.AddComponent<PressGesture>();
            go.AddComponent<ReleaseGesture>();
            go.AddComponent<FlickGesture>();
            go.AddComponent<PanGesture>();
            go.AddComponent<MasterPowerInShotTouchTargetController>();
            return go;
        }

        // The phoenix that flies up from the bucket.
        private static GameObject BucketPhoenixPrefab()
        {
            GameObject go = Build.Sprite(null, "BucketPhoenix", 0f, 0f, -0.5f).gameObject;
            BucketPhoenix phoenix = go.AddComponent<BucketPhoenix>();
            phoenix.flightSpeed = 15f;
            phoenix.collisionRadius = 0.75f;
            return go;
        }

        // The scream: how long the level stays shaded and slowed.
        private static GameObject ScreamPrefab()
        {
            GameObject go = Build.Obj("Scream");
            Build.AddQuad(go);
            go.AddComponent<tk2dTiledSprite>();
            go.AddComponent<Scream>();
            go.AddComponent<ReturnToPoolAfterDelay>().delay = 1f;
            return go;
        }

        // The cracked screen after a scream, fading out.
        private static GameObject ScreenCrackPrefab()
        {
            GameObject go = Build.Obj("ScreenCrack", null, 0f, 0f, -3f);
            Build.AddQuad(go, 12f, 20f);
            go.AddComponent<tk2dTiledSprite>();
            return go;
        }

        // A side cannon that comes up on a tentacle: it catches a ball that comes near, and the player fires from it.
        private static GameObject SpawnedShooterPrefab()
        {
            GameObject go = Build.Obj("SpawnedShooter");
            // How near a ball must come for the cannon to catch it.
            Build.Sphere(go, 0.5f);
            GameObject rotation = Build.Obj("RotationPoint", go);
            GameObject fire = Build.Obj("FirePoint", rotation, 0f, -1.2f);
            LevelScene.Guide(go);
            Shooter shooter = go.AddComponent<Shooter>();
            shooter.canCatchBall = true;
            shooter.spawnBallAtStart = false;
            shooter.rotationPoint = rotation;
            shooter.firePoint = fire;
            shooter.ballPrefab = Build.Prefab(LevelPrefabs.Ball);
            shooter.ballVelocity = 20f;
            shooter.cannonAnimator = Build.Sprite(rotation, "Cannon").gameObject.AddComponent<tk2dSpriteAnimator>();
            // Its clips: the shot (the default clip, first), and the rise and fall on the tentacle.
            foreach (string clip in new[] { "default", global::SpawnedShooterRoot.INTRO_ANIMATION_NAME, global::SpawnedShooterRoot.OUTRO_ANIMATION_NAME })
            {
                shooter.cannonAnimator.GetClipByName(clip);
            }
            shooter.guideHitObject = Build.Sprite(go, "SpawnedGuideHit").gameObject;
            shooter.guideHitSlimeFX = Build.Inactive(Build.Obj("GuideHitSlimeFX", go));
            shooter.balls = new GameObject[0];
            shooter.duelPlayerBalls = new GameObject[0];
            shooter.duelBossBalls = new GameObject[0];
            return go;
        }

        // The spawned shooters' root: two containers low on the side walls, facing the board, each with its preview and its
        // tentacle.
        private static SpawnedShooterRoot SpawnedShooterRoot(GameObject levelPrefabs)
        {
            GameObject go = Build.Obj("SpawnedShooterRoot", levelPrefabs);
            SpawnedShooterRoot root = go.AddComponent<SpawnedShooterRoot>();
            root.shooterContainers = new GameObject[2];
            root.shooterPreviewImages = new GameObject[2];
            root.tentacles = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                float x = i == 0 ? -5.2f : 5.2f;
                GameObject container = Build.Obj("ShooterContainer" + (i + 1), go, x, -6f, -0.5f);
                container.transform.localRotation = Quaternion.Euler(0f, 0f, i == 0 ? 90f : -90f);
                root.shooterContainers[i] = container;
                root.shooterPreviewImages[i] = Build.Sprite(container, "ShooterPreview" + (i + 1)).gameObject;
                GameObject tentacle = Build.Sprite(container, "Tentacle" + (i + 1)).gameObject;
                tentacle.AddComponent<tk2dSpriteAnimator>();
                root.tentacles[i] = tentacle;
            }
            root.tentacleAngleFrameStep = 5f;
            root.tentacleStartPosition = -2f;
            root.tentacleStopPosition = 0f;
            root.tentacleMoveTime = 0.5f;
            root.tentacleOutroDelay = 0.2f;
            return root;
        }
    }
}
