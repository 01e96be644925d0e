// The level objects beyond the pegs, as a level scene would hold them: eggs (EggHatcher), a gem to drop
// (DroppableThing), straight bricks and curved ones (on a PegPathCircle or a PegPathCurve), a bumper and an inner wall;
// the objectives that a board's pieces make active (ClearBoardObjective on the clear-board level, the style shot that
// StyleShotObjective counts); each board's score multipliers; the zoom view that follows the aim (GuideHitFollower)
// and the aim wheel. level002 hatches an egg, level003 asks for an Extreme Slide down a ramp of bricks, level004 drops
// a gem out of a bowl of curved bricks, level005 is cleared.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using TouchScript.Gestures;

namespace Host
{
    public static class BoardPieces
    {
        /// ScoreManager.multiplierThresholds: indexed by the orange pegs hit, the multiplier (x2, x3, x5, x10 as the
        /// fever meter's badges) where the board reaches 10, 15, 19 and 22 of the classic board's 25 orange pegs; 0
        /// elsewhere (the multiplier stays).
        public static int[] Multipliers(int orangePegs)
        {
            int[] steps = { 10, 15, 19, 22 };
            int[] multipliers = { 2, 3, 5, 10 };
            var thresholds = new int[orangePegs + 1];
            int last = 0;
            for (int i = 0; i < steps.Length; i++)
            {
                int at = Mathf.Max(last + 1, Mathf.RoundToInt(steps[i] * orangePegs / 25f));
                if (at <= orangePegs)
                {
                    thresholds[at] = multipliers[i];
                    last = at;
                }
            }
            return thresholds;
        }

        // level004: a gem in a bowl of curved bricks, a bumper and an inner wall above two rows of pegs (no green peg:
        // the master's long guide would hide where a shot first hits).
        public static Board DropTheGem()
        {
            var board = new Board { sceneName = "level004", descriptiveName = "Level004", orangePegs = 4, greenPegs = 0 };
            Rows(board, 8, -2f, -5f);
            return board;
        }

        // level005: a few pegs and bricks, straight and on a curve, to clear.
        public static Board ClearTheBoard()
        {
            var board = new Board { sceneName = "level005", descriptiveName = "Level005", orangePegs = 2, greenPegs = 1 };
            Rows(board, 4, 0f);
            board.pegs.Add(new PegSpot { x = -3f, y = 3f, brick = true });
            board.pegs.Add(new PegSpot { x = 3f, y = 3f, brick = true });
            return board;
        }

        private static void Rows(Board board, int columns, params float[] rows)
        {
            foreach (float y in rows)
            {
                for (int c = 0; c < columns; c++)
                {
                    float x = (c - (columns - 1) * 0.5f) * 1.2f;
                    board.pegs.Add(new PegSpot { x = x, y = y, orange = Peg.AllowedState.Allowed, green = Peg.AllowedState.Allowed });
                }
            }
        }

