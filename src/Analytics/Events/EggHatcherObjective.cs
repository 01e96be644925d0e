/*
 * Tracks an egg-hatching goal: AddHatcher registers each hatcher and subscribes to its OnHatched
 * event, so every hatch adds one to the inherited progress counter. The goal is the hatcher count
 * captured when the board starts, so later removals lower the remaining count but not the goal.
 * Dropped hatchers are kept in a second list. The board manager hears only about the first drop of
 * a batch, and RestoreDroppedEggs restores the batch and calls Release on the shot-complete lock
 * for every registered hatcher. Failure means no undropped hatchers remain while progress still
 * differs from the goal.
 */
using System.Collections.Generic;

/// <summary>
/// Objective manager to handle special case of objectivesManager for egg hatcher level
/// </summary>
public class EggHatcherObjective : LevelObjective, DroppableObjective
{
    private const string DescriptionStringKey = "ObjectiveDescriptionEggHatcher";
    public UnityEngine.GameObject highlightEffectPrefab;
    public bool shouldShadeLevelForObjectiveHighlight;

	/// <summary>
	/// Registered hatchers that have not been removed. GetRemainingEggs hands out this same list,
	/// not a copy.
	/// </summary>
	private List<EggHatcher> _hatchers = new List<EggHatcher>();
    /// <summary>
    /// Stays 0 until OnBoardStart fires, so the base IsActive check (goal &gt; 0) fails before
    /// then. For example, with 3 hatchers added before board start the goal is 3 for the whole
    /// level.
    /// </summary>
    private int _hatchersCount;
    /// <summary>
    /// DroppedEgg does not take a hatcher out of _hatchers, so a dropped hatcher is counted in both
    /// lists until RestoreDroppedEggs clears this one.
    /// </summary>
    private List<EggHatcher> _droppedHatchers = new List<EggHatcher>();
    private string _localizedDesc;
    public float highlightGrowthScale = 1.3f;

    void Awake()
    {
        // Don't include these until the board is ready - since the eggs are decremented a frame later
        Managers.boardManager.OnBoardStart += () =>
        {
            _hatchersCount = _hatchers.Count;
        };
    }

