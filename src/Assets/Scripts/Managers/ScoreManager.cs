/*
 * Keeps the score for one side, player or boss, and refreshes ScoreUIController after every
 * change. Peg touches build a per-shot score in which every peg touched so far is re-priced at the
 * current per-peg sum, while peg removals settle the ball score and a ReadyToShoot board state
 * resets the per-shot counters. Star and free-ball thresholds come from the inspector, may be
 * overridden by tunables and A/B test variables, and are then forced into ascending order. The
 * running total and multiplier state are saved and restored in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ScoreManager : PeggleSerializableManager, ABTestable
{
	/// <summary>
	/// StarThresholdRoundUpValue and FreeBallThresholdRoundUpValue also serve as the minimum gap
	/// kept between successive thresholds.
	/// </summary>
	private const int MinStarThreshold = 0;
	private const int StarThresholdRoundUpValue = 1000;
	private const int MinFreeBallThreshold = 0;
	private const int FreeBallThresholdRoundUpValue = 1000;
    public int[] multiplierThresholds;
    public int[] freeBallThresholds;
	/// <summary>
	/// Built in InitStarThresholds as five entries: 0, the three star thresholds, and the third one
	/// repeated at the end.
	/// </summary>
	[NonSerialized]
	public int[] starThresholds;
    /// <summary>
    /// Selects the serialized manager type and which score UI Deserialize refreshes.
    /// </summary>
    public bool isPlayerScoreManager = true;
    public int starThreshold1 = 100000;
    public int starThreshold2 = 200000;
    public int starThreshold3 = 300000;
    public int maxMinigamePoints = 10000;
    public bool suppressGameText;
    
    public int PegScoreDefault = 10;
    public int PegScoreDefaultFever = 1000;
    public int PegScoreRed = 100;
    public int PegScorePurple = 500;
    public int PegScorePurpleFever = 10000;
	public float pegScoreFeverBallMultiplier = 0.1f;

	/// <summary>
	/// Starts at 1 and changes only when the count of red pegs cleared lands on an index whose
	/// multiplier threshold is positive.
	/// </summary>
	private int _multiplier = 1;
	private int _multiplierIndex;
	/// <summary>
	/// Index of the next free-ball threshold to award; set to -1 once all have been awarded, and
	/// reset to 0 each time the board is ready to shoot.
	/// </summary>
	private int _freeBallIndex;

    private int _scorePerPeg;
	private int _scoredPegCount;
	private int _ballScore;
	private int _score;
	/// <summary>
	/// Score already credited to the running total for the current shot, equal to the per-peg sum
	/// times the pegs touched, as of the last touch.
	/// </summary>
	private int _accumulatedBallScore;
	private int _accumulatedPegCount;
	private int _ballStylePoints;
	private int _totalStylePoints;
	private int _feverPoints;
    private int _minigamePoints;
	private int _runningTotalScore;
    
    private bool _detailedScoreInfoEnabled;
    private string _detailedScoreInfoPrefix = String.Empty;

    public event Action OnMultiplierChanged;
    public event Action OnMinigamePointsChanged;
    
    public int runningTotalScore { get { return _runningTotalScore; } }
    
    public int scorePerPeg { get { return _scorePerPeg; } }
    public int scoredPegCount { get { return _scoredPegCount; } }
    public int ballScore { get { return _ballScore; } }
    /// <summary>
    /// Setting score overwrites the running total too, so both start from the same value.
    /// </summary>
    public int score { get { return _score; } set { _score = value; _runningTotalScore = value; } }
    public int accumulatedBallScore { get { return _accumulatedBallScore; } }
    public int ballStylePoints { get { return _ballStylePoints; } }
    public int feverPoints { get { return _feverPoints; } }
    public int minigamePoints { get { return _minigamePoints; } }
    
	private Vector3 _scoreTextOffset = new Vector3(0f, 0f, -0.1f);

	public override SerializableManagerType serializableType {
		get { return isPlayerScoreManager ? SerializableManagerType.PlayerScoreManager : SerializableManagerType.BossScoreManager; }
	}

	protected override void Awake()
	{
		base.Awake();
		InitStarThresholds();

		// When tunables are enabled, a level-specific value replaces the first star threshold,
		// index 1, after InitStarThresholds has built the array.
		if (GameDataTunables.IsGameDataTunablesEnabled()) {
			int? levelScoreThreshold;
			GameDataTunables.GetLevelScoreThreshold(Managers.boardManager.levelDescriptiveName, out levelScoreThreshold);
			if (levelScoreThreshold != null && levelScoreThreshold != null) {
				starThresholds[1] = levelScoreThreshold.Value;
			}
		}
		// ApplyABTestVariables indexes into starThresholds, which InitStarThresholds has already
		// built by this point.
		SharedManagers.abTestManager.RegisterTestable(this);
	}

	private void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable(this);
	}

	private void InitStarThresholds()
	{
		// Non-positive inspector values fall back to the defaults, and a threshold below the one
		// before it is lifted 1000 above it; 150000 then 120000 becomes 150000 then 151000, while
		// an equal value is left unchanged.
		if (starThreshold1 <= 0) {
			starThreshold1 = DefaultStarThreshold1;
		}
		if (starThreshold2 <= 0) {
			starThreshold2 = DefaultStarThreshold2;
		} else if (starThreshold2 < starThreshold1) {
			starThreshold2 = starThreshold1 + StarThresholdRoundUpValue;
		}
		if (starThreshold3 <= 0) {
			starThreshold3 = DefaultStarThreshold3;
		} else if (starThreshold3 < starThreshold2) {
			starThreshold3 = starThreshold2 + StarThresholdRoundUpValue;
		}
		starThresholds = new int[] {
			MinStarThreshold,
			starThreshold1,
			starThreshold2,
			starThreshold3,
			starThreshold3
		};
	}
	
	private void OnEnable()
	{
		Managers.pegManager.OnPegTouched += OnPegTouched;
		Managers.pegManager.OnPegRemoved += OnPegRemoved;
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		
		// Forces the total text to refresh even if SetUpdateScoreTotal turned it off.
		Managers.objectRegistry.scoreUI.UpdateUI(true);

        UpdateDetailedScoreInfoPreference();
	}
	
	private void OnDisable()
	{
		Managers.pegManager.OnPegTouched -= OnPegTouched;
		Managers.pegManager.OnPegRemoved -= OnPegRemoved;
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
	}

	
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// The field order must match Deserialize exactly: running total, multiplier, multiplier
		// index, free-ball index, all after the base data.
		writer.Write(_runningTotalScore);
		writer.Write(_multiplier);
		writer.Write(_multiplierIndex);
		writer.Write(_freeBallIndex);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_runningTotalScore = reader.ReadInt32();
		_multiplier = reader.ReadInt32();
		_multiplierIndex = reader.ReadInt32();
		_freeBallIndex = reader.ReadInt32();
		if (isPlayerScoreManager) {
			Managers.objectRegistry.playerScoreUI.UpdateUI(false);
		} else {
			Managers.objectRegistry.bossScoreUI.UpdateUI(false);
		}
	}

	/// <summary>
	/// Counts steps downward from the current multiplier index until it reaches an index with a
	/// positive threshold; indices past the array end count as well. With thresholds {0,0,0,2,0,0}
	/// and index 5 it counts 5 and 4, stops at 3 and returns 2; index 0 returns 0.
	/// </summary>
	public int GetPegCountSinceLastMultiplier()
	{
		int count = 0;
		for (int i = _multiplierIndex; i > 0; i--) {
			if (i < multiplierThresholds.Length && multiplierThresholds[i] > 0) {
				break;
			}
			count += 1;
		}
		return count;
	}

	private void OnPegTouched(Peg peg, PhysShape toucher)
	{
		int pegScore = PegScoreDefault;
		bool isCriticalPeg = false;
		bool isFeverPeg = Managers.feverManager.IsFeverModeActive();
		
		if (!Managers.curatedRandomnessManager.refillPegs) {
			// The multiplier index is the number of red pegs no longer left; this step is skipped
			// while pegs are refilled, so the last multiplier stays in effect.
			_multiplierIndex = Managers.pegManager.actualInitialRedPegsCount - Managers.pegManager.GetNumberOfRedPegsLeft();
			if (_multiplierIndex < multiplierThresholds.Length && multiplierThresholds[_multiplierIndex] > 0) {
				_multiplier = multiplierThresholds[_multiplierIndex];
				if (OnMultiplierChanged != null) {
					OnMultiplierChanged();
				}
			}
		}
		
		// In fever mode, purple pegs score PegScorePurpleFever and all others
		// PegScoreDefaultFever, scaled by pegScoreFeverBallMultiplier when the toucher is a fever
		// ball (10000 becomes 1000 with the defaults); the multiplier is not applied.
		if (isFeverPeg) {
			Ball ball = toucher != null ? toucher.GetUserData() as Ball : null;
			bool isFeverBall = ball != null ? ball.isFeverBall : false;
			if (peg.type == Peg.Type.Purple) {
				pegScore = PegScorePurpleFever;
				isCriticalPeg = true;
			} else {
				pegScore = PegScoreDefaultFever;
			}
			if (isFeverBall) {
				pegScore = (int)((float)pegScore * pegScoreFeverBallMultiplier);
			}
 		} else {
			switch (peg.type)
			{
				case Peg.Type.Red:
					pegScore = PegScoreRed;
					break;
				case Peg.Type.Purple:
					pegScore = PegScorePurple;
					isCriticalPeg = true;
					break;
				default:
					break;
			}
			// Outside fever mode the base score is multiplied, so a red peg at multiplier 3 yields
			// 300.
			pegScore *= _multiplier;
		}
		
		_scorePerPeg += pegScore;
		_accumulatedPegCount += 1;
		
		int prevScore = _runningTotalScore;
		// Adds only the increase over what this shot has already credited, so every peg touched so
		// far is re-priced at the new per-peg sum. For pegs worth 10 then 100, the first adds 10;
		// after the second the per-peg sum is 110, two pegs make 220, and 210 is added.
		_runningTotalScore += _scorePerPeg * _accumulatedPegCount - _accumulatedBallScore;
		_accumulatedBallScore = _scorePerPeg * _accumulatedPegCount;
		
		if (_detailedScoreInfoEnabled) {
			int pegScoreSum = _runningTotalScore - prevScore;
			string pegTypeStr = peg.type + (isFeverPeg ? " Fever" : String.Empty);
			PDebug.Log(_detailedScoreInfoPrefix + "PEG points " + pegScoreSum + ", accumulatedBallScore " + _accumulatedBallScore + ", runningTotalScore " + _runningTotalScore + "\npegType " + pegTypeStr + ", scorePerPeg " + _scorePerPeg + ", pegScore " + pegScore + ", multiplier " + _multiplier + ", accumulatedPegCount " + _accumulatedPegCount);
		}
		
		// Runs after the credit update because it compares _accumulatedBallScore against the
		// thresholds.
		CheckForFreeBall();
		
		ScoreUIController scoreUI = Managers.objectRegistry.scoreUI;
		if (!suppressGameText) {
			scoreUI.ActivateScoreText(pegScore, peg.transform.position + _scoreTextOffset, isCriticalPeg);
		}
		scoreUI.UpdateUI();
	}
	
	private void CheckForFreeBall()
	{
		// Awards at most one free ball per touch even when several thresholds are crossed, leaving
		// the next one for a later touch; fever mode and an exhausted list (-1) skip the check.
		if (!Managers.feverManager.IsFeverModeActive() && _freeBallIndex >= 0 && _accumulatedBallScore >= freeBallThresholds[_freeBallIndex]) {
			int freeBallThreshold = freeBallThresholds[_freeBallIndex];
			Managers.boardManager.GrantFreeBall(true, null, "score_bonus", freeBallThreshold);
			_freeBallIndex += 1;
			if (_freeBallIndex >= freeBallThresholds.Length) {
				_freeBallIndex = -1;
			}
		}
	}
	
	public int GetMultiplier()
	{
		return _multiplier;
	}
	
	internal int GetMultiplierIndex()
	{
		return _multiplierIndex;
	}
	
	internal int[] GetMultiplierThresholds()
	{
		return multiplierThresholds;
	}
    
    private void OnPegRemoved(Peg peg)
    {
		// A removed peg adds the per-peg sum as it stands at removal time to the ball score that
		// the tally shows.
		_ballScore += _scorePerPeg;
		_scoredPegCount += 1;
        Managers.objectRegistry.scoreUI.UpdateUI(false);
    }

	private void OnBoardStateChanged(BoardManager.State currentState)
	{
		switch (currentState)
		{
		// A new shot commits the running total into score and clears every per-shot counter,
		// including the free-ball index, so free balls can be earned again.
		case BoardManager.State.ReadyToShoot:
			{
				_score = _runningTotalScore;
				_ballScore = 0;
				_scorePerPeg = 0;
				_scoredPegCount = 0;
				_accumulatedPegCount = 0;
				_accumulatedBallScore = 0;
				_ballStylePoints = 0;
				_freeBallIndex = 0;
				break;
			}
		}
		Managers.objectRegistry.scoreUI.UpdateUI(false);
	}

	/// <summary>
	/// Same per-shot reset as ReadyToShoot, except that the free-ball index is kept.
	/// </summary>
	public void ResetBallScore()
	{
		_score = _runningTotalScore;
		_ballScore = 0;
		_scorePerPeg = 0;
		_scoredPegCount = 0;
		_accumulatedPegCount = 0;
		_accumulatedBallScore = 0;
		_ballStylePoints = 0;
	}
    
    public void AddStylePoints(int points)
    {
        _ballStylePoints += points;
        _totalStylePoints += points;
        // Style points raise the running total but not score, which catches up at the next
        // ReadyToShoot.
        _runningTotalScore += points;
        Managers.objectRegistry.scoreUI.UpdateUI(false);
        
        if (_detailedScoreInfoEnabled) {
            PDebug.Log(_detailedScoreInfoPrefix + "STYLE points " + points + ", totalStylePoints " + _totalStylePoints + ", runningTotalScore " + _runningTotalScore);
        }
    }
    
    public void AddFeverPoints(int points)
    {
        // Fever points go into score, the ball score and the running total at once; the UI total
        // subtracts the fever sum again.
        _score += points;
        _feverPoints += points;
        _ballScore += points;
        _runningTotalScore += points;
        Managers.objectRegistry.scoreUI.UpdateUI(false);
        
        if (_detailedScoreInfoEnabled) {
            PDebug.Log(_detailedScoreInfoPrefix + "FEVER points " + points + ", totalFeverPoints " + _feverPoints + ", runningTotalScore " + _runningTotalScore);
        }
    }
    
    public void AddMinigamePoints(int points)
    {
		if (_minigamePoints >= maxMinigamePoints) {
			return;
		}
		// Clamps to the room left under maxMinigamePoints: with a cap of 10000 and 9500 already
		// held, 800 adds only 500, and once the cap is reached calls return without raising the
		// event.
		int adjustedPoints = Math.Min(points, maxMinigamePoints - _minigamePoints);
        _minigamePoints += adjustedPoints;
        _runningTotalScore += adjustedPoints;
        Managers.objectRegistry.scoreUI.UpdateUI(false);
        if (OnMinigamePointsChanged != null) {
            OnMinigamePointsChanged();
        }
        
        if (_detailedScoreInfoEnabled) {
            PDebug.Log(_detailedScoreInfoPrefix + "MINIGAME points " + adjustedPoints + ", totalMinigamePoints " + _minigamePoints + ", runningTotalScore " + _runningTotalScore);
        }
    }
 
	private const string ABTestVariableStarThreshold1Absolute = "star_threshold_1_absolute";
	private const string ABTestVariableStarThreshold2Absolute = "star_threshold_2_absolute";
	private const string ABTestVariableStarThreshold3Absolute = "star_threshold_3_absolute";
	private const string ABTestVariableStarThreshold1Multiplier = "star_threshold_1_multiplier";
	private const string ABTestVariableStarThreshold2Multiplier = "star_threshold_2_multiplier";
	private const string ABTestVariableStarThreshold3Multiplier = "star_threshold_3_multiplier";
	private const string ABTestVariableFreeBallThreshold1Absolute = "free_ball_threshold_1_absolute";
	private const string ABTestVariableFreeBallThreshold2Absolute = "free_ball_threshold_2_absolute";
	private const string ABTestVariableFreeBallThreshold3Absolute = "free_ball_threshold_3_absolute";
	private const string ABTestVariableFreeBallThreshold1Multiplier = "free_ball_threshold_1_multiplier";
	private const string ABTestVariableFreeBallThreshold2Multiplier = "free_ball_threshold_2_multiplier";
	private const string ABTestVariableFreeBallThreshold3Multiplier = "free_ball_threshold_3_multiplier";
	private const int DefaultStarThreshold1 = 100000;
	private const int DefaultStarThreshold2 = 200000;
	private const int DefaultStarThreshold3 = 300000;
	private const int MinStarThresholdInitialGap = 1000;

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Absolute and multiplier variables write into starThresholds 1 to 3 and
		// freeBallThresholds 0 to 2; unknown keys are ignored.
		foreach (string key in variables.Keys) {
			string value = variables[key];
			switch (key) {
			case ABTestVariableStarThreshold1Absolute:
				ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[1], MinStarThreshold);
				break;
			case ABTestVariableStarThreshold2Absolute:
				ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[2], MinStarThreshold);
				break;
			case ABTestVariableStarThreshold3Absolute:
				ABTestManager.TryConvertValueAbsolute(value, ref starThresholds[3], MinStarThreshold);
				break;
			case ABTestVariableStarThreshold1Multiplier:
				ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[1], MinStarThreshold, StarThresholdRoundUpValue);
				break;
			case ABTestVariableStarThreshold2Multiplier:
				ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[2], MinStarThreshold, StarThresholdRoundUpValue);
				break;
			case ABTestVariableStarThreshold3Multiplier:
				ABTestManager.TryConvertValueMultiplier(value, ref starThresholds[3], MinStarThreshold, StarThresholdRoundUpValue);
				break;
			case ABTestVariableFreeBallThreshold1Absolute:
				ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[0], MinFreeBallThreshold);
				break;
			case ABTestVariableFreeBallThreshold2Absolute:
        		ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[1], MinFreeBallThreshold);
        		break;
        	case ABTestVariableFreeBallThreshold3Absolute:
        		ABTestManager.TryConvertValueAbsolute(value, ref freeBallThresholds[2], MinFreeBallThreshold);
        		break;
        	case ABTestVariableFreeBallThreshold1Multiplier:
        		ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[0], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
        		break;
        	case ABTestVariableFreeBallThreshold2Multiplier:
        		ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[1], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
        		break;
        	case ABTestVariableFreeBallThreshold3Multiplier:
        		ABTestManager.TryConvertValueMultiplier(value, ref freeBallThresholds[2], MinFreeBallThreshold, FreeBallThresholdRoundUpValue);
        		break;
			default:
				break;
			}
		}
		
		// Because of the way ABTestManager works we can't tell whether a given test has actually overriden the star threshold variables. As such we need to set all the following explicitly.
		starThresholds[0] = MinStarThreshold;
		// Each middle star threshold is raised to at least 1000 above the one before it, and the
		// last entry copies the one before it, so [0, 150000, 120000, 300000, 300000] becomes [0,
		// 150000, 151000, 300000, 300000].
		int starThresholdCount = starThresholds.Length;
		int starThresholdOverallMax = starThresholdCount - 1;
		for (int i = 2; i < starThresholdOverallMax; i++) {
			starThresholds[i] = Math.Max(starThresholds[i], starThresholds[i - 1] + StarThresholdRoundUpValue);
		}
		starThresholds[starThresholdOverallMax] = starThresholds[starThresholdOverallMax - 1];

		int freeBallThresholdCount = freeBallThresholds.Length;
		// Free-ball thresholds are kept ascending and at least 1000 apart, so 5000, 4000, 20000
		// becomes 5000, 6000, 20000.
		for (int i = 1; i < freeBallThresholdCount; i++) {
			freeBallThresholds[i] = Math.Max(freeBallThresholds[i], freeBallThresholds[i - 1] + FreeBallThresholdRoundUpValue);
		}
	}

    public void UpdateDetailedScoreInfoPreference()
    {
        // Reads the debug logging preference; the log prefix names player or boss only while a
        // boss battle is active.
        _detailedScoreInfoEnabled = Preferences.GetPreference("Detailed score info logs");
        if (_detailedScoreInfoEnabled) {
            if (Managers.bossBattleManager.isBossBattleActive) {
                _detailedScoreInfoPrefix = "SCORE INFO" + (isPlayerScoreManager ? "(Player): " : "(Boss): ");
            } else {
                _detailedScoreInfoPrefix = "SCORE INFO: ";
            }
        }
    }
}
