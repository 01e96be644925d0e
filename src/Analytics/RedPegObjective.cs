using System.Collections.Generic;

/// <summary>
/// Objective manager for case of level objective is destroying all orange objectives.
/// </summary>
public class RedPegObjective : LevelObjective
{
    private const string DescriptionStringKey = "ObjectiveDescriptionOrangePegs";
    /// <summary>
    /// Spawned on each orange peg when the objective is highlighted.
    /// </summary>
    public UnityEngine.GameObject highlightEffectPrefab;
    private string _localizedDesc;

    private void Awake()
    {
        // Awake may override redPegsCount from tunables before Start builds the description from
        // the goal.
        if (GameDataTunables.IsGameDataTunablesEnabled())
        {
            int? gdtRegPegQuota;
            GameDataTunables.GetLevelRegPegObjective(Managers.boardManager.levelDescriptiveName, out gdtRegPegQuota);

            if (gdtRegPegQuota.HasValue)
            {
                Managers.pegManager.redPegsCount = gdtRegPegQuota.Value;
            }
        }
    }

    private void Start()
    {
        Managers.pegManager.OnPegTouched += OnPegTouched;

        Dictionary<string, string> dynamicData = new Dictionary<string, string>();
        // The count in the description is fixed at Start; later goal changes do not update it.
        dynamicData.Add("{COUNT}", GetGoalValue().ToString());
        _localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey, dynamicData);
    }

    public override void HighlightObjective()
    {
        ShadeLevelForObjectiveHighlight();

		// Highlight each object over an amount of time, starting at the top
		float time = 0;
        // This sorts the shared list in place, highest peg first.
        Managers.pegManager.redPegsAndBricks.Sort(ComparePegsByHeight);
		for (var i = 0; i < Managers.pegManager.redPegsAndBricks.Count; ++i) 
		{
			Peg peg = Managers.pegManager.redPegsAndBricks[i];
			// peg is declared inside the loop, so each delayed callback pulses its own peg.
			this.InvokeAsync(time, () =>
			{
				if (highlightEffectPrefab != null)
				{
					Managers.effectManager.PlayParticleEffect(highlightEffectPrefab, peg.transform.position, 
						null, peg.gameObject.transform);
				}

				peg.SpawnPulse();
			});
			// Start times are spread over highlightLength. With 0.6 and 4 pegs they are 0, 0.15,
			// 0.3 and 0.45.
			time += highlightLength / Managers.pegManager.redPegsAndBricks.Count;
		}
    }

	private static int ComparePegsByHeight(Peg p1, Peg p2)
	{
		// The arguments are swapped for a descending order by y.
		return p2.transform.position.y.CompareTo(p1.transform.position.y);
	} 

    /// <summary>
    /// Used to detect when a peg is touched
    /// </summary>
    /// <param name="peg">
    /// The peg that was touched <see cref="Peg"/>
    /// </param>
    private void OnPegTouched(Peg peg, PhysShape toucher)
    {
        // Only Red pegs count, one per touch event.
        if (peg.type == Peg.Type.Red)
        {
            ModifyCurrentValue(1);
        }
    }
    #region LevelObjective implementation

	/// <summary>
	/// This always returns false, even after ForceActive, so the manager can only take this
	/// objective as the default.
	/// </summary>
	public override bool IsActive()
	{
		// Level will not include them in objective, prefer default objective
		return false;
	}

    /// <summary>
    /// Returns the actual goal value.
    /// If the actualInitialRedPegsCount is not set, simply return the redPegsCount.
    /// This happens if we believe the actualInitialRedPegsCount is the same as redPegsCount.
    /// </summary>
    /// <returns><see cref="int"/></returns>
    public override int GetGoalValue()
    {
        // An actualInitialRedPegsCount of 0 is read as unset, and redPegsCount is used instead.
        return Managers.pegManager.actualInitialRedPegsCount == 0 ? Managers.pegManager.redPegsCount : Managers.pegManager.actualInitialRedPegsCount;
    }

    public override string GetDescription()
    {
        return _localizedDesc;
    }

    public override string GetProgressRemainingText()
    {
        // This can be 0 or negative; both take the plural text.
        int progressRemaining = GetGoalValue() - GetCurrentValue();

        if (progressRemaining == 1)
        {
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingSingleOrangePegs");
        }
        else
        {
            Dictionary<string, string> dynamicData = new Dictionary<string, string>();
            dynamicData.Add("{COUNT}", progressRemaining.ToString());
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingPluralOrangePegs", dynamicData);
        }
    }
    #endregion
}
