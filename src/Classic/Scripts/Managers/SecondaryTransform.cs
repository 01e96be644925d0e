using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A second layout (local position, rotation, scale) of the object it sits on, taken while a mode with its
/// label is on, e.g. the HUD of a boss battle. A mode is on from ActivateSecondaryTransforms until the
/// behaviour that turned it on is destroyed, so objects that wake up later take the layout too.
/// </summary>
public class SecondaryTransform : MonoBehaviour
{
	public enum Label
	{
		BOSS_BATTLE,
	}

	public Label label;
	public Vector3 localPosition;
	public Vector3 localEulerAngles;
	public Vector3 localScale = Vector3.one;

	private static List<SecondaryTransform> _all = new List<SecondaryTransform>();
	private static Dictionary<Label, MonoBehaviour> _activeModes = new Dictionary<Label, MonoBehaviour>();

	public static void Activate(Label label, MonoBehaviour activatedBy)
	{
		_activeModes[label] = activatedBy;
		foreach (SecondaryTransform secondary in _all.ToArray())
		{
			if (secondary != null && secondary.label == label)
			{
				secondary.Apply();
			}
		}
	}

	private void Awake()
	{
		_all.Add(this);

		MonoBehaviour activatedBy;
		if (_activeModes.TryGetValue(label, out activatedBy) && activatedBy != null)
		{
			Apply();
		}
	}

	private void OnDestroy()
	{
		_all.Remove(this);
	}

	private void Apply()
	{
		transform.localPosition = localPosition;
		transform.localRotation = Quaternion.Euler(localEulerAngles);
		transform.localScale = localScale;
	}
}
