using System.Collections.Generic;

/// <summary>
/// Objective of a level with droppable things (gems): knock every thing off the board, below the floor or into
/// the bucket. Things register with AddThing when they wake and leave with RemoveThing when destroyed.
/// </summary>
public class DropTheThingObjective : LevelObjective, DroppableObjective
{
    private const string DescriptionStringKey = "ObjectiveDescriptionDropTheThing";
    public UnityEngine.GameObject bucketEffectPrefab;

    private List<DroppableThing> _things = new List<DroppableThing>();
    private int _thingsCount;
    private string _localizedDesc;

    void Awake()
    {
        // The goal is the number of things on the board when it starts (before ObjectivesManager checks IsActive).
        Managers.boardManager.OnBoardStart += () =>
        {
            _thingsCount = _things.Count;
        };
    }

    void Start()
    {
        _localizedDesc = SharedManagers.localizationManager.GetLocalizedString(DescriptionStringKey);
    }

    public void AddThing(DroppableThing thing)
    {
        _things.Add(thing);
        thing.OnDropped += () => OnThingDropped(thing);
    }

    public void RemoveThing(DroppableThing thing)
    {
        _things.Remove(thing);
    }

    private void OnThingDropped(DroppableThing thing)
    {
        _things.Remove(thing);
        ModifyCurrentValue(1);
    }

    /// <summary>
    /// The things still on the board, not yet dropped.
    /// </summary>
    public int GetRemainingThingsCount()
    {
        return _things.Count;
    }

    public void PlayBucketEffect()
    {
        Bucket bucket = Managers.objectRegistry.bucket;
        Managers.effectManager.PlayParticleEffect(bucketEffectPrefab, bucket.transform.position, null, bucket.transform);
    }

    #region LevelObjective implementation

    public override int GetGoalValue()
    {
        return _thingsCount;
    }

    public override bool IsActive()
    {
        return base.IsActive() && Managers.styleShotObjective.IsTrackingStyleShot(StyleShotsManager.StyleShot.DropIntoBucket) == false;
    }

    public override string GetDescription()
    {
        return _localizedDesc;
    }

    public override string GetProgressRemainingText()
    {
        int remaining = GetGoalValue() - GetCurrentValue();

        if (remaining == 1)
        {
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingSingleDropTheThing");
        }
        else
        {
            Dictionary<string, string> dynamicData = new Dictionary<string, string>();
            dynamicData.Add("{COUNT}", remaining.ToString());
            return SharedManagers.localizationManager.GetLocalizedString("ObjectiveRemainingPluralDropTheThing", dynamicData);
        }
    }

    #endregion

    #region DroppableObjective implementation

    public UnityEngine.GameObject AreAllThingsAboutToBeDropped()
    {
        for (int i = 0, end = _things.Count; i < end; i++)
        {
            if (_things[i].IsMotionMovingAverageOverMovementThreshold() == false)
            {
                return null;
            }
        }

        UnityEngine.GameObject lastThing = null;
        var dropYThreshold = Managers.boardManager.dropYThreshold;
        var highestY = Managers.boardManager.floorY;
        for (int i = 0, end = _things.Count; i < end; i++)
        {
            var thing = _things[i];
            var yPosition = thing.transform.position.y;

            if (yPosition > dropYThreshold)
            {
                return null;
            }

            if (yPosition > highestY)
            {
                highestY = yPosition;
                lastThing = thing.gameObject;
            }
        }

        return lastThing;
    }

    #endregion
}
