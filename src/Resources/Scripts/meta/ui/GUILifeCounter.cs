using UnityEngine;

/// <summary>
/// Refreshed every frame; at or above max lives it shows FULL instead of the countdown.
/// </summary>
public class GUILifeCounter : MonoBehaviour {

	public UILabel lifeText;
	public UILabel lifeTimer;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// set our current life count
		int lives = LifeManager.instance.GetLifeCount();

        lifeText.text = lives.ToString();

		if(lives < LifeManager.CalculateMaxLives())
		{
			lifeTimer.text = LifeManager.instance.GetTimeUntilNextLifeString();
		}
		else
		{
			lifeTimer.text = "FULL";
		}
	}
}
