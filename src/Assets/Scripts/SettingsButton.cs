/*
 * Opens the board's pause menu when the attached tk2d UI item is pressed.
 */
using UnityEngine;

public class SettingsButton : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		tk2dUIItem button = GetComponent<tk2dUIItem>();
	    button.OnDown += OnDown;
	}
	
	void OnDown() {
		Managers.boardManager.ShowPauseMenuDialog();
	}
}
