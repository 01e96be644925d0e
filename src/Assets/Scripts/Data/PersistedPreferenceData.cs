using System;

public class PersistedPreferenceData : ICloneable
{
	public string key = string.Empty;
	public bool value = false;

	public object Clone()
	{
		return MemberwiseClone();
	}
}
