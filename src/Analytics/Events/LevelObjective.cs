/*
 * Base objective holding an integer progress counter that is compared with a goal supplied by
 * subclasses. It counts as satisfied once the counter reaches the goal. ModifyCurrentValue and
 * Deserialize raise OnSatisfiedChanged only when the satisfied state flips, so listeners see
 * transitions rather than every increment. Serialize writes only the counter, as a 32-bit integer
 * that Deserialize reads back.
 */
using System.IO;
using UnityEngine;

public class LevelObjective : UnityEngine.MonoBehaviour
{
    private const string BasicProgressFormat = "{0}/{1}";
    public UnityEngine.GameObject iconPrefab;
    public UnityEngine.GameObject objectiveBannerIconPrefab;
    public UnityEngine.Sprite iconSprite;

    public bool isDefaultObjective;
    public Boost.BoostType recommendedBoostType = Boost.BoostType.RingOfFire;

    public float highlightLength = 0.6f;
    public float highlightShadeStrength = 0.0f;
    public event System.Action OnSatisfiedChanged;

    private int _currentValue;

	private bool _forceActive;

    public bool IsSatisfied()
    {
        // A goal of 0 is satisfied at once with a value of 0.
        return GetCurrentValue() >= GetGoalValue();
    }

    protected void ModifyCurrentValue(int delta)
    {
        // For example, with goal 3 and value 2, adding 1 flips the state and fires the event.
        // Adding 1 again to reach 4 fires nothing.
        bool wasSatisfied = IsSatisfied();

        _currentValue += delta;

        if (OnSatisfiedChanged != null && wasSatisfied != IsSatisfied())
        {
            OnSatisfiedChanged();
        }
    }

    public void ShadeLevelForObjectiveHighlight() 
    {
		// Fades in the shade over half of highlightLength, then fades it out over the other half,
		// 0.3 seconds each at 0.6. The shade is black, with highlightShadeStrength as its alpha.
		Managers.cameraFXManager.ShadeLevel(highlightLength * 0.5f, new Color(0.0f, 0.0f, 0.0f, highlightShadeStrength));

		this.InvokeAsync(highlightLength * 0.5f, () =>
		{
			Managers.cameraFXManager.UnshadeLevel(highlightLength * 0.5f);
		});
	}

    public int GetCurrentValue()
    {
        return _currentValue;
    }

    public virtual int GetGoalValue()
    {
        return 0;
    }

	public virtual bool IsActive()
	{
		return _forceActive || GetGoalValue() > 0;
	}

	public void ForceActive() 
	{
		_forceActive = true;
	}

    public virtual void HighlightObjective()
    {

    }

    #region For Debugging Only

    public void ForceSatisfy()
    {
        // Sets the counter directly, so OnSatisfiedChanged is not raised.
        _currentValue = GetGoalValue();
    }
    #endregion

    public virtual string GetDescription()
    {
        return "Missing description for LevelObjective!";
    }

    public virtual string GetProgressText()
    {
        // For example, 2 of 5 displays "2/5".
        return string.Format(BasicProgressFormat, GetCurrentValue(), GetGoalValue());
    }

    public virtual string GetProgressRemainingText()
    {
        return "Missing progress remaining text for LevelObjective!";
    }

    #region ISerializable implementation

    public virtual void Serialize(BinaryWriter writer)
    {
        writer.Write(_currentValue);
    }

    public virtual void Deserialize(BinaryReader reader)
    {
        bool wasSatisfied = IsSatisfied();

        // ReadInt32 matches the int that Serialize writes with writer.Write.
        _currentValue = reader.ReadInt32();

        if (OnSatisfiedChanged != null && wasSatisfied != IsSatisfied())
        {
            OnSatisfiedChanged();
        }
    }
    #endregion
}
