using System.Collections.Generic;

/// <summary>
/// Objective of clearing the board: hit every peg and brick that can be cleared (indestructible bricks do not count).
/// FeverManager then starts the fever on the last peg rather than on the last orange peg.
/// </summary>
public class ClearBoardObjective : LevelObjective
{
    private const string DescriptionStringKey = "ObjectiveDescriptionClearBoard";

    private int _pegCount;

    private void Awake()
    {
        // The goal is the number of pegs on the board when it starts (before ObjectivesManager checks IsActive).
        Managers.boardManager.OnBoardStart += () =>
        {
            _pegCount = Managers.pegManager.allPegsAndBricks.Count;
        };
    }

    private void Start()
    {
        Managers.pegManager.OnPegTouched += OnPegTouched;
    }

    private void OnPegTouched(Peg peg, PhysShape toucher)
    {
        ModifyCurrentValue(1);
    }

    #region LevelObjective implementation

    public override int GetGoalValue()
    {
        return _pegCount;
    }

    public override string GetDescription()
    {
        return SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey);
    }

    public override string GetProgressRemainingText()
    {
        int remaining = GetGoalValue() - GetCurrentValue();

        if (remaining == 1)
        {
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingSingleClearBoard");
        }
        else
        {
            Dictionary<string, string> dynamicData = new Dictionary<string, string>();
            dynamicData.Add("{COUNT}", remaining.ToString());
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingPluralClearBoard", dynamicData);
        }
    }

    #endregion
}
