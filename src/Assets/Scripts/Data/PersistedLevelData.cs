using System;

public class PersistedLevelData : ICloneable
{
	public string name = string.Empty;
	public bool locked = true;
	public int maxScore = 0;
	public int maxStars = 0;
	public int livesLost = 0;

	public object Clone()
	{
		return MemberwiseClone();
	}

	/// <summary>Takes the best of both records of the same level.</summary>
	public void Merge(PersistedLevelData other)
	{
		locked = locked && other.locked;
		maxScore = Math.Max(maxScore, other.maxScore);
		maxStars = Math.Max(maxStars, other.maxStars);
		livesLost = Math.Max(livesLost, other.livesLost);
	}
}
