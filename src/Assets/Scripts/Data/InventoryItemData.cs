using System;
using System.Collections.Generic;

public class InventoryItemData : ICloneable
{
	public string category = string.Empty;
	public string type = string.Empty;
	public int count = 0;
	public bool seeded = false;

	/// <summary>The levels (descriptive names) for which the extra seeded amount was given.</summary>
	public List<string> extraSeeded = new List<string>();

	public object Clone()
	{
		InventoryItemData clone = (InventoryItemData)MemberwiseClone();
		clone.extraSeeded = new List<string>(extraSeeded);
		return clone;
	}

	public bool GetExtraSeeded(string levelDescriptiveName)
	{
		return extraSeeded.Contains(levelDescriptiveName);
	}

	public void RecordExtraSeeded(string levelDescriptiveName)
	{
		if (!extraSeeded.Contains(levelDescriptiveName))
		{
			extraSeeded.Add(levelDescriptiveName);
		}
	}

	/// <summary>The same item as attempted locally and as on the server: the larger count, seeded if either was.</summary>
	public static InventoryItemData Merge(InventoryItemData attempted, InventoryItemData onServer)
	{
		InventoryItemData merged = (InventoryItemData)onServer.Clone();
		merged.count = Math.Max(attempted.count, onServer.count);
		merged.seeded = attempted.seeded || onServer.seeded;
		foreach (string level in attempted.extraSeeded)
		{
			merged.RecordExtraSeeded(level);
		}
		return merged;
	}
}
