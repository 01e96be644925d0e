// The tutorials and the dialogs that introduce a level: level000's first-level tutorial (the FirstLevelTutorial object
// with its TutorialHandler and lightbox, whose "PassiveInputTutorial" shows a swipe-to-aim and a tap-to-fire step, the
// touch target shut while they show), the lightbox and tutorial handler of the intro dialog (the tutorial of the boost
// that unlocks on level001) and of the HUD's boost buttons (their boosts' tutorials), and each level's master dialogs (a
// welcome dialog with a GUIFUEDialogHandler, a master's speech) and instruction dialogs.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class Tutorials
    {
        public const string LightboxPath = "Host/Lightbox";
        public const string SwipeToAimPath = "Host/SwipeToAimTutorial";
        public const string TapToFirePath = "Host/TapToFireTutorial";
        public const string MasterDialogPath = "Host/MasterDialog";
        public const string WelcomeDialogPath = "Host/WelcomeDialog";
        public const string InstructionsDialogPath = "Host/InstructionsDialog";
        public const string BjornSpritePath = "Host/Bjorn";
        public const string BoostTutorialPath = "Host/BoostTutorial";
        // The boosts' tutorials (set in BoostsAndBoss.SetUpBoosts): the one of the boost that unlocks on level001
        // (Boost.tutorialName, shown by the intro dialog and by the boost's HUD button), the egg net's once level002 is won
        // (postLevelTutorialName) and the super master's reminder (reminderTutorialName).
        public const string ExtraGreenPegsTutorial = "ExtraGreenPegsTutorial";
        public const string EggNetPostLevelTutorial = "EggNetPostLevelTutorial";
        public const string SuperMasterReminder = "SuperMasterReminder";

        // The HUD buttons' tutorials, by boost: name and text.
        private static readonly Dictionary<Boost.BoostType, string[]> HudTutorials = new Dictionary<Boost.BoostType, string[]>
        {
            { Boost.BoostType.ExtraGreenPegs, new[] { ExtraGreenPegsTutorial, "BoostTutorialExtraGreenPegsHud" } },
            { Boost.BoostType.EggNet, new[] { EggNetPostLevelTutorial, "BoostTutorialEggNetPostLevel" } },
            { Boost.BoostType.SuperMaster, new[] { SuperMasterReminder, "BoostReminderSuperMaster" } },
        };

        public static void RegisterAll()
        {
            Prefabs.Register(LightboxPath, Lightbox);
            Prefabs.Register(SwipeToAimPath, SwipeToAim);
            Prefabs.Register(TapToFirePath, TapToFire);
            Prefabs.Register(MasterDialogPath, MasterDialog);
            Prefabs.Register(WelcomeDialogPath, WelcomeDialog);
            Prefabs.Register(InstructionsDialogPath, InstructionsDialog);
            Prefabs.Register(BjornSpritePath, () => Host.Build.Sprite(null, "Bjorn").gameObject);
            Prefabs.Register(BoostTutorialPath, BoostTutorial);
        }

        /// A level's dialogs before play and, on level000, its first-level tutorial.
        public static void Build(Board board, GameObject managers, ObjectRegistry registry)
        {
            MasterDialogManager masters = managers.GetComponent<MasterDialogManager>();
            masters.masterDialogPrefab = Host.Build.Prefab(MasterDialogPath);
            InstructionsDialogManager instructions = managers.GetComponent<InstructionsDialogManager>();
            instructions.instructionsDialogPrefab = Host.Build.Prefab(InstructionsDialogPath);
            if (board.sceneName != Scenes.TutorialLevel)
            {
                return;
            }
            // level000 meets Bjorn and the green peg: welcome, Bjorn's speech (master_dialog_Level000_1_*), then the
            // green peg's instruction.
            masters.dialogList.Add(new MasterDialogData { overrideWithPrefab = Host.Build.Prefab(WelcomeDialogPath) });
            masters.dialogList.Add(new MasterDialogData { masterSpritePrefab = Host.Build.Prefab(BjornSpritePath) });
            instructions.dialogList.Add(new InstructionsDialogData { instructionsText = "Hit the green peg to power up Bjorn: his Super Guide shows where your ball will go.", buttonText = "OK" });

            GameObject go = Host.Build.Obj("FirstLevelTutorial");
            FirstLevelTutorial tutorial = go.AddComponent<FirstLevelTutorial>();
            tutorial.swipeAngleThreshold = 20f;
            // The active variant's hands, glow and text (A/B "use_active_input_fue_tutorial").
            tutorial.swipeHand = Host.Build.Inactive(Host.Build.Obj("SwipeHand", go));
            tutorial.tapHands = Host.Build.Inactive(Host.Build.Obj("TapHands", go));
            tutorial.bgGlow = Host.Build.Inactive(Host.Build.Obj("Glow", go));
            tutorial.fueText = Host.Build.Label(go, "FueText");
            tutorial.fueText.gameObject.SetActive(false);
            TutorialHandler handler = AddHandler(go);
            GameObject touchTarget = registry.touchTarget.gameObject;
            handler.tutorials.Add(new Tutorial
            {
                name = "PassiveInputTutorial",
                states = new List<TutorialState> { Step(SwipeToAimPath, "FUESwipeToAim", touchTarget), Step(TapToFirePath, "FUETapToFire", touchTarget) },
            });
        }

        /// A TutorialHandler on go, with the lightbox it requires.
        public static TutorialHandler AddHandler(GameObject go)
        {
            LightboxAndWhitelist lightbox = go.AddComponent<LightboxAndWhitelist>();
            lightbox.backgroundPrefab = Host.Build.Prefab(LightboxPath);
            lightbox.useNGUI = true;
            lightbox.defaultDepth = 100;
            TutorialHandler handler = go.AddComponent<TutorialHandler>();
            handler.tutorials = new List<Tutorial>();
            return handler;
        }

        /// The intro dialog's TutorialHandler with the boosts' tutorials (started on the level where the boost unlocks,
        /// on a first attempt); a step ends on Next or Play (whitelisted).
        public static void AddBoostTutorials(GameObject intro)
        {
            AddHandler(intro).tutorials.Add(OneStep(ExtraGreenPegsTutorial, "BoostTutorialExtraGreenPegs", intro.transform.Find("PlayButton").gameObject));
        }

        /// A HUD boost button's TutorialHandler (a 2D Toolkit lightbox) with its boost's tutorial, which BoostButton starts;
        /// a step ends on Next or on the button (whitelisted).
        public static void AddHudBoostTutorials(GameObject button, Boost.BoostType type)
        {
            TutorialHandler handler = AddHandler(button);
            button.GetComponent<LightboxAndWhitelist>().useNGUI = false;
            string[] tutorial;
            if (HudTutorials.TryGetValue(type, out tutorial))
            {
                handler.tutorials.Add(OneStep(tutorial[0], tutorial[1], button));
            }
        }

        // A boost's tutorial: one step, its dialog (with Next) and text.
        private static Tutorial OneStep(string name, string textID, GameObject whitelisted)
        {
            TutorialState step = new TutorialState
            {
                dialogPrefab = Host.Build.Prefab(BoostTutorialPath),
                dialogHasNextButton = true,
                stringIDs = new[] { textID },
                whitelistedObjects = new List<GameObject> { whitelisted },
                blacklistedObjects = new List<GameObject>(),
            };
            return new Tutorial { name = name, states = new List<TutorialState> { step } };
        }

        // A tutorial step: its dialog (with Next) and text; the touch target takes no touches while it shows.
        private static TutorialState Step(string dialogPath, string textID, GameObject blocked)
        {
            return new TutorialState
            {
                dialogPrefab = Host.Build.Prefab(dialogPath),
                dialogHasNextButton = true,
                stringIDs = new[] { textID },
                whitelistedObjects = new List<GameObject>(),
                blacklistedObjects = new List<GameObject> { blocked },
            };
        }

        // The screen dimmer: an NGUI and a 2D Toolkit sprite (the lightbox uses one of them).
        private static GameObject Lightbox()
        {
            GameObject go = Host.Build.Obj("Lightbox", null, 0f, 0f, -2f);
            Host.Build.Obj("Dim", go).AddComponent<UI2DSprite>();
            Host.Build.Sprite(go, "DimSprite");
            return go;
        }

        // A tutorial dialog: its text and Next (whose click also ends the step's animation, OnAdvance).
        private static GameObject TutorialDialog(MonoBehaviour step)
        {
            GameObject go = step.gameObject;
            go.AddComponent<TutorialText>().labels = new[] { Host.Build.Label(go, "Text") };
            UIButton next = Host.Build.Button(go, "NextButton", step, "OnAdvance");
            Host.Build.Label(next.gameObject, "NextLabel", "Next");
            return go;
        }

        // A boost's tutorial dialog: its text and Next.
        private static GameObject BoostTutorial()
        {
            GameObject go = Prefabs.DialogRoot("BoostTutorial");
            go.AddComponent<TutorialText>().labels = new[] { Host.Build.Label(go, "Text") };
            Host.Build.Label(Host.Build.Button(go, "NextButton", null, null).gameObject, "NextLabel", "Next");
            return go;
        }

        // Swipe to aim: the cannon follows a hand (moved by a plain animation) until Next.
        private static GameObject SwipeToAim()
        {
            GameObject go = Prefabs.DialogRoot("SwipeToAimTutorial");
            SwipeToAimTutorial step = go.AddComponent<SwipeToAimTutorial>();
            step.hand = Host.Build.Sprite(go, "Hand", 0f, 0f, -1f).gameObject;
            step.hand.AddComponent<Animation>();
            return TutorialDialog(step);
        }

        // Tap to fire: a tapping hand and a ball fired from the cannon, over and over, until Next.
        private static GameObject TapToFire()
        {
            GameObject go = Prefabs.DialogRoot("TapToFireTutorial");
            TapToFireTutorial step = go.AddComponent<TapToFireTutorial>();
            step.hand1 = Host.Build.Sprite(go, "TapHand", 0f, 6f, -1f).gameObject;
            step.hand2 = Host.Build.Sprite(go, "TappedHand", 0f, 6f, -1f).gameObject;
            step.ball = Host.Build.Sprite(go, "TutorialBall", 0f, 7f, -1f).gameObject;
            step.smoke = Host.Build.Effect("Smoke").GetComponent<ParticleSystem>();
            step.smoke.transform.parent = go.transform;
            step.tapTime = 0.5f;
            step.shootTime = 0.5f;
            step.shootDistance = 3f;
            return TutorialDialog(step);
        }

        // A master's speech: the master's picture, the text and the button (texts master_dialog_<level>_<n>_text/_btn).
        private static GameObject MasterDialog()
        {
            GameObject go = Prefabs.DialogRoot("MasterDialog");
            MasterDialog dialog = go.AddComponent<MasterDialog>();
            dialog.masterSpritePlaceholder = Host.Build.Obj("MasterPicture", go);
            dialog.speechBubbleTextMesh = Host.Build.Label(go, "Speech");
            UIButton ok = Host.Build.Button(go, "OkButton", dialog, "OnButtonRelease");
            dialog.buttonTextMesh = Host.Build.Label(ok.gameObject, "OkLabel");
            return go;
        }

        // The first level's welcome (a master dialog's own prefab): its close button goes through GUIFUEDialogHandler.
        private static GameObject WelcomeDialog()
        {
            GameObject go = Prefabs.DialogRoot("WelcomeDialog");
            GUIFUEDialogHandler handler = go.AddComponent<GUIFUEDialogHandler>();
            Host.Build.Label(go, "Title", "Welcome to Peggle!");
            Host.Build.Label(go, "Body", "Light up every orange peg to beat the level.");
            Host.Build.Label(Host.Build.Button(go, "CloseButton", handler, "OnCloseRelease").gameObject, "CloseLabel", "Let's go!");
            return go;
        }

        // An instruction (2D Toolkit): the text and OK.
        private static GameObject InstructionsDialog()
        {
            GameObject go = Prefabs.DialogRoot("InstructionsDialog");
            go.transform.localPosition = new Vector3(0f, 0f, -2f);
            InstructionsDialog dialog = go.AddComponent<InstructionsDialog>();
            dialog.instructionsTextMesh = Host.Build.Text(go, "Instructions");
            dialog.button = Host.Build.Item(go, "OkButton", 0f, -2f, 2f, 1f);
            dialog.buttonTextMesh = Host.Build.Text(dialog.button.gameObject, "OkLabel");
            return go;
        }
    }
}
