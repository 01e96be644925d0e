/*
 * Declares a serializable pairing of a level directory with a stage ID, and an edit-mode
 * screenshot component configured with a first level, an image size, a background option and a
 * list of such pairings. Its static entry points report no pending screenshot and return without
 * acting.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelDirectoryStageIDMapping
{
	public string LevelDirectory;
	public int StageID;
}

[ExecuteInEditMode]
public class ScreenshotUtility : MonoBehaviour
{
    public Object FirstLevel;
    /// <summary>
    /// Screenshot size in pixels, 505 by 900 by default.
    /// </summary>
    public int ScreenshotWidth = 505;
    public int ScreenshotHeight = 900;
    public bool UseWhiteBackground = true;
    public List<LevelDirectoryStageIDMapping> LevelDirectoryToStageMappings = new List<LevelDirectoryStageIDMapping >();
    [HideInInspector]
    public bool IsSingleScreenshot = true;
    
    private static ScreenshotUtility _screenshotUtilityInstance = null;

    private string _firstLevelPath = string.Empty;
    private string _firstLevelName = string.Empty;
    private int _currentLevelIndex = -1;

    private const string _screenshotUtilityObjectName = "_ScreenshotUtility";

    public static bool IsWaitingToTakeScreenshot()
    {
        return false;
    }

    public static void StartTakingScreenshotOfCurrentLevel()
    {
    }

    public static void StartTakeScreenshotsOfLevelFlow()
    {
    }

    public static void TakeScreenshotOfCurrentLevel()
    {
    }
}
