using System.Collections;
using System.Collections.Generic;
using System.IO;


/// <summary>
/// Class that manages and tracks level objectives.
/// Objectives are defined by prefabs that go under the Managers object in the editor.
/// This manager deals with the basic logic of tracking, the specification of each objective has own subclass that
/// relies on a subclass of LevelObjective as well
/// </summary>
public class ObjectivesManager : PeggleSerializableManager
{
    private const string PointsDescriptionStringKey = "ObjectiveDescriptionPoints";
    private const float LoopHighlightTime = 4;
    public UnityEngine.GameObject defaultIconPrefab;

    private List<LevelObjective> _objectives;
    public List<LevelObjective> objectives
    {
        get { return _objectives; }
    }

    private int _satisfiedObjectives;
    public event System.Action OnAllObjectivesSatisfied;
    public event System.Action OnObjectivesInitialized;

    private bool _areObjectivesInitialized;
    [System.NonSerialized]
    public bool loopHighlight;
    private bool _firstShot = true;

    public override PeggleSerializableManager.SerializableManagerType serializableType
    {
        get
        {
            return SerializableManagerType.ObjectivesManager;
        }
    }

	private void Start()
	{
		// Objectives are the LevelObjective components on this GameObject, in GetComponents order.
		LevelObjective[] levelObjectives = GetComponents<LevelObjective>();
		_objectives = new List<LevelObjective>(levelObjectives);

        // EggHatcherObjective subscribes in Awake, which Unity runs before this Start for objects
        // loaded together. So its goal count is set before OnBoardStart here calls IsActive.
        Managers.boardManager.OnBoardStart += OnBoardStart;

		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnBoardStateChanged(BoardManager.State currentState)
	{
		if (!loopHighlight && currentState == BoardManager.State.ReadyToShoot) 
		{
			// The first ReadyToShoot is skipped; highlights run from the second one on. When
			// loopHighlight is set, the coroutine does the highlighting instead.
			if (_firstShot) 
			{
				_firstShot = false;
			}
			else
			{
				for (int i = 0, end = _objectives.Count; i < end; i++) 
				{
					LevelObjective obj = _objectives[i];
					obj.HighlightObjective ();
				}
			}
		}
	}

    private void OnBoardStart()
    {
        // NOTE!!! don't check IsSatisfied, since we're just working with boards after a level has just begun.
        // All checks should rely on !IsActive() only.
        List<LevelObjective> activeObjectives = new List<LevelObjective>(_objectives.Count);
        LevelObjective defaultObjective = null;

        for (int i = 0, end = _objectives.Count; i < end; ++i)
        {
            var objective = _objectives[i];

            if (objective.IsActive())
            {
                activeObjectives.Add(objective);
                // Only active objectives are subscribed. Inactive ones are dropped from
                // _objectives below.
                objective.OnSatisfiedChanged += OnObjectiveSatisfiedChanged;
			}
			else if (objective.isDefaultObjective && defaultObjective == null)
			{
				defaultObjective = objective;
			}
        }

        // If nothing has been activated at all, then use the default
        if (activeObjectives.Count <= 0)
        {
            // This needs a default objective among the components when none is active; otherwise
            // defaultObjective is null here.
            activeObjectives.Add(defaultObjective);
            defaultObjective.OnSatisfiedChanged += OnObjectiveSatisfiedChanged;
			// A default objective usually has goal 0, so ForceActive keeps IsActive true for it.
			defaultObjective.ForceActive();
        }

        // From here _objectives holds only the active objectives. Serialization,
        // GetPrimaryObjective and the UI all index this list.
        _objectives = activeObjectives;

        // Add the first objective to track.
        // Supporting multiple levels (ie 3 trackers side by side) would require modifying ObjectivesUIController
        if (_objectives.Count > 0)
        {
            // Only the first objective is shown.
            Managers.objectRegistry.objectivesUI.AddObjective(_objectives[0]);
        }

        // This is set before the event is raised, so handlers can call GetObjective.
        _areObjectivesInitialized = true;

        if (OnObjectivesInitialized != null)
        {
            OnObjectivesInitialized();
        }

		if (loopHighlight) 
		{
			StartCoroutine (LoopHighlightCoroutine ());
		}
    }

	private IEnumerator LoopHighlightCoroutine()
	{
		// This repeats for the coroutine's lifetime. After each highlight it waits at least
		// LoopHighlightTime seconds, then waits for ReadyToShoot again.
		while (true) 
		{
			while (Managers.boardManager.state != BoardManager.State.ReadyToShoot) 
			{
				yield return null;
			}

			int objectivesCount = _objectives.Count;
			for (int i = 0; i < objectivesCount; ++i) 
			{
				_objectives [i].HighlightObjective ();
			}

			yield return new UnityEngine.WaitForSeconds (LoopHighlightTime);
		}
	}

    private void OnObjectiveSatisfiedChanged()
    {
        // The count is rebuilt from scratch, so changes in either direction stay correct.
        _satisfiedObjectives = 0;
        // O(n) since it is a small fixed number of objectives (usually at most 2)
        for (int i = 0, end = _objectives.Count; i < end; ++i)
        {
            var objective = _objectives[i];


            if (objective.IsSatisfied())
            {
                _satisfiedObjectives++;
            }
        }

        // This fires on every change that leaves all objectives satisfied, not only the first.
        if (OnAllObjectivesSatisfied != null && AreAllObjectivesSatisfied())
        {
            OnAllObjectivesSatisfied();
        }
    }

    public bool AreAllObjectivesSatisfied()
    {
        // An empty list counts as all satisfied.
        return (_satisfiedObjectives >= _objectives.Count);
    }

    #region ISerializable implementation

    public override void Serialize(BinaryWriter writer)
    {
        // Serialize the base classes
        base.Serialize(writer);

        // Then serialize our objectives
        for (int i = 0, end = _objectives.Count; i < end; ++i)
        {
            var objective = _objectives[i];
            objective.Serialize(writer);
        }
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        // Then deserialize our objectives
        for (int i = 0, end = _objectives.Count; i < end; ++i)
        {
            var objective = _objectives[i];
            objective.Deserialize(reader);
        }
    }
    #endregion

    /// <summary>
    /// This returns the first objective of type T or a subclass, or null if there is none.
    /// </summary>
    public T GetObjective<T>() where T : LevelObjective
    {
        if (_areObjectivesInitialized == false)
        {
            PDebug.LogWarning("Objectives have not been initialized, but GetObjective was called");
            return null;
        }

        T obj = null;
        for (int i = 0, end = _objectives.Count; i < end; i++)
        {
            obj = _objectives[i] as T;
            if (obj != null)
            {
                break;
            }
        }
        return obj;
    }

    /// <summary>
    /// Used to grab the objective that is highlighted in the objectives banner.
    /// </summary>
    /// <returns></returns>
    public LevelObjective GetPrimaryObjective()
    {
        if (_areObjectivesInitialized == false)
        {
            PDebug.LogWarning("Objectives have not been initialized, but GetPrimaryObjective was called");
            return null;
        }

        // This assumes at least one active objective; an empty list throws.
        return _objectives[0];
    }

    public string GetObjectiveDescriptionForDisplay()
    {
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            return Managers.bossBattleManager.GetObjectiveDescription();
        }

        LevelObjective currentObjective = GetPrimaryObjective();
        // The UnityEngine.Object bool test is false for null and for destroyed objects.
        if (currentObjective)
        {
            return currentObjective.GetDescription();
        }

        return null;
    }