        /// The board's own pieces and the objectives they make active (Objectives is the Managers object's child).
        public static void Build(GameObject levelObjects, GameObject objectives, Board board)
        {
            switch (board.sceneName)
            {
                case "level002":
                    Egg(levelObjects, 0.6f, 5.5f);
                    break;
                case "level003":
                    // The tunables give the count (gameData/objectives/data/Level003/styleShotCount).
                    StyleShotObjective slide = objectives.GetComponent<StyleShotObjective>();
                    slide.styleShot = StyleShotsManager.StyleShot.ExtremeSlide;
                    slide.recommendedBoostType = Boost.BoostType.SuperMaster;
                    for (int i = 0; i < 14; i++)
                    {
                        Brick(levelObjects, "Ramp" + (i + 1), -0.6f + 0.39f * i, 7.3f - 0.225f * i, -30f, 0.45f, 0.2f);
                    }
                    break;
                case "level004":
                    objectives.GetComponent<DropTheThingObjective>().bucketEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
                    Gem(levelObjects, 0f, 4.9f);
                    GameObject bowl = Host.Build.Obj("Bowl", levelObjects, 0f, 5.2f);
                    PegPathCircle circle = bowl.AddComponent<PegPathCircle>();
                    circle.radius = 1f;
                    foreach (float angle in new[] { -157f, -113f, -67f, -23f })
                    {
                        CurvedBrick(bowl, circle, angle, 1f);
                    }
                    BumperObject(levelObjects, -3.5f, 2f);
                    LevelScene.Line(levelObjects, "InnerWall", 3.5f, 2f, -1f, 0.6f, 1f, -0.6f, false);
                    break;
                case "level005":
                    objectives.AddComponent<ClearBoardObjective>().iconSprite = LevelScene.BlankSprite();
                    GameObject curve = Host.Build.Obj("Curve", levelObjects, 0f, 4.5f);
                    CurvySpline spline = curve.AddComponent<CurvySpline>();
                    spline.controlPoints = new List<Vector3> { new Vector3(-2f, 0f), new Vector3(-1f, -0.6f), new Vector3(1f, -0.6f), new Vector3(2f, 0f) };
                    PegPathCurve path = curve.AddComponent<PegPathCurve>();
                    for (int i = 0; i < 3; i++)
                    {
                        // Placed about the middle of its stretch of the curve (the mesh follows the curve).
                        Peg brick = Brick(curve, "CurvedBrick" + (i + 1), -1.1f + 1.1f * i, -0.6f, 0f, 1f, 0.4f);
                        brick.path = path;
                        brick.pathStartDistance = 0.6f + 1.1f * i;
                    }
                    break;
            }
        }

        // A brick of the board (LevelScene.PegObject) of the given size, turned by angle degrees.
        private static Peg Brick(GameObject parent, string name, float x, float y, float angle, float width, float height)
        {
            GameObject go = LevelScene.PegObject(parent, new PegSpot { x = x, y = y, brick = true }, 0);
            go.name = name;
            go.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
            go.GetComponent<BoxCollider>().size = new Vector3(width, height, 0.2f);
            Peg peg = go.GetComponent<Peg>();
            peg.orangeStatus = peg.greenStatus = Peg.AllowedState.Disallowed;
            peg.restitution = 0.1f;
            return peg;
        }

        // A curved brick on the circle of its path: at the given angle round the centre, its up pointing outwards.
        private static void CurvedBrick(GameObject bowl, PegPathCircle circle, float angle, float radius)
        {
            float radians = angle * Mathf.Deg2Rad;
            Peg brick = Brick(bowl, "CurvedBrick" + (bowl.transform.childCount + 1), radius * Mathf.Cos(radians), radius * Mathf.Sin(radians), angle - 90f, 0.78f, 0.3f);
            brick.path = circle;
        }

        // An egg that three hits hatch into a phoenix (it stays where it is put).
        private static void Egg(GameObject parent, float x, float y)
        {
            GameObject go = Host.Build.Obj("Egg", parent, x, y);
            Host.Build.Sphere(go, 0.35f);
            EggHatcher egg = go.AddComponent<EggHatcher>();
            egg.isDynamicPhysicsObject = false;
            egg.state_whole = Host.Build.Sprite(go, "egg_whole").gameObject;
            egg.state_cracked = Host.Build.Inactive(Host.Build.Sprite(go, "egg_cracked").gameObject);
            egg.state_very_cracked = Host.Build.Inactive(Host.Build.Sprite(go, "egg_very_cracked").gameObject);
            egg.state_hatched = Host.Build.Inactive(Host.Build.Sprite(go, "egg_hatched").gameObject);
            egg.twinkleEffect = Host.Build.Inactive(Host.Build.Obj("Twinkle", go));
            egg.phoenix = Host.Build.Inactive(Host.Build.Sprite(go, "Phoenix").gameObject);
            egg.tailLocationPlaceholder = Host.Build.Obj("PhoenixTail", egg.phoenix);
            egg.phoenixTarget = Host.Build.Obj("PhoenixTarget", parent, x, 12f);
            egg.phoenixFlightTime = 1f;
            egg.phoenixCollisionRadius = 0.6f;
            egg.bucketEffectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
        }

        // A gem that falls when what holds it is gone; the shot waits while it moves.
        private static void Gem(GameObject parent, float x, float y)
        {
            GameObject go = Host.Build.Obj("Gem", parent, x, y);
            Host.Build.AddSprite(go);
            Host.Build.Sphere(go, 0.3f);
            go.AddComponent<LockShotWhileMoving>();
            go.AddComponent<DroppableThing>();
        }