    void Start()
    {
        _localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey);
    }

    public override void HighlightObjective()
    {
        if (shouldShadeLevelForObjectiveHighlight)
        {
            ShadeLevelForObjectiveHighlight();
        }
        // Staggers start times so each hatcher starts highlightLength / count after the previous
        // one: with 0.6 and 3 hatchers they start at 0, 0.2 and 0.4 seconds. All sprites of one
        // hatcher share one start time.
        float time = 0;
        for (int i = 0; i < _hatchers.Count; ++i)
        {
            EggHatcher hatcher = _hatchers[i];
            tk2dSprite[] hatcherSprites = hatcher.GetComponentsInChildren<tk2dSprite>();
            for(int j = 0; j < hatcherSprites.Length; j++)
            {
                tk2dSprite sprite = hatcherSprites[j];
                // sprite is declared inside the loop, so each delayed call gets its own sprite.
                // The particle effect needs a prefab, but the scale punch always plays.
                this.InvokeAsync(time, () =>
                {
                    if (highlightEffectPrefab != null)
                    {
                        Managers.effectManager.PlayParticleEffect(highlightEffectPrefab, sprite.transform.position, null, sprite.gameObject.transform);
                    }
                    Managers.effectManager.PunchSpriteScale(sprite, highlightGrowthScale, 0.2f, 0.2f, iTween.EaseType.linear, iTween.EaseType.linear);
                });
            }
            time += highlightLength / _hatchers.Count;
        }
    }

	public void AddHatcher(EggHatcher hatcher)
	{
		_hatchers.Add(hatcher);
		// This subscription is what links hatching to progress.
		hatcher.OnHatched += OnEggHatched;
	}

	public void RemoveHatcher(EggHatcher hatcher)
	{
		_hatchers.Remove(hatcher);
	}

	private void OnEggHatched()
	{
		ModifyCurrentValue(1);
	}

    public void DroppedEgg(EggHatcher hatcher)
    {
        // Captured before the add, so the board manager is told only on the change from zero
        // dropped hatchers to one.
        bool hadNoDroppedEggs = _droppedHatchers.Count == 0;
        _droppedHatchers.Add(hatcher);

        if (hadNoDroppedEggs)
        {
            Managers.boardManager.DroppedEgg();
        }
    }

    public void RestoreDroppedEggs()
    {
        for (int i = 0, end = _droppedHatchers.Count; i < end; i++)
        {
            _droppedHatchers[i].RestoreDroppedEgg();
        }

        _droppedHatchers.Clear();

        // Every registered hatcher's game object is released, not just the ones that were dropped.
        for(int i = 0; i < _hatchers.Count; ++i)
        {
            var hatcher = _hatchers[i];
            Managers.boardManager.shotCompleteLock.Release(hatcher.gameObject);
        }
    }

    #region LevelObjective implementation

    public override int GetGoalValue()
    {
        return _hatchersCount;
    }

    public override string GetDescription()
    {
        return _localizedDesc;
    }

    public override string GetProgressRemainingText()
    {
        // Counts every registered hatcher, including dropped ones. Exactly 1 uses the singular
        // string, and any other count, 0 included, fills {COUNT} in the plural string.
        int remaining = _hatchers.Count;

        if (remaining == 1)
        {
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingSingleEggHatcher");
        }
        else
        {
            Dictionary<string, string> dynamicData = new Dictionary<string, string>();
            dynamicData.Add("{COUNT}", remaining.ToString());
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingPluralEggHatcher", dynamicData);
        } 
    }

    #endregion

    public int GetRemainingHatchersCount()
    {
        // For example, 4 registered with 1 dropped gives 3.
        return _hatchers.Count - _droppedHatchers.Count;
    }

    public List<EggHatcher> GetRemainingEggs()
    {
		return _hatchers;
    }

    private bool AreAllThingsMoving()
    {
        // If any of the things is not moving, return false
        for (int i = 0, end = _hatchers.Count; i < end; i++)
        {
            var thing = _hatchers[i];
            // Returns false at the first hatcher under its movement threshold. An empty list
            // returns true.
            if (thing.IsMotionMovingAverageOverMovementThreshold() == false)
            {
                return false;
            }
        }
        // If we got here, then all of the things are moving
        return true;
    }

    // Used to mark a thing as about to drop if it is shortest thing in the board.
    public UnityEngine.GameObject AreAllThingsAboutToBeDropped()
    {
        // Check if all the things are moving. If they are not, return null.
        if (AreAllThingsMoving() == false)
        {
            return null;
        }

        // Get the shortest thing. If we find a thing below the threshold, return null.
        UnityEngine.GameObject shortestThing = null;
        var floorY = Managers.boardManager.floorY;
        var dropYThreshold = Managers.boardManager.dropYThreshold;

        // Starts at floorY, so only hatchers above the floor can be picked, and the result is the
        // one with the greatest y. For example, with floorY -5 and threshold 0, hatchers at -3 and
        // -1 return the one at -1. A hatcher at 0.5 makes the result null, and so does an empty
        // list.
        var lowestY = floorY;
        for (int i = 0, end = _hatchers.Count; i < end; i++)
        {
            var thing = _hatchers[i];
            var yPosition = thing.transform.position.y;

            if (yPosition > dropYThreshold)
            {
                return null;
            }

            if (yPosition > lowestY)
            {
                lowestY = yPosition;
                shortestThing = thing.gameObject;
            }
        }

        return shortestThing;
    }

    public bool IsEggHatcherObjectiveFailed()
    {
        // For example, with a goal of 3, progress 1, and the two hatchers left both dropped, the
        // remaining count is 0 and the objective has failed.
        return ((GetRemainingHatchersCount() == 0) && (GetCurrentValue() != GetGoalValue()));
    }

    public override bool IsActive()
    {
        // The objective is inactive while the EggBasket style shot is being tracked, even when the
        // goal is positive.
        return base.IsActive() && Managers.styleShotObjective.IsTrackingStyleShot(StyleShotsManager.StyleShot.EggBasket) == false;
    }
}
