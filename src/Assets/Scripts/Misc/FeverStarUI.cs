/*
 * Shows the star rating during fever. Each frame, a filled star sprite is clipped horizontally to
 * show how far the score tally's displayed total has got between one star-meter threshold and the
 * next. When the total passes a threshold, that star is filled, shrunk, then popped back with a
 * sound and an effect. Popping the last sprite in filledStars raises OnMaxStarPop. The star count
 * is the smaller of the sprite count and the star meter's active thresholds.
 */
using System;
using UnityEngine;
using System.Collections;

public class FeverStarUI : MonoBehaviour
{
	public float slideInTime;
	public float starShrinkScale;
	public float starShrinkTime;
	public float starPopTime;
	public tk2dClippedSprite[] filledStars;
	public GameObject starFXPrefab;

	private int _prevStarCount = 0;
	/// <summary>
	/// Starts at 1 because star i fills between thresholds[i] and thresholds[i+1].
	/// </summary>
	private int _currentThresholdIndex = 1;

	private int GetStarCount()
	{
		return Math.Min(filledStars.Length, Managers.objectRegistry.starMeter.activeThresholds);
	}

	void Start()
	{
		gameObject.SetActive(false);
	}

	public void Activate()
	{
		gameObject.SetActive(true);
		
		int starCount = GetStarCount();
		_prevStarCount = starCount;

		// Clears the fill of the first starCount stars; any stars beyond them keep their current
		// clip.
		for (int i = 0; i < starCount; i++)
		{
			filledStars[i].clipTopRight = Vector2.zero;
		}

		Transform trans = gameObject.transform;
		Vector3 localPosition = trans.localPosition;
		localPosition.x = 0;
		gameObject.transform.localPosition = localPosition;
	}

	public event Action OnMaxStarPop;

	private void DoSlideIn()
	{
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", 0f);
		tweenProps.Add("time", slideInTime);
		tweenProps.Add("oncomplete", "DoSlideInComplete");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.MoveTo(gameObject, tweenProps);

		Managers.soundManager.PlayStarSlideIn();
	}

	private void DoSlideInComplete()
	{
		int starCount = GetStarCount();
		for (int i = 0; i < starCount; i++)
		{
			DoShrinkStarAsync(filledStars[i].gameObject, i * starShrinkTime);
		}
	}

	void Update()
	{
		int[] thresholds = Managers.objectRegistry.starMeter.GetThresholds();

		// Stops once either the thresholds or the star sprites run out.
		if (_currentThresholdIndex < thresholds.Length
			&& _currentThresholdIndex - 1 < filledStars.Length)
		{
			int displayTotalScore = Managers.objectRegistry.feverScoreTally.displayTotalScore;

			int prevThreshold = (_currentThresholdIndex > 0 ? thresholds[_currentThresholdIndex - 1] : 0);

			int thresholdForTier = thresholds[_currentThresholdIndex];

			tk2dClippedSprite currentClippedSprite = filledStars[_currentThresholdIndex - 1];

			// At most one threshold is passed per frame, so a jump past several fills them on
			// successive frames.
			if (displayTotalScore >= thresholdForTier)
			{
				currentClippedSprite.clipTopRight = Vector2.one;
				DoShrinkStar(currentClippedSprite.gameObject);
				_currentThresholdIndex++;
			}
			else
			{
				// Example: thresholds 1000 and 3000 with a total of 2000 give a fill of 0.5.
				float fill = ((float)displayTotalScore - prevThreshold) / (thresholdForTier - prevThreshold);
				currentClippedSprite.clipTopRight = new Vector2(fill, 1f);
			}
		}
	}

	private void DoShrinkStar(GameObject star)
	{
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", starShrinkScale);
		tweenProps.Add("y", starShrinkScale);
		tweenProps.Add("time", starShrinkTime);
		tweenProps.Add("easetype", iTween.EaseType.easeInExpo);
		// iTween calls DoPopStar on this gameObject and passes the star through oncompleteparams.
		tweenProps.Add("oncomplete", "DoPopStar");
		tweenProps.Add("oncompletetarget", gameObject);
		tweenProps.Add("oncompleteparams", star);
		
		iTween.ScaleTo(star, tweenProps);
	}

	private void DoShrinkStarAsync(GameObject star, float delay)
	{
		// Callers pass i * starShrinkTime, so the stars shrink one after another.
		this.InvokeAsync(delay, () =>
		{
			DoShrinkStar(star);
		});
	}

	private void DoPopStar(GameObject star)
	{
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", 1f);
		tweenProps.Add("y", 1f);
		tweenProps.Add("time", starShrinkTime);
		tweenProps.Add("easetype", iTween.EaseType.easeOutElastic);
		tweenProps.Add("oncomplete", "DoPopStarComplete");
		tweenProps.Add("oncompletetarget", gameObject);
		tweenProps.Add("oncompleteparams", star);

		iTween.ScaleTo(star, tweenProps);

		Managers.soundManager.PlayStarPopIn();

		GameObject myFXGameObject = (GameObject)Instantiate(starFXPrefab);
		Transform myFXTransform = myFXGameObject.transform;
		myFXTransform.parent = star.transform;
		// The effect is parented to the star with a small z offset, so it moves and scales with
		// the star.
		myFXTransform.localPosition = new Vector3(0f, 0f, 0.1f);
	}

	private void DoPopStarComplete(GameObject star)
	{
		if (OnMaxStarPop != null)
		{
			// Fires only for the last sprite in filledStars, even when fewer stars are active, and
			// only if a listener is attached.
			if (star == filledStars[filledStars.Length - 1].gameObject)
			{
				OnMaxStarPop();
			}
		}
	}
}
