// Test support: each test gets an empty engine world, its own data folder (PEGGLE_DATA_PATH) and a record of the
// exceptions and errors that the game logged (the engine logs exceptions from game methods instead of throwing them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class TestWorld : IDisposable
{
    public readonly string DataPath;
    public readonly List<string> Exceptions = new List<string>();
    public readonly List<string> Errors = new List<string>();
    private readonly List<string> _folders = new List<string>();

    public TestWorld()
    {
        NewProgram();
        DataPath = NewTempFolder("data");
        Environment.SetEnvironmentVariable("PEGGLE_DATA_PATH", DataPath);
        Application.RegisterLogCallback(OnLog);
    }

    /// Ends the program's world and starts an empty one on the same data folder, as a restarted game would.
    public void Restart()
    {
        NewProgram();
        Application.RegisterLogCallback(OnLog);
    }

    // A new program starts with an empty engine and without the game's static singletons and statics (LifeManager keeps
    // the PersistedDataManager of the world it was made in), the Facebook SDK's login in memory, an alert on screen, the
    // store stand-in's transactions.
    private static void NewProgram()
    {
        EngineLoop.Reset();
        typeof(LifeManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(MasterDialogManager).GetField("_lastLevelShown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
        MessageLimitManager.PersistedDataFile = null;
        typeof(FB).GetProperty("IsLoggedIn").SetValue(null, false);
        typeof(NativeAlertHelper).GetField("_alerts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Queue<NativeAlertHelper.Alert>());
        typeof(NimbleBridge_MTX).GetField("_component", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Nor with the ad SDKs' static events still held by an earlier program's mediators.
        foreach (Type sdk in new[] { typeof(SupersonicEvents), typeof(AdColony) })
            foreach (FieldInfo field in sdk.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(null, null);
    }

    /// A copy of stubs/Server in a temp folder, set as PEGGLE_SERVER_ROOT, so that POSTs do not write into the repo.
    public string UseServerCopy()
    {
        string copy = NewTempFolder("server");
        string source = RepoFolder("stubs/Server");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(copy, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        Environment.SetEnvironmentVariable("PEGGLE_SERVER_ROOT", copy);
        return copy;
    }

    /// The server copy with a text changed in its data files of that name (e.g. an A/B switch in abTestData.json).
    public void UseServerCopyWith(string fileName, string from, string to)
    {
        foreach (string file in Directory.GetFiles(UseServerCopy(), fileName, SearchOption.AllDirectories))
        {
            File.WriteAllText(file, File.ReadAllText(file).Replace(from, to));
        }
    }

    /// The server copy with the A/B test that sells for coins (TransactionDecider.PreferCoins) switched off.
    public void UseServerCopyWithoutCoins()
    {
        UseServerCopyWith("abTestData.json", "\"enable_currency\": \"true\"", "\"enable_currency\": \"false\"");
    }

    /// A folder of the repository, found from the test run's folders or else from this source file's place.
    public static string RepoFolder(string relative, [CallerFilePath] string thisFile = "")
    {
        string found = EngineLoop.FindRepoFolder(relative);
        if (found != null) return found;
        for (DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(thisFile)); dir != null; dir = dir.Parent)
            if (Directory.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
        throw new DirectoryNotFoundException(relative);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("PEGGLE_DATA_PATH", null);
        Environment.SetEnvironmentVariable("PEGGLE_SERVER_ROOT", null);
        foreach (string folder in _folders)
        {
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }

    private void OnLog(string text, string stackTrace, LogType type)
    {
        if (type == LogType.Exception) Exceptions.Add(text + "\n" + stackTrace);
        else if (type == LogType.Error || type == LogType.Assert) Errors.Add(text);
    }

    private string NewTempFolder(string kind)
    {
        string path = Path.Combine(Path.GetTempPath(), "peggle-tests", kind + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        _folders.Add(path);
        return path;
    }
}

/// What the tests that drive the Host share: the game's printed output and the dialogs on screen.
public static class HostSession
{
    // Runs the play with the game's output captured (Game.Boot resets the engine and with it TestWorld's log callback)
    // and returns the exception and error lines that the game wrote.
    public static string[] Play(Action play)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            play();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString().Split('\n').Where(line => line.StartsWith("Exception:") || line.StartsWith("Error:")).ToArray();
    }

    public static GameObject Dialog(string name)
    {
        return Host.ScreenPrinter.Dialogs().Single(go => go.name.Replace("(Clone)", "") == name);
    }

    public static string[] DialogNames()
    {
        return Host.ScreenPrinter.Dialogs().Select(go => go.name.Replace("(Clone)", "")).ToArray();
    }

    /// Clicks through what level000 shows a new player before play: the welcome, Bjorn's and the instruction dialogs
    /// and the first-level tutorial's two steps.
    public static void PassFirstLevelIntro()
    {
        foreach (string button in new[] { "WelcomeDialog/CloseButton", "MasterDialog/OkButton", "InstructionsDialog/OkButton", "SwipeToAimTutorial/NextButton", "TapToFireTutorial/NextButton" })
        {
            Host.Game.Execute("click " + button);
        }
    }
}
