/*
 * Hooks the attached tk2dUIItem's click so the registry's active shooter fires.
 */
using UnityEngine;

public class FireButton : MonoBehaviour {

	// Use this for initialization
	void Start()
	{
		tk2dUIItem fireButton = GetComponent<tk2dUIItem>();
		fireButton.OnClick += OnClick;
	}
	void OnClick()
	{
		Managers.objectRegistry.activeShooter.Shoot(false, false);
	}
}
