// The map's crew gate, settings menu and life bank parts, and level000's first-level dialogs and tutorial, played through
// the Host from a new player's start. The levels before the gate are recorded as won in the save (as playing them would)
// and the program is started again, so that the map opens on the gate.
using System;
using System.Linq;
using Host;
using static HostSession;
using UnityEngine;
using Xunit;

public class MapGateAndTutorialTests
{
    [Fact]
    public void TheGateOpensByFriendsHelpAndNotByAnUnpaidPurchase()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        StartOnTheMap(test, "level000", "level001", "level002");
        string[] logged = Play(() =>
        {
            Game.Boot();
            // The gate activated on this map visit: its level's node is drawn locked at once.
            Assert.Contains("crew gate to level003 ready, node locked;", ScreenPrinter.Describe());
            Game.Execute("click CrewGate");
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("CrewGateTimerDialog")), line => line.StartsWith("TimeLeft: \"05:59:"));
            Game.Execute("click CrewGateTimerDialog/UnlockButton");
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("CrewGateTimerDialog")), line => line == "Result: \"Purchase canceled.\"" || line == "Result: \"Purchase failed.\"");
            Assert.False(PersistedDataManager.instance.IsCrewGateCompleted());
            Game.Execute("click CrewGateTimerDialog/CloseButton");

            // The friends' GrantCrew requests, accepted in the message center, fill the gate.
            Game.Execute("link pegglex://facebook");
            // Back from the background within the poll interval, the messages are the ones already fetched.
            Game.Execute("device pause");
            Game.Execute("device resume");
            Game.Execute("click MessagesButton");
            Game.Execute("click MessageCenterDialog/SelectAllButton");
            Game.Execute("click MessageCenterDialog/AcceptButton");
            Assert.Contains("Description: \"Your friends helped you through the gate!\"", ScreenPrinter.DialogLines(Dialog("CrewGateConfirmation")));
            Game.Execute("click CrewGateConfirmation/OkButton");
            Game.Execute("wait 5");
            Assert.Equal("level003", Application.loadedLevelName);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheGateOpensWhenItsTimerEnds()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        StartOnTheMap(test, "level000", "level001", "level002");
        string[] logged = Play(() =>
        {
            Game.Boot();
            // The timer reads the device's UTC clock: the save's end time is put an hour in the past.
            PersistedDataManager.instance.ActivateCrewGate("level003", -1);
            Game.Execute("wait 6");
            Assert.Contains("Description: \"Bjorn let you through the gate!\"", ScreenPrinter.DialogLines(Dialog("CrewGateConfirmation")));
            Game.Execute("click CrewGateConfirmation/OkButton");
            Game.Execute("wait 5");
            Assert.Equal("level003", Application.loadedLevelName);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void AnUnusedCrewGateCreditOpensTheGate()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopyWithoutCoins();
        StartOnTheMap(test, () => PersistedDataManager.instance.ModifyInventoryItemCount(BoostManager.BoostInventoryCategory, "CrewGateDeferred", 1), "level000", "level001", "level002");
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click CrewGate");
            Assert.Equal("You have an unused crew gate unlock. It will open the next crew gate.", NativeAlertHelper.Pending.message);
            Game.Execute("alert ok");
            Game.Execute("click CrewGateTimerDialog/UnlockButton");
            Assert.Contains("Description: \"Bjorn let you through the gate!\"", ScreenPrinter.DialogLines(Dialog("CrewGateConfirmation")));
            Assert.Equal(0, BoostManager.GetBoostInventoryCount(Boost.BoostType.CrewGateDeferred));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void WithFullLivesNotificationsOnAndNoGateYetTheMapStarts()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        StartOnTheMap(test, () => Preferences.SetPreference("Get full lives notifications", true), "level000");
        string[] logged = Play(() =>
        {
            Game.Boot();
            Assert.Contains("crew gate to level003 locked, node locked;", ScreenPrinter.Describe());
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void TheSettingsMenuMutesTheMixForGoodAndLogsOutOfFacebook()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        StartOnTheMap(test, "level000");
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("link pegglex://facebook");
            Game.Execute("click SettingsButton");
            Game.Execute("click SettingsDialog/MusicButton");
            Game.Execute("click SettingsDialog/SoundButton");
            Assert.Equal(0f, AkSoundEngine.RTPCValues["Options_Music_Volume"]);
            Assert.Equal(0f, AkSoundEngine.RTPCValues["Options_SFX_Volume"]);
            Assert.Contains("shown: MusicOff, SoundOff", ScreenPrinter.DialogLines(Dialog("SettingsDialog")));
            Game.Execute("click SettingsDialog/EulaButton");
            Assert.Contains("http://terms.example/legalapp/mobileeula/US/en/GM/", EngineLoop.OpenedUrls);

            Game.Execute("click SettingsDialog/FacebookButton");
            Game.Execute("click FacebookLogOutDialog/YesButton");
            Game.Execute("click FacebookWarningDialog/DisconnectButton");
            Assert.False(SharedManagers.facebookManager.IsFBLoggedIn());
            Assert.Contains("FacebookLabel: \"Connect\"", ScreenPrinter.DialogLines(Dialog("SettingsDialog")));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));

        test.Restart();
        Play(() =>
        {
            Game.Boot();
            Game.Execute("click SettingsButton");
            Assert.Contains("shown: MusicOff, SoundOff", ScreenPrinter.DialogLines(Dialog("SettingsDialog")));
        });
    }

    [Fact]
    public void ThePauseMenuSoundButtonsChangeTheMix()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PassFirstLevelIntro();
            Game.Execute("click SettingsButton");
            Game.Execute("click PauseDialog/MusicButton");
            Assert.False(Preferences.GetPreference("Enable music"));
            Assert.Equal(0f, AkSoundEngine.RTPCValues["Options_Music_Volume"]);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void AskingFriendsLoggedOutOpensTheFacebookLoginAndTheConnectButtonGoesAfterLogin()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        // A life short: the life bank offers to ask friends.
        StartOnTheMap(test, () => PersistedDataManager.instance.RecordLifeData(4, DateTime.UtcNow.AddMinutes(10)), "level000", "level001");
        string[] logged = Play(() =>
        {
            Game.Boot();
            Assert.True(GameObject.Find("FacebookButton") != null);
            Game.Execute("click LifeButton");
            Game.Execute("click LifeBankDialog/AskFriendsButton");
            Assert.Contains("FacebookLoginDialog", DialogNames());
            Game.Execute("click FacebookLoginDialog/ConnectButton");
            Assert.True(GameObject.Find("FacebookButton") == null);

            // The master heart (unlimited lives) replaces the hearts on the next gate update; its help button informs.
            PersistedDataManager.instance.SetUnlimitedLivesActive(true);
            Game.Execute("click LifeBankDialog/CloseButton");
            Game.Execute("wait 6");
            Game.Execute("click MasterHeartHelpButton");
            Assert.Contains(ScreenPrinter.DialogLines(Dialog("MasterHeartInfo")), line => line.StartsWith("Body: \"Your Master Heart gives you unlimited lives until level "));
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    [Fact]
    public void ANewPlayersFirstLevelIntroducesBjornAndWalksThroughTheTutorial()
    {
        using TestWorld test = new TestWorld();
        test.UseServerCopy();
        string[] logged = Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            Game.Execute("click WelcomeDialog/CloseButton");
            Assert.Contains("Speech: \"I'm Bjorn! Hit a green peg and my Super Guide shows you where your ball will go.\"", ScreenPrinter.DialogLines(Dialog("MasterDialog")));
            Game.Execute("click MasterDialog/OkButton");
            Assert.Equal(new[] { "InstructionsDialog" }, DialogNames());
            Game.Execute("click InstructionsDialog/OkButton");

            // The tutorial's steps: the board takes no touches until the last one is done.
            BoxCollider touchTarget = GameObject.Find("TouchTarget").GetComponent<BoxCollider>();
            Assert.Contains("Text: \"Swipe to aim\"", ScreenPrinter.DialogLines(Dialog("SwipeToAimTutorial")));
            Assert.False(touchTarget.enabled);
            Game.Execute("click SwipeToAimTutorial/NextButton");
            Assert.Contains("Text: \"Tap to fire!\"", ScreenPrinter.DialogLines(Dialog("TapToFireTutorial")));
            Assert.False(Managers.objectRegistry.primaryShooter.firePoint.activeSelf);
            Game.Execute("click TapToFireTutorial/NextButton");
            Assert.Empty(DialogNames());
            Assert.True(touchTarget.enabled);
            Assert.True(Managers.objectRegistry.primaryShooter.firePoint.activeSelf);
            Assert.Equal(BoardManager.State.ReadyToShoot, Managers.boardManager.state);
        });
        Assert.True(logged.Length == 0, string.Join("\n", logged));
    }

    // A new player accepts the terms; the given levels are saved as won and played (the level after each open), and the
    // program ends: the next start opens the map.
    static void StartOnTheMap(TestWorld test, params string[] won)
    {
        StartOnTheMap(test, () => { }, won);
    }

    static void StartOnTheMap(TestWorld test, Action before, params string[] won)
    {
        Play(() =>
        {
            Game.Boot();
            Game.Execute("click AcceptButton");
            PersistedDataManager pdm = PersistedDataManager.instance;
            foreach (string level in won)
            {
                pdm.RecordLevelData(level, 100000, 1);
                pdm.UnlockLevel(Scenes.MapNodes[Array.IndexOf(Scenes.MapNodes, level) + 1]);
                pdm.RecordMaxLevelPlayed(Array.IndexOf(Scenes.MapNodes, level));
            }
            before();
            pdm.SaveImmediate(false);
        });
        test.Restart();
    }
}
