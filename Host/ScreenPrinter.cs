// What the screen would show, as text: the scene, the native alert, every dialog on screen (objects tagged "Dialog":
// the roots of the host's dialog prefabs) with its labels' text and its buttons, and the numbers the HUD shows (score,
// balls left, stars, lives, coins; on the meta map every level's lock, stars and best score).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class ScreenPrinter
    {
        public const string DialogTag = "Dialog";

        public static string Describe()
        {
            var sb = new StringBuilder();
            sb.Append("[screen] scene ").Append(Application.loadedLevelName);
            if (Time.timeScale == 0f)
            {
                sb.Append(" (paused)");
            }
            sb.AppendLine();
            NativeAlertHelper.Alert alert = NativeAlertHelper.Pending;
            if (alert != null)
            {
                sb.Append("  alert: ").Append(alert.title).Append(" | ").Append(alert.message)
                    .Append(" [").Append(string.Join("] [", alert.buttons)).AppendLine("]");
            }
            foreach (GameObject dialog in Dialogs())
            {
                sb.Append("  dialog ").AppendLine(CleanName(dialog.name));
                foreach (string line in DialogLines(dialog))
                {
                    sb.Append("    ").AppendLine(line);
                }
            }
            AppendNumbers(sb);
            Services.AppendScreen(sb);
            SpecialPieces.Describe(sb);
            return sb.ToString().TrimEnd();
        }

        /// A short text that changes when what the screen shows changes (for RunUntilIdle).
        public static string Signature()
        {
            var sb = new StringBuilder();
            sb.Append(Application.loadedLevelName).Append('|');
            NativeAlertHelper.Alert alert = NativeAlertHelper.Pending;
            if (alert != null)
            {
                sb.Append(alert.title).Append('|');
            }
            foreach (GameObject dialog in Dialogs())
            {
                sb.Append(dialog.name).Append('|');
                foreach (string line in DialogLines(dialog))
                {
                    sb.Append(line).Append('|');
                }
            }
            AppendNumbers(sb);
            // A ball still moving is the game at work, not waiting.
            if (SharedManagers.GetSelf() != null && Managers.InstanceInitialized() && Managers.boardManager != null)
            {
                foreach (Ball ball in Managers.boardManager.GetBallList())
                {
                    if (ball != null)
                    {
                        Vector3 p = ball.transform.position;
                        sb.Append(Mathf.RoundToInt(p.x * 10f)).Append(',').Append(Mathf.RoundToInt(p.y * 10f)).Append('|');
                    }
                }
                // So is a shot or a finished shot with no dialog up (the pegs crumbling, the fever and its score tally, the
                // level's end shown after a delay).
                BoardManager.State state = Managers.boardManager.state;
                if (state >= BoardManager.State.ShotInProgress && Dialogs().Length == 0)
                {
                    sb.Append(Time.frameCount).Append('|');
                }
            }
            return sb.ToString();
        }

        public static GameObject[] Dialogs()
        {
            return GameObject.FindGameObjectsWithTag(DialogTag);
        }

        /// The label texts and the buttons of an active dialog, top to bottom of its hierarchy.
        public static List<string> DialogLines(GameObject dialog)
        {
            var lines = new List<string>();
            var sprites = new List<string>();
            foreach (Transform t in dialog.GetComponentsInChildren<Transform>())
            {
                GameObject go = t.gameObject;
                UISprite sprite = go.GetComponent<UISprite>();
                if (sprite != null && sprite.enabled)
                {
                    sprites.Add(go.name);
                }
                UILabel label = go.GetComponent<UILabel>();
                if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
                {
                    lines.Add(go.name + ": \"" + label.text + "\"");
                }
                tk2dTextMesh textMesh = go.GetComponent<tk2dTextMesh>();
                if (textMesh != null && !string.IsNullOrEmpty(textMesh.text))
                {
                    lines.Add(go.name + ": \"" + textMesh.text + "\"");
                }
                UIButton button = go.GetComponent<UIButton>();
                tk2dUIItem item = go.GetComponent<tk2dUIItem>();
                if (button != null || item != null)
                {
                    bool enabled = button != null ? button.isEnabled : item.enabled;
                    lines.Add("[" + go.name + "]" + (enabled ? "" : " (disabled)"));
                }
                UIToggle toggle = go.GetComponent<UIToggle>();
                if (toggle != null)
                {
                    lines.Add("[" + go.name + "] " + (toggle.value ? "on" : "off"));
                }
                UISlider slider = go.GetComponent<UISlider>();
                if (slider != null)
                {
                    lines.Add(go.name + ": slider " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
                }
            }
            if (sprites.Count > 0)
            {
                // The pictures shown (blank placeholders): which stars, icons and ticks are on.
                lines.Add("shown: " + string.Join(", ", sprites.ToArray()));
            }
            return lines;
        }

        private static void AppendNumbers(StringBuilder sb)
        {
            // Only what the game has made: asking for its lazy singletons here would create them out of turn.
            if (SharedManagers.GetSelf() == null || GameObject.Find(PersistedDataManager.StaticInstanceName) == null)
            {
                return;
            }
            if (Managers.InstanceInitialized() && Managers.boardManager != null)
            {
                BoardManager board = Managers.boardManager;
                sb.Append("  level: state ").Append(board.state)
                    .Append(", score ").Append(Managers.playerScoreManager.runningTotalScore)
                    .Append(", balls left ").Append(board.ballCount);
                ObjectRegistry registry = Managers.objectRegistry;
                if (registry != null && registry.starMeter != null)
                {
                    sb.Append(", stars ").Append(System.Math.Min(3, registry.starMeter.activeThresholds));
                }
                Shooter shooter = registry != null ? registry.activeShooter : null;
                if (shooter != null)
                {
                    float angle = shooter.rotationPoint.transform.localRotation.eulerAngles.z;
                    sb.Append(", cannon ").Append((angle > 180f ? angle - 360f : angle).ToString("0.0", CultureInfo.InvariantCulture)).Append(" deg");
                }
                // The master on the cannon and, while its power is on, the turns left that the cannon's counter shows.
                MasterPower master = Managers.masterPowersManager != null ? Managers.masterPowersManager.currentMasterPower : null;
                if (master != null)
                {
                    sb.Append(", master ").Append(master.masterName).Append(master.IsActive() ? " (power on, " + master.GetNumberOfTurnsLeftActive() + " turns)" : "");
                }
                sb.AppendLine();
                // The balls in play (more than one when Jimmy's multiball has split the shot).
                List<Ball> balls = board.GetBallList().FindAll(ball => ball != null && ball.gameObject != registry.primaryShooter.nextBall);
                if (board.state == BoardManager.State.ShotInProgress && balls.Count > 0)
                {
                    sb.Append("  balls in play ").Append(balls.Count).Append(':');
                    foreach (Ball ball in balls)
                    {
                        Vector3 p = Camera.main.WorldToScreenPoint(ball.transform.position);
                        sb.Append(' ').Append(Mathf.RoundToInt(p.x)).Append(' ').Append(Mathf.RoundToInt(p.y)).Append(';');
                    }
                    sb.AppendLine();
                }
                Minigames.Describe(sb);
                MasterPrefabs.AppendScreen(sb);
                // The floating texts ("Free Ball!", "Last Ball", style shots) on screen now.
                var texts = new List<string>();
                foreach (GameTextController text in Managers.boardManager.GetComponentsInChildren<GameTextController>())
                {
                    tk2dTextMesh mesh = text.GetComponent<tk2dTextMesh>();
                    if (mesh != null && !string.IsNullOrEmpty(mesh.text))
                    {
                        texts.Add("\"" + mesh.text.Replace("\n", " ") + "\"");
                    }
                }
                if (texts.Count > 0)
                {
                    sb.Append("  texts: ").AppendLine(string.Join(", ", texts.ToArray()));
                }
                if (Managers.pegManager != null)
                {
                    // Where the orange pegs still to hit are on screen (for "drag GuideHit X Y" to aim at one).
                    sb.Append("  orange pegs left ").Append(Managers.pegManager.GetNumberOfRedPegsLeft());
                    Camera camera = Camera.main;
                    string separator = ": ";
                    foreach (Peg peg in Managers.pegManager.redPegsAndBricks)
                    {
                        if (peg != null && !peg.IsTouched() && camera != null)
                        {
                            Vector3 p = camera.WorldToScreenPoint(peg.transform.position);
                            sb.Append(separator).Append(peg.name).Append(" at ").Append(Mathf.RoundToInt(p.x)).Append(' ').Append(Mathf.RoundToInt(p.y));
                            separator = ", ";
                        }
                    }
                    sb.AppendLine();
                }
                // The multiplier, the fever meter, the objective's count, the zoom and the board's other pieces.
                BoardPieces.AppendScreen(sb);
                BoostsAndBoss.AppendScreen(sb);
            }
            PersistedDataManager pdm = PersistedDataManager.instance;
            sb.Append("  player: lives ").Append(pdm.GetLifeCount())
                .Append(", coins ").Append(pdm.GetCoinBalance())
                .Append(", stars ").Append(pdm.GetTotalStars()).AppendLine();
            if (LevelManager.IsMetamapActiveScene())
            {
                sb.Append("  map:");
                foreach (string name in Scenes.MapNodes)
                {
                    sb.Append(' ').Append(name);
                    if (pdm.IsLevelLocked(name))
                    {
                        sb.Append(" locked;");
                    }
                    else
                    {
                        sb.Append(" open, stars ").Append(pdm.GetLevelMaxStars(name)).Append(", best ").Append(pdm.GetLevelMaxScore(name)).Append(';');
                    }
                }
                // The crew gates shown, with how their level's node is drawn.
                foreach (GameObject gate in GameObject.FindGameObjectsWithTag("meta_map_crew_gate"))
                {
                    MetaMapCrewGate g = gate.GetComponent<MetaMapCrewGate>();
                    sb.Append(" crew gate to ").Append(g.unlockedLevelName).Append(g.unlockedGateSprite.activeSelf ? " ready" : g.lockedGateSprite.activeSelf ? " locked" : " open")
                        .Append(", node ").Append(MetaMapManager.instance.GetNodeForLevel(g.unlockedLevelName).lockedSprite.activeSelf ? "locked;" : "open;");
                }
                sb.AppendLine();
            }
        }

        private static string CleanName(string name)
        {
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }
    }
}
