/*
 * When its tk2d UI item is clicked, reloads the scene that was loaded at enable time; the click
 * handler is attached on enable and detached on disable.
 */
using UnityEngine;

public class ResetButton : MonoBehaviour {

    private string currentScene;
    
    void OnEnable()
	{
		GetComponent<tk2dUIItem>().OnClickUIItem += Clicked;
		currentScene = Application.loadedLevelName;
	}

	void Clicked( tk2dUIItem clickedUIItem )
	{
		PDebug.Log ("Clicked the reset button.");
        SharedManagers.levelManager.LoadLevel(currentScene, false);
	}
	
	void OnDisable()
	{
		GetComponent<tk2dUIItem>().OnClickUIItem -= Clicked;
	}
}
