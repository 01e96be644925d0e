// Unity's part at run time: boots the game the way a device does (the "metamap" scene first), runs the frame loop and
// turns typed commands into touches, taps, button clicks and alert answers.
//
// Commands, one a line (names are GameObject names, or paths "Parent/Child"; a name may contain spaces):
//   touch down|move|up X Y    a finger at screen pixel X Y (origin bottom left; the screen is 640 x 1136); one frame
//                             (after "up" the game runs until it waits)
//   tap NAME                  a finger down and up on the object's collider (its centre on screen)
//   drag NAME X Y             a finger down on the object, moved 2 pixels a frame to screen pixel X Y, then up
//   click NAME                click the NGUI button / 2D Toolkit UI item on the object (NAME#n: the n-th object of that
//                             name; else NAME(Clone); else the button whose label starts with NAME)
//   alert ok|cancel           answer the native alert box on screen
//   wait SECONDS              let SECONDS of game time pass
//   device pause|resume       the device puts the game in the background and brings it back
//   screen                    print what the screen shows
//   quit                      end the program
// Blank lines and lines starting with '#' are skipped. tap, drag, click and alert then run until the game waits.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Host
{
    public static class Game
    {
        public const float FrameTime = 1f / 60f;

        /// Game time without a new log line or a change on screen after which the game counts as waiting for the player.
        public static float QuietSeconds = 3f;

        /// The longest RunUntilIdle lets the game run.
        public static float MaxRunSeconds = 60f;

        /// How far the finger moves each frame during "drag".
        public const float DragPixelsPerFrame = 2f;

        private static LineCounter _out;

        /// The fever tally's bonus line at the last look (Look).
        private static string _tallyBonus = "";

        /// Forgets any earlier run, registers the scenes and prefabs and starts the game with the meta-map scene, as a
        /// device does; returns once the game waits for the player.
        public static void Boot()
        {
            if (!(Console.Out is LineCounter))
            {
                _out = new LineCounter(Console.Out);
                Console.SetOut(_out);
            }
            else
            {
                _out = (LineCounter)Console.Out;
            }
            EngineLoop.Reset();
            // Each frame, what a shot shows that is gone when the run hands back (its style shots, the fever's zoom and buckets).
            EngineLoop.BeforeUpdate += BoardPieces.Note;
            Scenes.RegisterAll();
            Application.LoadLevel(Scenes.MetaMap);
            EngineLoop.Step(FrameTime);
            RunUntilIdle();
        }

        /// Runs one typed command; false for "quit".
        public static bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            Console.WriteLine("> " + line);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(words[0].Length).Trim();
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "touch":
                        Touch(words);
                        break;
                    case "tap":
                        Tap(rest);
                        break;
                    case "drag":
                        Drag(words);
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "alert":
                        AnswerAlert(rest);
                        break;
                    case "wait":
                        EngineLoop.RunFor(ParseFloat(rest));
                        break;
                    case "link":
                        // The device opens the app through a link, e.g. "pegglex://facebook".
                        if (!Platform.OpenDeepLink(rest)) Console.WriteLine("? no deep link for " + rest);
                        RunUntilIdle();
                        break;
                    case "device":
                        // The device puts the game in the background (pause) or brings it back (resume).
                        if (rest != "pause" && rest != "resume") throw new FormatException("device pause|resume");
                        EngineLoop.Pause(rest == "pause");
                        RunUntilIdle();
                        break;
                    case "screen":
                        Console.WriteLine(ScreenPrinter.Describe());
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.WriteLine("? unknown command; use touch down|move|up X Y, tap NAME, drag NAME X Y, click NAME, alert ok|cancel, wait SECONDS, link URL, device pause|resume, screen, quit");
                        break;
                }
            }
            catch (FormatException e)
            {
                Console.WriteLine("? " + e.Message);
            }
            return true;
        }

        /// Steps frames until nothing new is logged and nothing changes on screen for QuietSeconds of game time (at most
        /// MaxRunSeconds): the game then waits for the player.
        public static void RunUntilIdle()
        {
            string signature = ScreenPrinter.Signature();
            long lines = _out != null ? _out.Lines : 0;
            float quiet = 0f;
            const float chunk = 0.25f;
            int balls = BallsInPlay();
            float minigame = 0f;
            string look = Look();
            float radius = InLevel() ? MasterPrefabs.GrowingRadius() : 0f;
            for (float ran = 0f; ran < MaxRunSeconds && quiet < QuietSeconds; ran += chunk)
            {
                EngineLoop.RunFor(chunk);
                // The player's turn while a minigame waits for taps (once it has come in); a look when a shot splits into
                // more balls or its growing ball grows, or something new to see comes during the shot or the fever (Look).
                int nowBalls = BallsInPlay();
                minigame = Minigames.WaitingForTaps() ? minigame + chunk : 0f;
                string nowLook = Look();
                float nowRadius = InLevel() ? MasterPrefabs.GrowingRadius() : 0f;
                bool watch = InLevel() && (Managers.boardManager.state == BoardManager.State.ShotInProgress || Managers.feverManager.IsFeverModeActive());
                if (minigame >= 1f || (balls > 0 && nowBalls > balls) || (radius > 0f && nowRadius > radius) || (watch && !new System.Collections.Generic.HashSet<string>(look.Split(';')).IsSupersetOf(nowLook.Split(';'))))
                {
                    break;
                }
                balls = nowBalls;
                look = nowLook;
                radius = nowRadius;
                string now = ScreenPrinter.Signature();
                long nowLines = _out != null ? _out.Lines : 0;
                if (now == signature && nowLines == lines)
                {
                    quiet += chunk;
                }
                else
                {
                    quiet = 0f;
                    signature = now;
                    lines = nowLines;
                }
            }
        }

        /// What is worth a look when it comes during a shot or the fever: a power's new kind of thing on the board (a blast,
        /// slime, the phoenix, the screen crack), the auto cannon holding the ball, the fever's tally showing its whole bonus
        /// (the bonus line no longer counting up since the last look).
        private static string Look()
        {
            if (!InLevel())
            {
                return "";
            }
            FeverScoreTally tally = Managers.objectRegistry.feverScoreTally;
            string bonus = tally.gameObject.activeSelf && tally.textLower1.gameObject.activeSelf ? tally.textLower1.text : "";
            bool whole = bonus.Length > 0 && bonus == _tallyBonus;
            _tallyBonus = bonus;
            return (Managers.feverManager.IsFeverModeActive() ? "" : MasterPrefabs.PowerLine(false) + SpecialPieces.Holding()) + (whole ? "fever tally;" : "");
        }

        private static bool InLevel()
        {
            return SharedManagers.GetSelf() != null && Managers.InstanceInitialized() && Managers.boardManager != null;
        }

        private static int BallsInPlay()
        {
            if (!InLevel() || Managers.boardManager.state != BoardManager.State.ShotInProgress || Managers.feverManager.IsFeverModeActive())
            {
                return 0;
            }
            GameObject next = Managers.objectRegistry.primaryShooter.nextBall;
            return Managers.boardManager.GetBallList().FindAll(b => b != null && b.gameObject != next).Count;
        }

        /// Sends the quit message to the game's scripts, as the player does when the program ends.
        public static void Quit()
        {
            EngineLoop.Quit();
        }

        // ---- input

        public static void Touch(string[] words)
        {
            if (words.Length != 4)
            {
                throw new FormatException("touch down|move|up X Y");
            }
            TouchPhase phase;
            switch (words[1].ToLowerInvariant())
            {
                case "down": phase = TouchPhase.Began; break;
                case "move": phase = TouchPhase.Moved; break;
                case "up": phase = TouchPhase.Ended; break;
                default: throw new FormatException("touch down|move|up X Y");
            }
            EngineLoop.FeedTouch(0, phase, new Vector2(ParseFloat(words[2]), ParseFloat(words[3])));
            EngineLoop.Step(FrameTime);
            if (phase == TouchPhase.Ended)
            {
                RunUntilIdle();
            }
        }

        public static void Tap(string name)
        {
            GameObject go = FindObject(name);
            if (go == null)
            {
                return;
            }
            Vector2 point = ScreenPointOf(go);
            EngineLoop.FeedTouch(0, TouchPhase.Began, point);
            EngineLoop.Step(FrameTime);
            EngineLoop.FeedTouch(0, TouchPhase.Ended, point);
            EngineLoop.Step(FrameTime);
            RunUntilIdle();
        }

        public static void Drag(string[] words)
        {
            if (words.Length < 4)
            {
                throw new FormatException("drag NAME X Y");
            }
            string name = string.Join(" ", words, 1, words.Length - 3);
            Vector2 to = new Vector2(ParseFloat(words[words.Length - 2]), ParseFloat(words[words.Length - 1]));
            GameObject go = FindObject(name);
            if (go == null)
            {
                return;
            }
            Vector2 from = ScreenPointOf(go);
            // A steady finger, two pixels a frame: a slow, careful drag (games read the speed of a drag, e.g. the
            // cannon turns less for a slow pan).
            int steps = Mathf.Max(5, Mathf.CeilToInt(Vector2.Distance(from, to) / DragPixelsPerFrame));
            EngineLoop.FeedTouch(0, TouchPhase.Began, from);
            EngineLoop.Step(FrameTime);
            for (int i = 1; i <= steps; i++)
            {
                EngineLoop.FeedTouch(0, TouchPhase.Moved, Vector2.Lerp(from, to, (float)i / steps));
                EngineLoop.Step(FrameTime);
            }
            EngineLoop.FeedTouch(0, TouchPhase.Ended, to);
            EngineLoop.Step(FrameTime);
            RunUntilIdle();
        }

        public static void Click(string name)
        {
            GameObject go = FindObject(name);
            if (go == null)
            {
                return;
            }
            bool clicked;
            tk2dUIItem item = go.GetComponent<tk2dUIItem>();
            UIButton button = go.GetComponent<UIButton>();
            if (item != null)
            {
                clicked = item.SimulateClick(ScreenPointOf(go));
            }
            else if (button != null)
            {
                clicked = button.SimulateClick();
            }
            else
            {
                // What NGUI's UICamera does for any object under a click.
                go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                clicked = true;
            }
            if (!clicked)
            {
                Console.WriteLine("? " + name + " cannot be clicked now (disabled)");
                return;
            }
            EngineLoop.Step(FrameTime);
            RunUntilIdle();
        }

        public static void AnswerAlert(string answer)
        {
            bool ok;
            switch (answer.ToLowerInvariant())
            {
                case "ok": ok = true; break;
                case "cancel": ok = false; break;
                default: throw new FormatException("alert ok|cancel");
            }
            if (NativeAlertHelper.Pending == null)
            {
                Console.WriteLine("? no alert on screen");
                return;
            }
            NativeAlertHelper.Answer(ok);
            EngineLoop.Step(FrameTime);
            RunUntilIdle();
        }

        /// An active object by name or path ("Dialog/Button": a dialog is named as the screen lists it, without the
        /// "(Clone)" of an instantiated prefab); prints a note when there is none.
        public static GameObject FindObject(string name)
        {
            if (name.Length == 0)
            {
                throw new FormatException("tap NAME, click NAME");
            }
            GameObject go = GameObject.Find(name);
            int slash = name.IndexOf('/', 1);
            if (go == null && slash > 0)
            {
                go = GameObject.Find(name.Substring(0, slash) + "(Clone)" + name.Substring(slash));
            }
            if (go == null)
            {
                go = Services.FindItem(name);
            }
            if (go == null)
            {
                Console.WriteLine("? no active object named " + name);
            }
            return go;
        }

        /// Where the object is on screen: the centre of its collider, else its position, through the main camera.
        public static Vector2 ScreenPointOf(GameObject go)
        {
            Camera camera = Camera.main;
            Collider collider = go.GetComponent<Collider>();
            Vector3 world = collider != null ? collider.bounds.center : go.transform.position;
            return camera != null ? (Vector2)camera.WorldToScreenPoint(world) : Vector2.zero;
        }

        private static float ParseFloat(string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("not a number: " + text);
            }
            return value;
        }

        // Counts the lines written to standard output (Debug.Log writes there), to see when the game goes quiet.
        private sealed class LineCounter : TextWriter
        {
            private readonly TextWriter _inner;
            public long Lines;

            public LineCounter(TextWriter inner)
            {
                _inner = inner;
            }

            public override Encoding Encoding
            {
                get { return _inner.Encoding; }
            }

            public override void Write(char value)
            {
                if (value == '\n')
                {
                    Lines++;
                }
                _inner.Write(value);
            }

            public override void Write(string value)
            {
                if (value != null)
                {
                    foreach (char c in value)
                    {
                        if (c == '\n')
                        {
                            Lines++;
                        }
                    }
                }
                _inner.Write(value);
            }

            public override void WriteLine(string value)
            {
                Write(value);
                Write(CoreNewLine);
            }

            public override void Flush()
            {
                _inner.Flush();
            }
        }
    }
}
