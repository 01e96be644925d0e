using System.Collections.Generic;

/// <summary>
/// Objective of making a number of one style shot (e.g. DropIntoBucket, EggBasket): counts the style shots that
/// StyleShotsManager.OnStyleShot reports. The goal comes from styleShotCount or the game-data tunables; with a
/// goal of 0 the objective is inactive.
/// </summary>
public class StyleShotObjective : LevelObjective
{
    private const string DescriptionStringKey = "ObjectiveDescriptionStyleShots";
    public StyleShotsManager.StyleShot styleShot;
    public int styleShotCount;

    private string _localizedDesc;

    private void Awake()
    {
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? gdtStyleShotCount;
            GameDataTunables.GetLevelStyleShotObjective(Managers.boardManager.levelDescriptiveName, out gdtStyleShotCount);

            if (gdtStyleShotCount.HasValue)
            {
                styleShotCount = gdtStyleShotCount.Value;
            }
        }
    }

    private void Start()
    {
        Managers.styleShotsManager.OnStyleShot += OnStyleShot;

        Dictionary<string, string> dynamicData = new Dictionary<string, string>();
        dynamicData.Add("{COUNT}", GetGoalValue().ToString());
        dynamicData.Add("{STYLESHOT}", Managers.styleShotsManager.GetStyleShotName(styleShot, GetGoalValue() != 1));
        _localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey, dynamicData);
    }

    private void OnStyleShot(StyleShotsManager.StyleShot shot)
    {
        if (shot == styleShot)
        {
            ModifyCurrentValue(1);
        }
    }

    /// <summary>
    /// Whether this level's objective is to make the given style shot.
    /// </summary>
    public bool IsTrackingStyleShot(StyleShotsManager.StyleShot shot)
    {
        return IsActive() && shot == styleShot;
    }

    #region LevelObjective implementation

    public override int GetGoalValue()
    {
        return styleShotCount;
    }

    public override string GetDescription()
    {
        return _localizedDesc;
    }

    public override string GetProgressRemainingText()
    {
        int remaining = GetGoalValue() - GetCurrentValue();

        Dictionary<string, string> dynamicData = new Dictionary<string, string>();
        dynamicData.Add("{COUNT}", remaining.ToString());
        dynamicData.Add("{STYLESHOT}", Managers.styleShotsManager.GetStyleShotName(styleShot, remaining != 1));
        return SharedManagers.localizationManager.GetLocalizedString(remaining == 1 ? "ObjectiveRemainingSingleStyleShots" : "ObjectiveRemainingPluralStyleShots", dynamicData);
    }

    #endregion
}
