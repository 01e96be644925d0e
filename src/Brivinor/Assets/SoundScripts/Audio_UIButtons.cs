using UnityEngine;

/// <summary>
/// Each public method posts one Wwise event on this object so a UI button can call it on click. The
/// event names must match events in the loaded banks.
/// </summary>
public class Audio_UIButtons : MonoBehaviour
{
		//Attach as component to UIButton
		///Involves the Sound Bank: SFX_UI
	
	/////Generic No function will be attached normally////
	public void PlayUIButtonGeneric()
	{
		AkSoundEngine.PostEvent("Play_UI_Generic", gameObject);	
	}
	/////////////////////////
	//Play button on level select or elsewhere
	public void PlayUIButtonPlay()
	{		
		AkSoundEngine.PostEvent("Play_UI_Play", gameObject);		
	}
	//Replay button for replaying the current level
	public void PlayUIButtonReplay()
	{
		AkSoundEngine.PostEvent("Play_UI_Replay", gameObject);		
	}
	public void PlayUIButtonGiveUp()
	{
		AkSoundEngine.PostEvent("Play_UI_Give_Up", gameObject);		
		// Giving up also stops level loops. That stop is posted with no game object, not on this
		// button.
		AkSoundEngine.PostEvent("Stop_All_Level_Loops", null);		
	}
	//Next button for going to the next level
	public void PlayUIButtonNext()
	{
		AkSoundEngine.PostEvent("Play_UI_Next", gameObject);		
	}
	//Home button for returning to the meta map
	public void PlayUIButtonHome()
	{
		AkSoundEngine.PostEvent("Play_UI_Home", gameObject);		
	}
	//Close Button for backing a menu out
	public void PlayUIButtonClose()
	{
		AkSoundEngine.PostEvent("Play_UI_Close", gameObject);		
	}
	//Buy button for confirming a purchase
	public void PlayUIButtonBuy()
	{
		AkSoundEngine.PostEvent("Play_UI_Buy", gameObject);		
	}
	//Help button
	public void PlayUIButtonHelp()
	{
		AkSoundEngine.PostEvent("Play_UI_Help", gameObject);		
	}
	//Boost button for pre-starting with a boost
	public void PlayUIButtonBoost()
	{
		AkSoundEngine.PostEvent("Play_UI_Boost", gameObject);		
	}
	//Add Ball button for adding a ball on the pause menu
	public void PlayUIButtonAddBalls()
	{
		AkSoundEngine.PostEvent("Play_UI_Add_Balls", gameObject);		
	}
	//Sound when you select a master
	public void PlayUIButtonMasterSelect()
	{
		AkSoundEngine.PostEvent("Play_UI_Master_Select", gameObject);		
	}
	//Unlock Sound
	public void PlayUIButtonUnlock()
	{
		AkSoundEngine.PostEvent("Play_UI_Unlock", gameObject);		
	}
	//Facebook button for opening Facebook
	public void PlayUIButtonFacebook()
	{
		AkSoundEngine.PostEvent("Play_UI_Facebook", gameObject);		
	}
	//Tutorial Next button for opening next post-level shop screen
	public void PlayUIButtonTutorialNext()
	{
		AkSoundEngine.PostEvent("Play_UI_Tutorial_Next", gameObject);		
	}
	//Select a master and click next
	public void PlayUIButtonMasterDialogNext()
	{
		AkSoundEngine.PostEvent("Play_UI_Master_Dialog_Next", gameObject);		
	}
}
