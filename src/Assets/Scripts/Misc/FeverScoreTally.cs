/*
 * Animates the end-of-fever score readout. The total climbs from zero to the running score while a
 * bonus line counts up to the fever points, and an optional minigame line drains its points into
 * the total. Activate puts the fever bonus into _infoList, wires up the minigame line if the
 * minigame manager asks for it, and starts the main tally tween. A second chain
 * (DoNextTallySequence, DoSlideIn, DoPointsDrain, DoPointsDrainComplete) slides each _infoList
 * entry in turn and drains it into _baseScore. iTween finds its callbacks by string name on this
 * gameObject, so every method named in a tween table must keep that name.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FeverScoreTally : MonoBehaviour
{
	/// <summary>
	/// Slide distance before board scaling; see GetSlideDelta.
	/// </summary>
	private const float SlideDelta = 20f;
	/// <summary>
	/// Localization key of the bonus line, and also the stringID of the first _infoList entry.
	/// </summary>
	private const string BonusScoreKey = "FeverScoreTallyBonus";
	private const string minigameTextPrefix = "MINIGAME BONUS ";

	public float slideTime;
	public float pointsDrainTime;
	public float delayTime;
	public float postTallyDelay;
	public float postBonusTallyDelay;

	public tk2dTextMesh textUpper;
	public tk2dTextMesh textLower1;
	public tk2dTextMesh textLower2;

	public tk2dTextMesh textMinigame;

	private tk2dTextMesh _currentText;

	/// <summary>
	/// The total on show. FeverStarUI reads it through displayTotalScore to fill its stars.
	/// </summary>
	private int _displayTotalScore;
	/// <summary>
	/// Bonus shown on textLower1. It grows by the same step as the total and is capped at
	/// feverPoints.
	/// </summary>
	private int _displayBonusScore;
	/// <summary>
	/// Running total that each drained entry adds onto. Zero or below means it is not yet seeded;
	/// see InitializeBaseScore.
	/// </summary>
	private int _baseScore;

	private bool _isMinigameTallyComplete;

	private List<FeverScoreTallyInfo> _infoList = new List<FeverScoreTallyInfo>();
	/// <summary>
	/// Starts at -1 so the first DoNextTallySequence advances to entry 0.
	/// </summary>
	private int _currentInfoIndex = -1;
	/// <summary>
	/// Slide-ins start from this position rather than the target's current one, so every tally line
	/// starts from the same place.
	/// </summary>
	private Vector3 _startPosition = Vector3.zero;

	public int displayTotalScore
	{
		get
		{
			return _displayTotalScore;
		}
	}

	void Start()
	{
		// Reset the position of the score tally to match this parent's position
		Vector3 localPosition = transform.localPosition;
		localPosition.x = 0;
		transform.localPosition = localPosition;

		gameObject.SetActive(false);
	}

	private float GetSlideDelta()
	{
		return SlideDelta * Managers.boardManager.boardScale;
	}

	public void Activate()
	{
		gameObject.SetActive(true);

		// Get the points for the bonus score.
		int bonusScore = Managers.scoreManager.feverPoints;

		// Add the "FEVER BONUS" item at the start of the list.
		_infoList.Add(new FeverScoreTallyInfo(BonusScoreKey, bonusScore));

		bool shouldActivateMinigame = Managers.minigameManager.shouldActivateMinigame;
		textMinigame.gameObject.SetActive(shouldActivateMinigame);
		if (shouldActivateMinigame == true)
		{
			// Both handlers are unsubscribed later: UpdateMinigamePoints in DoMinigamePointsDrain,
			// and DoMinigamePointsDrain in DoMinigamePointsDrainComplete.
			Managers.scoreManager.OnMinigamePointsChanged += UpdateMinigamePoints;
			DoMinigamePointsSlideIn(textMinigame.gameObject);

			Managers.minigameManager.OnMinigameComplete += DoMinigamePointsDrain;
		}
		
		DoScoreTally();
	}

	/// <summary>
	/// Tweens a value from 0 to 1 over pointsDrainTime after delayTime. iTween calls
	/// DoScoreTallyUpdate each frame and DoScoreTallyComplete at the end.
	/// </summary>
	private void DoScoreTally()
	{
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("from", 0f);
		tweenProps.Add("to", 1f);
		tweenProps.Add("time", pointsDrainTime);
		tweenProps.Add("delay", delayTime);
		tweenProps.Add("onupdate", "DoScoreTallyUpdate");
		tweenProps.Add("onupdatetarget", gameObject);
		tweenProps.Add("oncomplete", "DoScoreTallyComplete");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.ValueTo(gameObject, tweenProps);

		Managers.soundManager.PlayFeverScoreTallyStart();
	}

	private void DoScoreTallyUpdate(float newValue)
	{
		ScoreManager scoreManager = Managers.scoreManager;

		int prevScore = _displayTotalScore;
		// The total is the tween fraction times runningTotalScore, truncated. Example: 0.5 of
		// 20000 shows 10000.
		_displayTotalScore = (int)(newValue * (float)scoreManager.runningTotalScore);

		int scoreDelta = _displayTotalScore - prevScore;

		textUpper.text = ScoreUIController.FormatScoreString(_displayTotalScore);
		textUpper.Commit();
		tk2dTextMesh totalText = Managers.objectRegistry.scoreUI.scoreTotal;
		totalText.text = textUpper.text;
		totalText.Commit();

		Managers.objectRegistry.starMeter.SetMeterForValue(_displayTotalScore);

		// The bonus rises by the same per-frame step as the total. Example: with feverPoints 3000,
		// the bonus is capped once the total has risen by 3000.
		_displayBonusScore += scoreDelta;

		int feverPoints = scoreManager.feverPoints;

		_displayBonusScore = Math.Min(_displayBonusScore, feverPoints);

		// This is true on every frame after the cap is reached, so HideBonusScore is scheduled
		// each such frame. Each call only deactivates the same text.
		if (_displayBonusScore >= feverPoints)
		{
			_displayBonusScore = feverPoints;
			// if the bonus score is maxed, conclude the score tally
			// delay so the player can see the total amount of the bonus score granted
			this.InvokeAsync(postBonusTallyDelay, HideBonusScore);
		}
		
		LocalizationManager localizationManager = LocalizationManager.GetInstance();
		
		Dictionary<string, string> replaceTable = new Dictionary<string, string>();
		replaceTable.Add("{SCORE}", ScoreUIController.FormatScoreString(_displayBonusScore));

		// {SCORE} in the localized template is replaced with the formatted bonus.
		textLower1.text = localizationManager.GetLocalizedString(BonusScoreKey, replaceTable);
		textLower1.Commit();
	}

	private void HideBonusScore()
	{
		textLower1.gameObject.SetActive(false);
	}

	private void DoScoreTallyComplete()
	{
		Managers.soundManager.PlayFeverScoreTallyStop();

		HideBonusScore();
		// Hands control back to the fever manager after postTallyDelay.
		this.InvokeAsync(postTallyDelay, Managers.feverManager.OnFeverScoreTallyComplete);
	}
	
	/// <summary>
	/// Takes the fever manager's base score only while _baseScore is zero or below, so amounts
	/// added later by the drain steps are kept.
	/// </summary>
	private void InitializeBaseScore()
	{
		if (_baseScore <= 0)
		{
			_baseScore = Managers.feverManager.baseScore;
		}
	}

	/// <summary>
	/// Slides the current line out, moves to the next entry, and alternates between textLower1 and
	/// textLower2 so the outgoing and incoming lines are separate objects. The first pick is
	/// textLower1, because _currentText starts null. Once the list is used up, nothing slides in,
	/// and the slide-out's CheckEndCondition can finish.
	/// </summary>
	private void DoNextTallySequence()
	{
		if (_currentText != null)
		{
			DoSlideOut(_currentText.gameObject);
		}

		_currentInfoIndex++;
		if (_currentInfoIndex < _infoList.Count)
		{
			_currentText = (_currentText == textLower1) ? textLower2 : textLower1;

			DoSlideIn(_currentText.gameObject);
		}
	}

	/// <summary>
	/// Fills the current entry's text at its full point value (fraction 0) before it moves.
	/// </summary>
	private void DoSlideIn(GameObject target)
	{
		// Single-shot update to set text.
		DoPointsDrainUpdate(0f);

		float slideDelta = GetSlideDelta();

		// Jump the slide in amount to set start position.
		Vector3 pos = _startPosition;
		pos.x -= slideDelta;
		target.transform.localPosition = pos;

		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", slideDelta * Managers.boardManager.boardScale);
		tweenProps.Add("time", slideTime);
		tweenProps.Add("delay", delayTime);
		tweenProps.Add("easetype", iTween.EaseType.easeOutBounce);
		tweenProps.Add("onupdate", "DoSlideInUpdate");
		tweenProps.Add("onupdatetarget", gameObject);
		// When the slide ends, iTween calls DoPointsDrain, so the drain follows the slide.
		tweenProps.Add("oncomplete", "DoPointsDrain");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.MoveBy(target, tweenProps);
	}

	private void DoSlideInUpdate()
	{
		// Single-shot update to match text with slide location.
		DoPointsDrainUpdate(0f);
	}
	
	private void DoPointsDrain()
	{
		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("from", 0f);
		tweenProps.Add("to", 1f);
		tweenProps.Add("time", pointsDrainTime);
		tweenProps.Add("delay", delayTime);
		tweenProps.Add("onupdate", "DoPointsDrainUpdate");
		tweenProps.Add("onupdatetarget", gameObject);
		tweenProps.Add("oncomplete", "DoPointsDrainComplete");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.ValueTo(gameObject, tweenProps);

		Managers.soundManager.PlayFeverScoreTallyStart();
	}

	/// <summary>
	/// The line shows the entry's remaining points as (1 - fraction) of its value. Once _baseScore
	/// is positive, the total shows _baseScore plus the drained part. Example: an entry of 400 at
	/// fraction 0.25 shows 300, and the total shows base+100. With no base, the upper text is
	/// blanked.
	/// </summary>
	private void DoPointsDrainUpdate(float newValue)
	{
		InitializeBaseScore();

		// _currentInfoIndex must be inside _infoList. DoSlideIn runs only after
		// DoNextTallySequence has checked that bound.
		FeverScoreTallyInfo info = _infoList[_currentInfoIndex];

		LocalizationManager localizationManager = LocalizationManager.GetInstance();
		
		Dictionary<string, string> replaceTable = new Dictionary<string, string>();
		int infoPoints = (int)((1f - newValue) * info.points);
		replaceTable.Add("{SCORE}", ScoreUIController.FormatScoreString(infoPoints));

		_currentText.text = localizationManager.GetLocalizedString(info.stringID, replaceTable);

		_currentText.Commit();

		if (_baseScore > 0)
		{
			_displayTotalScore = _baseScore + (int)(newValue * info.points);

			textUpper.text = ScoreUIController.FormatScoreString(_displayTotalScore);
			textUpper.Commit();
			tk2dTextMesh totalText = Managers.objectRegistry.scoreUI.scoreTotal;
			totalText.text = textUpper.text;
			totalText.Commit();

			Managers.objectRegistry.starMeter.SetMeterForValue(_displayTotalScore);
		}
		else
		{
			textUpper.text = string.Empty;
			textUpper.Commit();
		}
	}

	private void DoPointsDrainComplete()
	{
		// Adds the whole entry to _baseScore so the next entry drains from the new total.
		_baseScore += _infoList[_currentInfoIndex].points;

		DoNextTallySequence();
	}

	private void DoSlideOut(GameObject target)
	{
		float slideDelta = GetSlideDelta();

		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", slideDelta);
		tweenProps.Add("time", slideTime);
		tweenProps.Add("delay", delayTime);
		// The end of each slide-out is where the tally checks whether it is finished.
		tweenProps.Add("oncomplete", "CheckEndCondition");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.MoveBy(target, tweenProps);

		Managers.soundManager.PlayFeverScoreTallyStop();
	}

	/// <summary>
	/// Finishes only when no minigame is pending or its drain is done, and every _infoList entry
	/// has been used. Otherwise it waits for a later slide-out to call it again.
	/// </summary>
	private void CheckEndCondition()
	{
		// Don't end the score tally if a minigame was activated and isn't complete.
		if (Managers.minigameManager.shouldActivateMinigame && _isMinigameTallyComplete == false)
		{
			return;
		}

		if (_currentInfoIndex >= _infoList.Count)
		{
			Managers.feverManager.OnFeverScoreTallyComplete();
		}
	}

	private void UpdateMinigamePoints()
	{
		// Shows the live minigame points without FormatScoreString while they still change.
		textMinigame.text = minigameTextPrefix + Managers.scoreManager.minigamePoints;
		textMinigame.Commit();
	}

	private void DoMinigamePointsSlideIn(GameObject target)
	{
		// Single-shot update to set text.
		UpdateMinigamePoints();

		float slideDelta = GetSlideDelta();

		// Jump the slide in amount to set start position.
		Vector3 pos = target.transform.localPosition;
		pos.x -= slideDelta;
		target.transform.localPosition = pos;

		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("x", slideDelta * Managers.boardManager.boardScale);
		tweenProps.Add("time", slideTime);
		tweenProps.Add("delay", delayTime);
		tweenProps.Add("easetype", iTween.EaseType.easeOutBounce);
		iTween.MoveBy(target, tweenProps);
	}
	
	/// <summary>
	/// Runs on the minigame manager's completion event. It stops the live updates, takes the
	/// minigame points back out of the running total to get a base, then tweens them back in.
	/// </summary>
	private void DoMinigamePointsDrain()
	{
		Managers.scoreManager.OnMinigamePointsChanged -= UpdateMinigamePoints;
		// Example: a running total of 12000 with 2000 minigame points gives a base of 10000.
		_baseScore = Managers.scoreManager.runningTotalScore - Managers.scoreManager.minigamePoints;

		Hashtable tweenProps = new Hashtable();

		tweenProps.Add("from", 0f);
		tweenProps.Add("to", 1f);
		tweenProps.Add("time", pointsDrainTime);
		tweenProps.Add("delay", delayTime);
		tweenProps.Add("onupdate", "DoMinigamePointsDrainUpdate");
		tweenProps.Add("onupdatetarget", gameObject);
		tweenProps.Add("oncomplete", "DoMinigamePointsDrainComplete");
		tweenProps.Add("oncompletetarget", gameObject);

		iTween.ValueTo(gameObject, tweenProps);
	}
	
	private void DoMinigamePointsDrainUpdate(float newValue)
	{
		int minigamePoints = Managers.scoreManager.minigamePoints;
		// Shows the remaining minigame points as (1 - fraction) of the total, while the displayed
		// total rises by the drained part.
		int points = (int)((1f - newValue) * minigamePoints);
		
		textMinigame.text = minigameTextPrefix + ScoreUIController.FormatScoreString(points);
		
		textMinigame.Commit();
		
		_displayTotalScore = _baseScore + (int)(newValue * minigamePoints);

		textUpper.text = ScoreUIController.FormatScoreString(_displayTotalScore);
		textUpper.Commit();
		tk2dTextMesh totalText = Managers.objectRegistry.scoreUI.scoreTotal;
		totalText.text = textUpper.text;
		totalText.Commit();
		
		Managers.objectRegistry.starMeter.SetMeterForValue(_displayTotalScore);
	}
	
	private void DoMinigamePointsDrainComplete()
	{
		Managers.minigameManager.OnMinigameComplete -= DoMinigamePointsDrain;

		// If minigamePoints has not changed since the drain began, _baseScore now equals the
		// running total again.
		_baseScore += Managers.scoreManager.minigamePoints;

		// Lets CheckEndCondition, fired by the slide-out below, finish the tally.
		_isMinigameTallyComplete = true;

		DoSlideOut(textMinigame.gameObject);
	}
}

/// <summary>
/// One tally line: a localization key and the points it drains.
/// </summary>
internal struct FeverScoreTallyInfo
{
	public string stringID;
	public int points;

	public FeverScoreTallyInfo(string key, int points)
	{
		stringID = key;
		this.points = points;
	}
}