        private static void BumperObject(GameObject parent, float x, float y)
        {
            GameObject go = Host.Build.Sprite(parent, "Bumper", x, y).gameObject;
            Host.Build.Sphere(go, 0.5f);
            go.AddComponent<Bumper>().effectPrefab = Host.Build.Prefab(LevelPrefabs.Effect);
        }

        /// The zoom view round the aim's end (a camera with its render surface and frame) and the aim wheel, a second
        /// touch target at the lower right: holding either shows the zoom.
        public static void Zoom(GameObject levelPrefabs, ObjectRegistry registry)
        {
            GameObject go = Host.Build.Obj("ZoomCamera", levelPrefabs, 0f, 0f, -10f);
            Camera camera = go.AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 3f;
            GuideHitFollower follower = go.AddComponent<GuideHitFollower>();
            follower.renderSurface = Host.Build.Obj("ZoomSurface", levelPrefabs, -3.5f, 7f, -1.5f);
            Host.Build.AddQuad(follower.renderSurface, 3f, 3f).material = new Material((Shader)null);
            follower.frame = Host.Build.Sprite(follower.renderSurface, "ZoomFrame").gameObject;

            GameObject wheel = Host.Build.Obj("Wheel", null, 5f, -7f, 0.5f);
            Host.Build.Box(wheel, 2f, 4f);
            wheel.AddComponent<PressGesture>();
            wheel.AddComponent<PanGesture>();
            wheel.AddComponent<TapGesture>();
            wheel.AddComponent<ReleaseGesture>();
            registry.wheel = wheel.AddComponent<TouchTargetController>();
        }

        // What a shot shows that is gone when the run hands back, noted each frame from the shot's start (Note): its style
        // shots, the fever's zoom and the points of the bonus buckets that caught a ball.
        private static BoardManager _board;
        private static bool _inShot;
        private static readonly List<StyleShotSplash> _splashes = new List<StyleShotSplash>();
        private static readonly List<string> _styleShots = new List<string>();
        private static string _styleTally;
        private static float _feverZoom;
        private static int _feverPoints;
        private static readonly List<string> _caught = new List<string>();

        public static void Note()
        {
            if (SharedManagers.GetSelf() == null || !Managers.InstanceInitialized() || Managers.boardManager == null)
            {
                return;
            }
            bool inShot = Managers.boardManager.state == BoardManager.State.ShotInProgress;
            if (Managers.boardManager != _board || (inShot && !_inShot))
            {
                _board = Managers.boardManager;
                _splashes.Clear();
                _styleShots.Clear();
                _styleTally = null;
                _feverZoom = 1f;
                _feverPoints = Managers.playerScoreManager.feverPoints;
                _caught.Clear();
            }
            _inShot = inShot;
            foreach (StyleShotSplash splash in StyleShotSplash.activeSplashes)
            {
                if (splash != null && !_splashes.Contains(splash))
                {
                    _splashes.Add(splash);
                    _styleShots.Add(splash.nameText.text + " " + splash.points.text);
                }
            }
            tk2dTextMesh style = Managers.objectRegistry.scoreUI.scoreTallyStyle;
            if (style.gameObject.activeInHierarchy) _styleTally = style.text;
            _feverZoom = Mathf.Max(_feverZoom, Managers.feverManager.currentZoomFactor);
            // A bonus bucket catches one ball a frame.
            int feverPoints = Managers.playerScoreManager.feverPoints;
            if (feverPoints > _feverPoints) _caught.Add(ScoreUIController.FormatScoreString(feverPoints - _feverPoints));
            _feverPoints = feverPoints;
        }