    public string GetObjectiveProgressRemainingText()
    {
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            return null;
        }

        LevelObjective currentObjective = GetPrimaryObjective();
        if (currentObjective)
        {
            return currentObjective.GetProgressRemainingText();
        }

        return null;
    }

    public string GetPointsObjectiveDescription()
    {
        // The points objective is non-existant unless the level defines some stars thresholds.
        // This method is only capable of returning the value for the first star threshold - this is intended.
        int pointsCountForObjective = Managers.scoreManager.starThresholds[1];
        string stringPointsValue = ScoreUIController.FormatScoreString(pointsCountForObjective);

        Dictionary<string, string> dynamicText = new Dictionary<string, string>();
        dynamicText.Add("{COUNT}", stringPointsValue);
        return SharedManagers.localizationManager.GetLocalizedString(PointsDescriptionStringKey, dynamicText);
    }

    public UnityEngine.Sprite GetObjectiveIconForDisplay()
    {
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            return Managers.bossBattleManager.objectiveIconSprite;
        }

        LevelObjective currentObjective = GetPrimaryObjective();

        if (currentObjective)
        {
            return currentObjective.iconSprite;
        }

        return null;
    }

    public UnityEngine.GameObject GetObjectiveBannerIconForDisplay()
    {
        if (Managers.bossBattleManager.isBossBattleActive)
        {
            return Managers.bossBattleManager.objectiveBannerIconPrefab;
        }

        LevelObjective currentObjective = GetPrimaryObjective();

        if (currentObjective)
        {
            return currentObjective.objectiveBannerIconPrefab;
        }

        return null;
    }


    #region Debug Methods
    public void ForceSatisfyAllObjectives()
    {
        int count = _objectives.Count;
        for (int i = 0; i < count; i++)
        {
            _objectives[i].ForceSatisfy();
        }
        // The count is set directly; no OnSatisfiedChanged or OnAllObjectivesSatisfied is raised.
        _satisfiedObjectives = count;
    }
    #endregion
}