        /// What the player sees of the multiplier, the fever meter, the objective, the aim, the zoom, the last shot's style
        /// shots, the fever and the pieces.
        public static void AppendScreen(StringBuilder sb)
        {
            ObjectRegistry registry = Managers.objectRegistry;
            sb.Append("  shot: multiplier x").Append(Managers.playerScoreManager.GetMultiplier());
            FeverMeter meter = registry.feverMeter;
            if (meter != null)
            {
                float fill = meter.filledMeter.GetComponent<tk2dClippedSprite>().clipTopRight.x;
                sb.Append(", fever meter fill ").Append(fill.ToString("0.00", CultureInfo.InvariantCulture));
                foreach (GameObject badge in meter.multipliersFull)
                {
                    if (badge.activeSelf) sb.Append(" (badge ").Append(badge.name).Append(')');
                }
            }
            // The objective on the HUD (its count), once the board has started.
            string objective = registry.objectivesUI.textField.GetComponent<tk2dTextMesh>().text;
            if (!string.IsNullOrEmpty(objective))
            {
                sb.Append(", objective ").Append(Managers.objectivesManager.objectives[0].GetType().Name).Append(' ').Append(objective);
            }
            // Where the guide ends (the aim point, for "drag GuideHit X Y"), and the zoom's picture as shown (hidden while
            // Bjorn's power is on).
            GameObject hit = registry.activeShooter != null ? registry.activeShooter.guideHitObject : null;
            if (hit != null && hit.activeInHierarchy)
            {
                Vector3 aim = Camera.main.WorldToScreenPoint(hit.transform.position);
                sb.Append(", aim at ").Append(Mathf.RoundToInt(aim.x)).Append(' ').Append(Mathf.RoundToInt(aim.y));
            }
            GameObject zoom = GameObject.Find("ZoomCamera");
            if (zoom != null)
            {
                sb.Append(", zoom ").Append(zoom.GetComponent<GuideHitFollower>().renderSurface.activeSelf ? "on" : "off");
            }
            // The last shot's style shots: each splash's name and points, and the HUD's style tally.
            var styleShots = new List<string>(_styleShots);
            if (_styleTally != null) styleShots.Add("HUD " + _styleTally);
            if (styleShots.Count > 0) sb.Append(", style shots ").Append(string.Join(", ", styleShots.ToArray()));
            sb.AppendLine();
            // The fever as it was shown: its zoom on the last peg, the points of each bonus bucket that caught a ball, the
            // tally's lines.
            if (Managers.feverManager.IsFeverModeActive() || _feverZoom > 1f)
            {
                sb.Append("  fever: ").Append(Managers.feverManager.feverMode);
                if (_feverZoom > 1f) sb.Append(", zoomed x").Append(_feverZoom.ToString("0.00", CultureInfo.InvariantCulture));
                if (_caught.Count > 0) sb.Append(", buckets caught ").Append(string.Join(", ", _caught.ToArray()));
                var tally = new List<string>();
                foreach (tk2dTextMesh line in registry.feverScoreTally.GetComponentsInChildren<tk2dTextMesh>())
                {
                    if (!string.IsNullOrEmpty(line.text)) tally.Add("\"" + line.text + "\"");
                }
                if (tally.Count > 0) sb.Append(", tally ").Append(string.Join(", ", tally.ToArray()));
                sb.AppendLine();
            }
            var pieces = new List<string>();
            Camera camera = Camera.main;
            // On the clear-board level every peg is to hit: the untouched ones are listed too.
            bool clear = !string.IsNullOrEmpty(objective) && Managers.objectivesManager.objectives[0] is ClearBoardObjective;
            foreach (PegglePhysicsComponent piece in registry.levelObjects.GetComponentsInChildren<PegglePhysicsComponent>())
            {
                // The special pieces have their own line (SpecialPieces.Describe).
                bool own = piece is Peg || piece is EggHatcher || piece is DroppableThing || piece is Bumper || piece is LinePhysics;
                if (!own || piece is Peg && !((Peg)piece).isBrick && (!clear || ((Peg)piece).IsTouched()))
                {
                    continue;
                }
                Vector3 p = camera.WorldToScreenPoint(piece.transform.position);
                string state = piece is EggHatcher ? " (" + EggState((EggHatcher)piece) + ")" : "";
                pieces.Add(piece.name + " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y) + state);
            }
            if (pieces.Count > 0)
            {
                sb.Append("  pieces: ").AppendLine(string.Join(", ", pieces.ToArray()));
            }
        }

        private static string EggState(EggHatcher egg)
        {
            return egg.Hatched ? "hatched" : egg.state_very_cracked.activeSelf ? "very cracked" : egg.state_cracked.activeSelf ? "cracked" : "whole";
        }
    }
}
