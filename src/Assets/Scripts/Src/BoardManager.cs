/*
 * Runs one level of the peg-shooting game. It tracks the ball count, the board's state machine and
 * the balls in flight, and after each shot it decides whether to flip the coin, crumble the hit
 * pegs, set up the next shot or end the level. Start waits up to three real seconds for A/B test
 * data, applies server and tunable overrides, sends level-start metrics, then runs a chain of
 * steps: intro dialog, master dialogs, remix spinner, instructions, objective banner and board
 * reveal. During play, shotCompleteLock and two polling flags hold back the ShotComplete
 * transition and next-shot setup while other systems hold the lock. FinishLevel runs once per
 * level: it records stats or a lost life and shows the result dialog, and ball count and shots
 * fired go into state snapshots.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SmoothMoves;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Registers itself with the shared A/B test manager in Awake and unregisters in OnDestroy. As a
/// serializable manager, it writes its own fields after the base class data.
/// </summary>
public class BoardManager : PeggleSerializableManager, ABTestable
{		
	/// <summary>
	/// Loss reason strings that FinishLevel passes on to the lose metrics. LoseReasonThreshold is
	/// also OnLevelComplete's default when no reason is given.
	/// </summary>
	public const string LoseReasonSecondaryObjectives = "secondary_objectives";
	public const string LoseReasonThreshold           = "threshold";
	public const string LoseReasonBalls               = "balls";
	public const string LoseReasonEggDropped          = "egg_dropped";
	public const string LoseReasonLostToAI            = "lost_to_ai";
	public const string WinReasonBeatAI               = "tasty rainbow poop";
	public const string LoseReasonTimeBombExploded     = "time_bomb_exploded";
	public const string LoseReasonObjectiveImpossible = "objective_impossible";
	
	/// <summary>
	/// Lower bound passed to the A/B test shot count conversions in ApplyABTestVariables.
	/// </summary>
	private const int MinBallCount = 1;
	public const int TargetFramerate = 60;
	
	/// <summary>
	/// Measured in Time.realtimeSinceStartup, so a zero timeScale (paused or unfocused app) does
	/// not stretch the wait.
	/// </summary>
	private const float WaitForABTestsTimeout = 3.0f;
	
	/// <summary>
	/// Keys matched by ApplyABTestVariables. Any other key in the incoming dictionary is ignored.
	/// </summary>
	private const string ABTestVariableShotCountAbsolute = "shot_count_absolute";
	private const string ABTestVariableShotCountAdditive = "shot_count_additive";
	private const string ABTestVariableShotCountMultiplier = "shot_count_multiplier";
	private const string ABTestVariableBucketEnabledAbsolute = "bucket_enabled";
	private const string ABTestVariableStageRemix1Variant = "stage_remix_1_variant";
	
	private const string UserPropertyMaxLevelPlayed = "max_level_played";
	
	// Multiple losses to the same level in a row that are grouped into one Upsight loss content request
	private const int UpsightMultipleLossThreshold = 5;
	
	// aspect adjusted scales
	private const float TallAspectScale = 0.85f;
	private const float TallAspectOffsetY = 0.00f;
	private const float ShortAspectCameraOffsetY = 0.00f;
	
	private static Vector3 ShortAspectSettingsPosition = new Vector3(-5.85f, 8.8f, -2.0f);
	private static Vector3 ShortAspectObjectivesPosition = new Vector3(-3.537f, 8.8f, -1.0f);
	
	private const string settingsButtonTag = "settings_button";
	private const string objectivesButtonTag = "objectives_display";
	
	/// <summary>
	/// GetLevelNameStringID adds the level's descriptive name to this prefix to build a
	/// localization ID.
	/// </summary>
	private const string _levelNameStringIDPrefix = "LevelName_";
	
	public delegate void StateChangedEvent(State currentState);
	public delegate void ShotFinishedEvent(Ball ball, bool ballInBucket, bool coinFlipShot);
	/// <summary>
	/// Used by AllowLevelToComplete: each listener returns false to hold back level completion.
	/// </summary>
	public delegate bool ConditionalEvent();
	public delegate void BallBurnedEvent(Ball ball);
	public delegate void BallSlideCounterChangedEvent(Ball ball, Peg peg);
	
	public event StateChangedEvent OnStateChanged;
	public event ShotFinishedEvent OnShotFinished;
	public event Action OnBucketFreeBall;
	public event Action OnBoardStart;
	public event Action OnShotSetup;
	/// <summary>
	/// IsLevelCompletionUnlocked polls every subscriber, and all of them must return true before
	/// FinishLevel runs.
	/// </summary>
	public event ConditionalEvent AllowLevelToComplete;
	public event BallBurnedEvent OnBallBurned;
	public event BallSlideCounterChangedEvent OnBallSlideCounterChanged;
	
	public string levelDescriptiveName;
	/// <summary>
	/// Shots left for the level. In boss battles the player and the boss share this count, so the
	/// counter text and the duel split use half of it.
	/// </summary>
	public int ballCount = 0;

    public GameObject ballCounterPrefab;
	public string ballCounterPrefix = "Balls: ";

	public bool showExtendedGuideTrail = false;
	public float ballStuckTimeout = 0.0f;
	public float stuckBallFailsafeTimeout = 15.0f;
	
	public GameObject activateOnWin;
	public GameObject activateOnLoss;
    public GameObject brickPrefab;
	public GameObject postLevelDialogPrefab;
	public GameObject bossBattleResultDialogPrefab;
	public GameObject introDialogPrefab;
	public GameObject replayIntroDialogPrefab;
	public GameObject inLevelPauseMenuDialogPrefab;
	public GameObject lifeBankDialogPrefab;
	public GameObject quitConfirmationDialogPrefab;
	public GameObject objectiveBannerPrefab;
	
	public int pointOfLossAddBalls = 0;
	public float dropYThreshold = 0.0f;

    public bool isBucketEnabled = true;
    /// <summary>
    /// Write-only switch. When true, BallInBucket still grants the free ball but leaves the ball in
    /// play instead of finishing it.
    /// </summary>
    public bool disableBallFinishInBucket
    {
        set
        {
            _disableBallFinishInBucket = value;
        }
    }

	public Vector3 gameTextPosition;
	
	public StageRemixParameters stageRemixParams;
	
	public State state { get { return _state; } }
	
	public float boardScale { get { return _boardScale; } }
	public float floorY { get { return _floorY; } }
	
	public int lastShotSnapshotID { get { return _lastShotSnapshotID; } }
	
	/// <summary>
	/// Both ready states allow a shot, but only ReadyToShoot costs a ball in BallShot.
	/// </summary>
	public bool canShoot
	{
		get { return _state == State.ReadyToShoot || _state == State.ReadyToShootFromSecondaryCannon; }
	}
	
	public override PeggleSerializableManager.SerializableManagerType serializableType
	{
		get { return PeggleSerializableManager.SerializableManagerType.BoardManager; }
	}
	
	/// <summary>
	/// Assigned only inside SetState, which applies the RefillPegs redirect, the LevelFinished
	/// freeze and the lock deferral.
	/// </summary>
	private State _state;
	/// <summary>
	/// Awake sets this to TallAspectScale, and Start applies it to the root's x and y scale.
	/// </summary>
	private float _boardScale = 1.0f;
	
	/// <summary>
	/// Balls currently in play. A shot ends only when this list is empty and _pendingBallCount is
	/// zero.
	/// </summary>
	private List<Ball> _activeBalls = new List<Ball>();
	/// <summary>
	/// BallInBucket sets this to true, then raises OnBucketFreeBall before reading it. A listener
	/// can therefore call SuppressFreeBallText to hide the free-ball text for that catch.
	/// </summary>
	private bool _showFreeBallText = false;
	
	protected int turnsLeftWithMasterPower;
	
	/// <summary>
	/// Reset by every BallShot and set by PreventCoinFlip, so a veto only covers the current shot.
	/// </summary>
	private bool _preventCoinFlip = false;
	
	private float _floorY;
	private float _leftWallX;
	private float _rightWallX;
	
	/// <summary>
	/// Makes FinishLevel run only once, even though several loss and win paths can reach it.
	/// </summary>
	private bool _levelFinished = false;
	
	private bool _needSetupNextShot = false;
	
	/// <summary>
	/// Stays -1 until the first primary-cannon shot or MakeASnapShot records a snapshot ID.
	/// </summary>
	private int _lastShotSnapshotID = -1;
	
	/// <summary>
	/// Counts every shot, including shots that cost no ball. Once it is above zero, quitting or
	/// restarting from the pause menu needs confirmation and costs a life.
	/// </summary>
	private int _shotsFired;
	
	/// <summary>
	/// Balls counted as still to come in this shot. BallFinished adds this to the active count, so
	/// the shot cannot end while it is above zero.
	/// </summary>
	private int _pendingBallCount = 0;
	
	private GameObject _stageRemixPrefab;
	
	/// <summary>
	/// UnpauseLevel restores these fixed values, not whatever time step modifier and timeScale were
	/// in effect before PauseLevel.
	/// </summary>
	private float _originalTimeStepModifier = 1.0f;
	private float _originalTimeScale = 1.0f;
	
	/// <summary>
	/// The outcome stored by FinishLevel after the objective check. The post-level dialogs and
	/// their callbacks read it later.
	/// </summary>
	private bool _cachedLevelOutcome;
	/// <summary>
	/// Read in Start, before this play can record a completion. It decides whether finishing the
	/// level shows and auto-loads the next one.
	/// </summary>
	private bool _hasCompletedLevelBefore;
	
	/// <summary>
	/// Cleared once the A/B wait ends, so data that arrives later no longer changes ball count or
	/// bucket state during play.
	/// </summary>
	private bool _canIntegrateABTests = true;
	
	public bool isFiringAutoBonusShots = false;
	private bool _disableBallFinishInBucket = false;
	
	/// <summary>
	/// While any holder keeps this locked, ShotComplete transitions, the post-shot crumble and
	/// next-shot setup are postponed by polling until it is released.
	/// </summary>
	public ObjectLock shotCompleteLock = new ObjectLock();
	
	/// <summary>
	/// Set when the instructions step is reached on a remix level. From then on, quitting or
	/// restarting needs confirmation even before any shot.
	/// </summary>
	private bool _stageRemixMasterChosen = false;
	
	private bool _initialized = false;
	
	/// <summary>
	/// _timeScaleBeforeFocusLost keeps the timeScale from the moment focus was lost, so regaining
	/// focus restores it.
	/// </summary>
	private bool _appHasFocus = true;
	private float _timeScaleBeforeFocusLost = 0.0f;
	
	public bool IsInitialized() { return _initialized; }
	
	/// <summary>
	/// Opens the pause menu only when the game is not already at zero timeScale, the loaded scene
	/// is not index 0, and fever is in Default or Fevering.
	/// </summary>
	public void OnBackButtonClicked()
	{
		if (Time.timeScale != 0.0f && Application.loadedLevel != 0)
		{
			if (Managers.feverManager.state == FeverManager.State.Default || Managers.feverManager.state == FeverManager.State.Fevering)
			{
				Managers.boardManager.ShowPauseMenuDialog();
			}
		}
	}

	#region Serialized fields

	/// <summary>
	/// Maps server tunable suffixes to setters. LoadLevelSpecificServerVariables calls a setter
	/// only when its key exists.
	/// </summary>
	private Dictionary<string, Action<int>> intVars;

	/// <summary>
	/// The setters write through the Managers registry, not through this instance, so they apply to
	/// whichever board and peg managers are registered there.
	/// </summary>
	public BoardManager()
	{
		intVars = new Dictionary<string, Action<int>> {
			{ "ballCount", newBallCount => {
				Managers.boardManager.ballCount = newBallCount;
			}},
			{ "orangePegs", newOrangePegCount => {
				Managers.pegManager.redPegsCount = newOrangePegCount;
			}},
			{ "greenPegs", newGreenPegCount => {
				Managers.pegManager.greenPegsCount = newGreenPegCount;
			}},
			{ "purplePegs", newPurplePegCount => {
				Managers.pegManager.purplePegsCount = newPurplePegCount;
			}}
		};
	}

	#endregion

	/// <summary>
	/// Acts only on a real change of focus, so a repeated loss notice cannot overwrite the saved
	/// scale with zero. Example: at scale 1, losing focus stores 1 and sets 0, and regaining focus
	/// puts back 1.
	/// </summary>
	private void OnApplicationFocus(bool focusStatus)
	{
		if (_appHasFocus != focusStatus)
		{
			if (!focusStatus)
			{
				_timeScaleBeforeFocusLost = Time.timeScale;
				Time.timeScale = 0.0f;
			}
			else
			{
				Time.timeScale = _timeScaleBeforeFocusLost;
			}
			
			_appHasFocus = focusStatus;
		}
	}
	
	/// <summary>
	/// Example: a descriptive name "Cave" gives "LevelName_Cave", and an empty name gives
	/// "LevelName_unknown".
	/// </summary>
	public string GetLevelNameStringID() 
	{
		string levelNameStringID = _levelNameStringIDPrefix;
		
		if (levelDescriptiveName.Length > 0)
		{
			levelNameStringID += levelDescriptiveName;
		}
		else
		{
			levelNameStringID += "unknown";
		}
		
		return levelNameStringID;
	}
	
	/// <summary>
	/// Goes through SetBallCount, so the result is clamped at zero and the counter text is
	/// refreshed.
	/// </summary>
	public void AlterBallCount(int delta)
	{
		int newBallCount = ballCount + delta;
		SetBallCount(newBallCount);
	}
	
	/// <summary>
	/// Stores the full count but shows half of it in boss battles, using integer division: 7 balls
	/// shows 3. A negative request is stored as 0.
	/// </summary>
	public void SetBallCount(int _ballCount)
	{
		ballCount = _ballCount;
		
		if (ballCount < 0) { ballCount = 0; }
		
		int displayValue = ballCount;
		
		if (Managers.bossBattleManager.isBossBattleActive)
		{
			displayValue /= 2;
		}
		
		tk2dTextMesh counterText = Managers.objectRegistry.ballCounterText;
		counterText.text = ballCounterPrefix + displayValue;
		counterText.Commit();
	}
	
	private void OnDestroy()
	{
		// Balances the RegisterTestable call made in Awake.
		SharedManagers.abTestManager.UnregisterTestable(this);
	}
	
	/// <summary>
	/// Writes the base data, then ballCount and _shotsFired. Deserialize must read them back in
	/// exactly this order.
	/// </summary>
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);	
		
		writer.Write(ballCount);
		writer.Write(_shotsFired);
	}
	
	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		
		int _ballCount = reader.ReadInt32();
		// Routed through SetBallCount so the on-screen counter matches the restored value.
		SetBallCount(_ballCount);
		
		_shotsFired = reader.ReadInt32();
		
		// Clears the lock so that a holder from before the restore cannot keep deferring
		// ShotComplete and next-shot setup.
		shotCompleteLock.Clear();
	}

	public bool IsMasterPowerActive(MasterPowersManager.MasterPowerID masterPowerID)
	{
		return Managers.masterPowersManager.IsActive(masterPowerID);
	}

	public bool IsReaganing()
	{
		return showExtendedGuideTrail;
	}

	/// <summary>
	/// Runs before Start, so the server tunables and the default remix prefab are set before the
	/// A/B wait can replace them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		Application.targetFrameRate = TargetFramerate;
		
		MetricsManager.ResetGameplayFields();
		
		if (stageRemixParams.isStageRemixLevel)
		{
			// Default spin dialog. ApplyABTestVariables can swap in the alternate one while the
			// A/B wait is still open.
			_stageRemixPrefab = stageRemixParams.stageRemixSpinDialogPrefab;
		}
		
		SharedManagers.abTestManager.RegisterTestable(this);
		
		LoadLevelSpecificServerVariables();

		isFiringAutoBonusShots = false;
		
		_boardScale = TallAspectScale;
		
		_initialized = true;
    }

	/// <summary>
	/// Builds keys as scene name, a dash, then the dictionary key. Example: scene "Forest3" queries
	/// "Forest3-ballCount". The -9999 default signals that the tunable is absent, and in that case
	/// no setter runs.
	/// </summary>
	private void LoadLevelSpecificServerVariables()
	{
		string prefix = Application.loadedLevelName + "-";
		int defaultValue = -9999;

		foreach (var variable in intVars)
		{
			string key = prefix + variable.Key;
			int value = ServerTunablesManager.QueryInt(key, defaultValue);
			if (value != defaultValue)
			{
				variable.Value(value);
			}
		} 
	}

	/// <summary>
	/// Sets the UI camera and root transform, caches wall and floor positions, subscribes to peg
	/// events, then starts the A/B wait. The rest of the intro chain runs from that coroutine.
	/// </summary>
	private void Start()
	{
	    var tkUIManager = GetComponent<tk2dUIManager>();
        tkUIManager.UICamera = Camera.main;
		
		Transform rootTransform = Managers.objectRegistry.root.transform;
		rootTransform.localScale = new Vector3(_boardScale, _boardScale, 1.0f);
		rootTransform.position = new Vector3(0.0f, 0.0f, 0.0f);
		                                     
		FindLevelObjects();
		
		Managers.pegManager.OnCrumbleComplete += OnCrumbleComplete;
		Managers.pegManager.OnPegTouched += OnPegTouched;
		Managers.pegManager.OnPegRemoved += OnPegRemoved;
		
		// Only non-final levels of a series advance as soon as all objectives are met, via
		// OnAllObjectivesSatisfiedInNonFinalLevelSeries.
		if (SharedManagers.levelManager.isNonFinalLevelInSeries())
		{
			Managers.objectivesManager.OnAllObjectivesSatisfied += OnAllObjectivesSatisfiedInNonFinalLevelSeries;
		}
		
		_hasCompletedLevelBefore = SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName);
		
		StartCoroutine(WaitForABTestsCoroutine());
		
		SharedManagers.BoardManagerStart();
	}
	
	/// <summary>
	/// telemetry_llp is the level index plus one. When it exceeds telemetry_mlp, the new maximum is
	/// persisted and also sent as the max_level_played user property. telemetry_faw is true when
	/// the level has no stars recorded yet.
	/// </summary>
	private void SetCurrentLevelMetricsData()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;

		MetricsManager.telemetry_llp = SharedManagers.levelManager.GetCurrentLevelIndex() + 1;
		MetricsManager.telemetry_ldn = levelDescriptiveName;
		
		if(MetricsManager.telemetry_llp > MetricsManager.telemetry_mlp)
		{
			MetricsManager.telemetry_mlp = MetricsManager.telemetry_llp;
			pdm.RecordMaxLevelPlayed(MetricsManager.telemetry_mlp);
		}

		MetricsManager.telemetry_sbc = ballCount;
		MetricsManager.telemetry_rid = pdm.IncrementRoundIDAndSave();
		
		MetricsManager.telemetry_mu = Managers.masterPowersManager.currentMasterPower.masterPowerID.ToString();
		
		int existingStars = pdm.GetLevelMaxStars(Application.loadedLevelName);
		MetricsManager.telemetry_faw = existingStars <= 0;

		MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_START", "");
		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "start");

		SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.start");
		SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".start");

		Dictionary<string, string> userAtt = new Dictionary<string, string>();
		userAtt.Add(UserPropertyMaxLevelPlayed, MetricsManager.telemetry_mlp.ToString());
		SwrveComponent.Instance.SDK.UserUpdate(userAtt);
	}
	
	/// <summary>
	/// Shows a waiting text only if A/B data has not arrived yet, then yields once per frame until
	/// data arrives or three real seconds pass. After that it closes A/B updates, refreshes the
	/// counter, sends metrics, raises OnBoardStart, applies the game-data tunables and starts the
	/// intro dialog.
	/// </summary>
	private IEnumerator WaitForABTestsCoroutine()
	{
		GameTextController gameText = null;
		if (!SharedManagers.abTestManager.HasReceivedData())
		{
			gameText = Managers.gameTextManager.ActivateGameTextAsync(0.0f
				, SharedManagers.localizationManager.GetLocalizedString("PegglefyingLevelID")
				, gameTextPosition
				, 10.0f
				, ObjectPoolManager.PoolType.GameText_CoinFlip);
			
			gameText.SetPositionTween(gameTextPosition, gameTextPosition + Vector3.up, 1.0f);
		}
		
		float startTime = Time.realtimeSinceStartup;
		
		while (!SharedManagers.abTestManager.HasReceivedData() 
			&& Time.realtimeSinceStartup - startTime < WaitForABTestsTimeout)
		{
			yield return null;
		}
		
		if (gameText != null)
		{
			gameText.Deactivate();
		}
		
		_canIntegrateABTests = false;
		
		// Re-displays ballCount, which ApplyABTestVariables may have changed without updating the
		// counter.
		SetBallCount(ballCount);

		if (Managers.bossBattleManager.isBossBattleActive)
		{
			// Each side gets half, rounded down. An odd count of 7 gives both player and boss 3.
			Managers.objectRegistry.primaryShooter.SetRemainingBallsForDuel(ballCount / 2, true);
			Managers.objectRegistry.primaryShooter.SetRemainingBallsForDuel(ballCount / 2, false);
		}

		SetCurrentLevelMetricsData();
		
		if (OnBoardStart != null)
		{
			OnBoardStart();
		}

		if (GameDataTunables.IsGameDataTunablesEnabled())
		{
			int? shotCount;
			GameDataTunables.GetLevelShotCount(Managers.boardManager.levelDescriptiveName, out shotCount);
			if (shotCount.HasValue && shotCount.Value > 0)
			{
				if (shotCount != ballCount || !shotCount.HasValue)
				{
					int difference = shotCount.Value - ballCount;

					int step = difference > 0 ? 1 : -1;

					var shooter = Managers.objectRegistry.primaryShooter;

					// Steps one ball at a time so the shooter's remaining count changes along with
					// ballCount. Example: tunable 12 with ballCount 10 gives a difference of 2, so
					// AlterBallCount(+1) and IncrementRemainingBalls run twice.
					while (difference != 0)
					{
						AlterBallCount(step);

						if (step > 0)
						{
							shooter.IncrementRemainingBalls();
						}
						else
						{
							shooter.DecrementRemainingBalls();
						}

						difference -= step;
					}
				}
			}

			bool? bucketEnabled;
			GameDataTunables.IsBucketEnabled(Managers.boardManager.levelDescriptiveName, out bucketEnabled);

			// The bucket is only refreshed when the tunable actually changed its enabled flag.
			bool prevBucketStatus = isBucketEnabled;
			isBucketEnabled = bucketEnabled != null && bucketEnabled != null ? bucketEnabled.Value : isBucketEnabled;

			if (isBucketEnabled != prevBucketStatus)
			{
				Managers.objectRegistry.bucket.UpdateBucketEnabled();
			}
		}
		
		ShowIntroDialog();
	}
	
	/// <summary>
	/// Caches floor and wall coordinates once. IsBetweenWalls and floorY read these cached values.
	/// </summary>
	private void FindLevelObjects()
	{	
		_floorY = Managers.objectRegistry.floor.transform.position.y;
		_leftWallX = Managers.objectRegistry.leftWall.transform.position.x;
		_rightWallX = Managers.objectRegistry.rightWall.transform.position.x;
	}
	
	/// <summary>
	/// Only a shot from ReadyToShoot spends a ball and records the snapshot to return to. Shots
	/// from the secondary cannon state still count in _shotsFired and move to ShotInProgress.
	/// </summary>
	public void BallShot(GameObject ballObject)
	{		
		bool isPrimaryCannon = false;
		
		if (_state == State.ReadyToShoot)
		{
			AlterBallCount(-1);
			
			_lastShotSnapshotID = Managers.serializationManager.GetLastSnapshotID();

			isPrimaryCannon = true;
		}
		
		_shotsFired++;

		SetState(State.ShotInProgress);

		Managers.masterPowersManager.OnBallShot(isPrimaryCannon);		
		_preventCoinFlip = false;

		// Automatic bonus shots are left out of the shots-fired telemetry.
		if (!isFiringAutoBonusShots)
		{
			MetricsManager.telemetry_sf++;
			MetricsManager.telemetry_rbc = ballCount;
		}
	}
	
	/// <summary>
	/// Takes a fresh snapshot and makes it the one lastShotSnapshotID reports, for example after a
	/// point-of-loss resume.
	/// </summary>
	public void MakeASnapShot()
	{
		Managers.serializationManager.GenerateStateSnapshot();
		_lastShotSnapshotID = Managers.serializationManager.GetLastSnapshotID();		
	}
	
	public void AddBall(Ball ball)
	{
		_activeBalls.Add(ball);
		// Resets the ball's last position when it joins the active list.
		ball.ResetLastPosition();
	}
	
	public void RemoveBall(Ball ball)
	{
		_activeBalls.Remove(ball);
	}
	
	public void IncrementPendingBallCount(int amount = 1)
	{
		_pendingBallCount += amount;
	}
	
	public void DecrementPendingBallCount(int amount = 1)
	{
		_pendingBallCount -= amount;
	}
	
	public void PreventCoinFlip()
	{
		_preventCoinFlip = true;
	}
	
	/// <summary>
	/// Raises OnBucketFreeBall before GrantFreeBall reads _showFreeBallText, then finishes the ball
	/// unless disableBallFinishInBucket was set.
	/// </summary>
	public void BallInBucket(Ball ball)
	{		
		_showFreeBallText = true;
		
		if (OnBucketFreeBall != null)
		{
			OnBucketFreeBall();
		}

		var bucket = Managers.objectRegistry.bucket;
		bucket.PunchGlow();
		Managers.soundManager.BallInBucket(ball.gameObject);

		GrantFreeBall(_showFreeBallText, bucket.textPlacement.transform, "bonus_bin", -1);

		if (!_disableBallFinishInBucket)
		{
			BallFinished(ball);
		}
	}

	/// <summary>
	/// The bucket check reads the ball's physics shape before the ball is marked and destroyed. The
	/// end-of-shot logic only runs when no active or pending balls remain.
	/// </summary>
	public void BallFinished(Ball ball)
	{
		bool ballInCannon = Managers.objectRegistry.bucket.ContainsPhysShape(ball.GetPhysShape());
		
		ball.MarkForDestruction();
		Destroy(ball.gameObject);
		
		_activeBalls.Remove(ball);

		int totalCountRemainingBalls = _activeBalls.Count + _pendingBallCount;

		if (totalCountRemainingBalls == 0)
		{
			// A coin flip happens only on a total miss: the ball is not in the bucket, no pegs or
			// armored pegs were touched, fever is off, nothing called PreventCoinFlip, and no boss
			// battle is active.
			bool coinFlipAllowed = !ballInCannon
				&& Managers.pegManager.pegsTouchedThisShot == 0 
				&& !Managers.pegManager.armoredPegTouched 
				&& !Managers.feverManager.IsFeverModeActive();

			if (_preventCoinFlip)
			{
				coinFlipAllowed = false;
			}

			Managers.masterPowersManager.OnShotEnd();

			bool shouldSkipCoinFlip = Managers.bossBattleManager.isBossBattleActive;

			if (coinFlipAllowed && !shouldSkipCoinFlip)
			{
				DoCoinFlip();
			}
			else
			{
                // The non-coin-flip path crumbles hit pegs only once shotCompleteLock is free.
                this.InvokeWhenConditionIsTrue(
                    () => { DoCrumbleBoard(true); },
                    () => { return !shotCompleteLock.IsLocked(); }
				);
			}
			
			// Raised on both paths, after the coin flip or the deferred crumble has been
			// scheduled.
			if (OnShotFinished != null)
			{
				OnShotFinished(ball, ballInCannon, coinFlipAllowed);
			}
		}
	}

	/// <summary>
	/// Both wall positions are inclusive.
	/// </summary>
	public bool IsBetweenWalls(float x)
	{
		return x >= _leftWallX && x <= _rightWallX;
	}

	public void BallBurned(Ball ball)
	{
		if (OnBallBurned != null)
		{
			OnBallBurned(ball);
		}
	}

	public void BallSlideCounterChanged(Ball ball, Peg peg)
	{
		if (OnBallSlideCounterChanged != null)
		{
			OnBallSlideCounterChanged(ball, peg);
		}
	}
	
	/// <summary>
	/// Enters ShotComplete, deferred if the lock is held, and starts the coin spin.
	/// CoinFlipComplete receives the result when the spin finishes.
	/// </summary>
	private void DoCoinFlip()
	{
		SetState(State.ShotComplete);
		
		var coinFlip = Managers.objectRegistry.coinFlip;
		coinFlip.onCompleteCallback = CoinFlipComplete;
		coinFlip.Activate(true);

		Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("TotalMissID"), 
			coinFlip.textPlacement.transform.position, 
			coinFlip.spinTime,
			ObjectPoolManager.PoolType.GameText_TotalMiss);
	}

	/// <summary>
	/// While fever is active it returns without a free ball and without setting up the next shot.
	/// </summary>
	public void CoinFlipComplete(bool outcome)
	{
		if (Managers.feverManager.IsFeverModeActive())
		{
			return;
		}

		if (outcome)
		{
			GrantFreeBall(false, null, "coin_flip", -1);
		}
	
		SetupNextShot();
	}

	/// <summary>
	/// A fake crumble is used only at the end of a shot when a peg refill with fake crumble is
	/// pending and balls remain. Every other case, including a zero ball count, does a real
	/// crumble.
	/// </summary>
	public void DoCrumbleBoard(bool shotComplete)
	{
		if (shotComplete)
		{
			SetState(State.ShotComplete);
		}
		
		var crManager = Managers.curatedRandomnessManager;
		if (shotComplete && crManager.refillPegs && crManager.doFakeCrumble && ballCount > 0)
		{
			Managers.pegManager.FakeCrumbleBoard();
		}
		else
		{
			Managers.pegManager.CrumbleBoard();
		}
	}

	/// <summary>
	/// Acts only in ShotComplete. A won boss battle compares scores, a level not yet won sets up
	/// the next shot, and a won normal level does nothing here.
	/// </summary>
	private void OnCrumbleComplete()
	{
		if (_state == State.ShotComplete)
		{
			bool levelWon = CheckLevelWonCondition();

			if (Managers.bossBattleManager.isBossBattleActive && levelWon)
			{
				Managers.bossBattleManager.CompareScores();
			}
			else if (!levelWon)
			{
				SetupNextShot();
			}
		}
	}

	/// <summary>
	/// Ensures at most one deferred SetupNextShot retry is waiting at any time.
	/// </summary>
	private bool _pollingForNextShot;

	/// <summary>
	/// If the lock is held or a shot is in progress, it schedules one retry and returns. The retry
	/// waits until the lock is free and the state is neither ShotInProgress nor AboutToLose. While
	/// that retry is pending, further calls also return. Otherwise it handles running out of balls,
	/// or enters ReadyToShoot and spawns the ball.
	/// </summary>
	private void SetupNextShot()
	{
		if (shotCompleteLock.IsLocked() || state == State.ShotInProgress)
		{
			if (!_pollingForNextShot)
			{
                this.InvokeWhenConditionIsTrue(
                    () =>
					{
						_pollingForNextShot = false;
						SetupNextShot (); // retry
                    },
					() => 
					{
                        return !shotCompleteLock.IsLocked() &&
							state != State.ShotInProgress &&
							state != State.AboutToLose;
                    }
                );

				_pollingForNextShot = true;
			}
		}

		if (_pollingForNextShot)
		{
			return;
		}
		
		if (Managers.feverManager.IsFeverModeActive())
		{
			return;
		}
		
		if (ballCount <= 0)
		{
			OnOutOfBalls();
			return;
		}
		
		BossBattleManager bossManager = Managers.bossBattleManager;
		
		// SetState may turn this into RefillPegs when a peg refill is pending.
		SetState(State.ReadyToShoot);
		Managers.objectRegistry.primaryShooter.SpawnNextBall();
		Managers.masterPowersManager.OnShotSetup();

        if (bossManager.isBossBattleActive)
		{
			bossManager.SwitchControl(bossManager.isBossControllingShooter);
		}
		
		// Modifies the shooter's ball count remaining
		Managers.objectRegistry.primaryShooter.DecrementRemainingBalls();
		
		// For boss battles, the player and boss alternate shots
		int ballCountToDisplayOver4 = bossManager.isBossBattleActive 
				? Mathf.CeilToInt(ballCount / 2.0f) // Boss battle
				: ballCount; // Normal level
	
		// The threshold is compared with the raw ballCount: 4 in boss battles and 3 otherwise. The
		// text is skipped while the boss controls the shooter.
		int levelLengthToAlertUser = bossManager.isBossBattleActive ? 4 : 3;
		// Check Last Ball Text
		if (ballCount <= levelLengthToAlertUser && !bossManager.isBossControllingShooter)
		{
			float scoreDisplayTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
			float halfDisplayTime = scoreDisplayTime * 0.5f;

			// A displayed value of 1 or less shows the last-ball string. Larger values show the
			// number followed by the balls-left string.
			string lastBallString = ballCountToDisplayOver4 <= 1 
				? SharedManagers.localizationManager.GetLocalizedString("LastBallID")
				: string.Empty + ballCountToDisplayOver4 + " " + SharedManagers.localizationManager.GetLocalizedString("BallsLeftID");
			GameTextController gameText = Managers.gameTextManager.ActivateGameText(lastBallString, 
				gameTextPosition, 
				scoreDisplayTime,
				ObjectPoolManager.PoolType.GameText_LastBall);

			gameText.SetPositionTween(gameTextPosition, gameTextPosition + Vector3.up, 1.0f);
			gameText.SetScaleTween(30, gameText.initialScale, 4);

			// The fade starts halfway through the display time and lasts the remaining half.
			this.InvokeAsync(halfDisplayTime, () => { gameText.SetFadeOut(halfDisplayTime); } );
			
		}
		
		if (OnShotSetup != null)
		{
			OnShotSetup();
		}
	}

	private void OnPegRemoved(Peg peg) 
	{
		if (peg.type == Peg.Type.Purple)
		{
			MetricsManager.telemetry_pph++;
			
			PDebug.Log("telemetry call: player hit a purple peg");
		}
	}
	
	/// <summary>
	/// Enters PostLevelTutorial, then waits until every AllowLevelToComplete listener returns true.
	/// On a win, the reason passed to FinishLevel is null.
	/// </summary>
	public void OnLevelComplete(bool win, string reason = LoseReasonThreshold)
	{
		SetState(State.PostLevelTutorial);
		
		this.InvokeWhenConditionIsTrue(
			() => { FinishLevel(win, win ? null : reason); },
			IsLevelCompletionUnlocked
		);
	}
	
	// Default to true unless a listener returns false
	protected bool IsLevelCompletionUnlocked()
	{
		// Calls every listener on each poll, even after one has returned false, and combines the
		// results with a logical AND.
		if (AllowLevelToComplete != null)
		{
			bool ret = true;
			
			foreach (var del in AllowLevelToComplete.GetInvocationList())
			{
				ret &= (bool)del.DynamicInvoke();
			}

			return ret;
		}
		
		return true;
	}
	
	/// <summary>
	/// Joins the reasons with leading underscores: ("lose", "balls") gives "_lose_balls". The first
	/// reason alone picks the win or lose branch, so at least one reason is required.
	/// </summary>
	private void SendLevelCompleteMetrics(params string[] reasons)
	{
		string reason = String.Empty;
		
		foreach (string r in reasons)
			reason += "_" + r;
		
		PersistedDataManager pdm = PersistedDataManager.instance;

		MetricsManager.telemetry_scr = Managers.scoreManager.runningTotalScore;
		MetricsManager.telemetry_csc = pdm.GetTotalStars();			
		// Star count is capped at 3, no matter how many meter thresholds are active.
		MetricsManager.telemetry_st = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);
			
		MetricsManager.telemetry_lb = LifeManager.instance.GetLifeCount();
		MetricsManager.telemetry_cll = pdm.GetLivesLostOnLevel(Application.loadedLevelName);

		if (reasons[0] == "win")
		{
			MetricsManager.SendPELBERIXCustomEvents("2643", "FEVER", "complete");
			MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "win", "", "", "", true);
			
			MetricsManager.telemetry_eor = "win";
			MetricsManager.SendCopernicusGamePlayData();
			
			SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.win");
			SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".win");

			PDebug.Log("Sending end of round (win) telemetry calls to the Metrics Manager");
		}
		else
		{
			MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_FAIL", reason);
			MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "lose", "", "", "", true);

			MetricsManager.telemetry_eor = "lose";
			MetricsManager.SendCopernicusGamePlayData();

			MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", "", "life", "False");
			
			SwrveComponent.Instance.SDK.NamedEvent("gameplay.level.lose");
			SwrveComponent.Instance.SDK.NamedEvent("gameplay.level." + Application.loadedLevelName + ".lose");
			
			PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");
		}
	}
	
	/// <summary>
	/// Checks only the primary objective. FinishLevel separately checks the secondary objectives on
	/// a win.
	/// </summary>
	private bool CheckLevelWonCondition()
	{
		LevelObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective();
		return primaryObjective.IsSatisfied();
	}

	private void NotifyAndLoadNextLevel()
	{
		if (activateOnWin != null)
		{
			activateOnWin.SetActive(true);
		}

		// The next level is shown and auto-loaded only if this level had never been completed
		// before this play.
		ReturnToMetaMap(!_hasCompletedLevelBefore, !_hasCompletedLevelBefore);
	}

	/// <summary>
	/// Boss battles record at least one star. Completing the level with no next level turns
	/// unlimited lives off. The data is saved at the end.
	/// </summary>
	private void SaveLevelStats()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;

		int levelScore = Managers.playerScoreManager.runningTotalScore;
		int levelStars = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);

		if (Managers.bossBattleManager.isBossBattleActive)
		{
			levelStars = Math.Max(levelStars, 1);  // Special default for boss battle at least 1 star
		}

		pdm.RecordLevelData(Application.loadedLevelName, levelScore, levelStars);

		// If the player beat the level, unlock the next level.
		string nextLevelName = SharedManagers.levelManager.GetNextLevelSceneName();
		
		if (nextLevelName != null)
		{
			pdm.UnlockLevel(nextLevelName);
		}
		else
		{
			pdm.SetUnlimitedLivesActive(false);
		}

		pdm.Save();
	}

	/// <summary>
	/// For a level inside a series, the current level reported to the map is the first level of
	/// that series. Loading is deferred through InvokeAsync with zero delay.
	/// </summary>
	public void ReturnToMetaMap(bool showNextLevel = false, bool autoloadNextLevel = false)
	{
		string nextLevel = null;
		string currentLevel = null;

		if (showNextLevel)
		{
			nextLevel = SharedManagers.levelManager.GetNextLevelSceneName();

			if (nextLevel != null)
			{				
				if (SharedManagers.levelManager.isLevelInSeries())
				{
					currentLevel = SharedManagers.levelManager.GetFirstLevelInSeries(Application.loadedLevelName);
				}
				else
				{
					currentLevel = Application.loadedLevelName;
				}
			}
			else
			{
				PDebug.LogWarning("This is the last level; next level will not be loaded.");
			}
		}
		
		PersistedDataManager.instance.ClearBossBattleCurrentSeriesIndex();

		this.InvokeAsync(0.0f, () =>
		{
			MetaMapManager.LoadMetaMap(nextLevel, currentLevel, autoloadNextLevel);
		});
	}
	
	protected void LoadNextLevel()
	{		
		SharedManagers.levelManager.LoadNextLevel();
	}

	/// <summary>
	/// alreadyReloading blocks a second reload request. ReloadLevel is invoked by name, so renaming
	/// that method breaks this call.
	/// </summary>
	public void NotifyAndReloadLevel()
	{
		if (alreadyReloading)
		    return;
		
		PersistedDataManager.instance.ClearBossBattleCurrentSeriesIndex();
		
		alreadyReloading = true;
		
		if (activateOnLoss != null)
		{
			activateOnLoss.SetActive(true);
		}
		
		Invoke("ReloadLevel", 0.0f);
	}
	
	/// <summary>
	/// A series restarts from its first level, not from the level that was lost.
	/// </summary>
	protected void ReloadLevel()
	{
		if (SharedManagers.levelManager.isLevelInSeries())
		{
			SharedManagers.levelManager.LoadFirstLevelInSeries();
		}
		else
		{
			SharedManagers.levelManager.LoadLevel(Application.loadedLevelName, false);
		}
		
		Managers.soundManager.ReloadingLevel();
	}
	
	/// <summary>
	/// Starts false and is set once by NotifyAndReloadLevel. Nothing here clears it again.
	/// </summary>
	private bool alreadyReloading = new bool();
	
	/// <summary>
	/// A green peg activates the current master power. A regular peg only matters while
	/// BLUE_YOURSELF is active, a toucher is given, and that power is not already exploding nearby
	/// pegs.
	/// </summary>
	private void OnPegTouched(Peg peg, PhysShape toucher)
	{
		switch(peg.type)
		{
			case Peg.Type.Green:
			{
				ActivateMasterPower(peg, toucher);
			
				MetricsManager.telemetry_gph++;
			} break;
			
			case Peg.Type.Default:
			{
				if (Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BLUE_YOURSELF)
				    && toucher != null)
				{
					BlueYourself blueYourself = (BlueYourself)Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BLUE_YOURSELF);
				
					if (!blueYourself.explodingNearbyPegs)
					{
						blueYourself.OnBluePegHit(peg);
					}
				}
			} break;
		}
	}
	
	public void ActivateMasterPower(Peg activatingPeg, PhysShape activatingCollider)
	{
		Managers.masterPowersManager.ActivateCurrentPower(activatingPeg, activatingCollider);
	}
	
	/// <summary>
	/// Boss battles grant nothing. Otherwise the ball count and the shooter's remaining count both
	/// go up by one. The text appears at textParent, or at gameTextPosition when textParent is
	/// null, and follows the parent. bonusType only selects the telemetry counter, and an unknown
	/// type updates no counter.
	/// </summary>
	public void GrantFreeBall(bool showText, Transform textParent, string bonusType, int freeBallThresholdPassed)
	{		
		if (Managers.bossBattleManager.isBossBattleActive)
		{
			return;
		}
		
		AlterBallCount(1);
		
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		shooter.IncrementRemainingBalls();
		
		Managers.soundManager.PlayExtraBall();

		if (showText)
		{
			if (!Managers.scoreManager.suppressGameText)
			{
				Vector3 textPosition = textParent != null 
					? textParent.position
					: gameTextPosition;
		
				Vector3 textEndPosition = new Vector3(textPosition.x, textPosition.y + 1, textPosition.z);

				float scoreDisplayTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
				float halfDisplayTime = scoreDisplayTime * 0.5f;

				GameTextController gameText = Managers.gameTextManager.ActivateGameText(SharedManagers.localizationManager.GetLocalizedString("FreeBallText"), 
					textPosition, 
					scoreDisplayTime,
					ObjectPoolManager.PoolType.GameText_FreeBall);
		
				gameText.SetPositionTween(textPosition, textEndPosition, 1.0f);
	
	            this.InvokeAsync(halfDisplayTime, () => { gameText.SetFadeOut(halfDisplayTime); } );

				if (textParent != null)
				{
					gameText.followTransform = textParent;
				}
			}
			
			shooter.ShowFreeBallText(freeBallThresholdPassed);
		}
		
		switch(bonusType)
		{
			case "coin_flip":
			{
				MetricsManager.telemetry_cfw++;
				PDebug.Log("telemetry call: player got a free ball from the coin flip");
			} break;
			
			case "score_bonus":
			{
				MetricsManager.telemetry_fbp++;
				PDebug.Log("telemetry call: player got a free ball from the point bonus");
			} break;
			
			case "bonus_bin":
			{
				MetricsManager.telemetry_fbb++;
				PDebug.Log("telemetry call: player got a free ball from the bonus bin");
			} break;
		}
	}
	
	/// <summary>
	/// With exactly one ball it returns that ball without measuring. Otherwise it compares squared
	/// 2D distances, which gives the same order as true distances, and returns null when no balls
	/// are active.
	/// </summary>
	public Ball GetClosestBallToPoint(Vector3 point)
	{
		int countActiveBalls = _activeBalls.Count;
		
		if (countActiveBalls == 1)
		{
			return _activeBalls[0];
		}
		
		Ball closestBall = null;
		float minDist = float.MaxValue;
		
		for (int i=0; i<countActiveBalls; i++)
		{
			Ball ball = _activeBalls[i];

			float dist = ball.transform.position.Get2DDistanceSquared(point);
			if (dist < minDist)
			{
				closestBall = ball;
				minDist = dist;
			}
		}
		
		return closestBall;
	}
	
	/// <summary>
	/// ReadyToShoot is redirected to RefillPegs while a refill is pending, unless the state is
	/// already RefillPegs. That exception is what lets PegRefillComplete finally reach
	/// ReadyToShoot.
	/// </summary>
	public void SetState(State newState)
	{
		if (newState == State.ReadyToShoot 
		    && _state != State.RefillPegs
		    && Managers.curatedRandomnessManager.refillPegs)
		{
			newState = State.RefillPegs;
		}

		// Eat state updates after level has completed
		if (_state == State.LevelFinished)
		{
			return;
		}
		
		if (newState != _state)
		{
			// A ShotComplete request made while the lock is held starts one polling retry and
			// returns without changing state. The retry requests ShotComplete again when the lock
			// frees.
			if (newState == State.ShotComplete && shotCompleteLock.IsLocked())
			{
				if (!_pollingForShotCompleteLock)
				{
                    _shotCompletePollingCoroutine = this.InvokeWhenConditionIsTrue(
                        () =>
						{
							_pollingForShotCompleteLock = false;
							SetState(State.ShotComplete); // retry
						},
						() => 
						{
							return !shotCompleteLock.IsLocked();
						}
					);

					_pollingForShotCompleteLock = true;
				}

				return;
			}
			
			PDebug.Log ("----- STATE TRANSITION: " + _state + " TO " + newState);
			
			State prevState = _state;
			_state = newState;
			
			switch (_state)
			{
				// Entering AboutToLose tears down the physics world and removes all balls, so
				// nothing keeps moving behind the point-of-loss dialog.
				case State.AboutToLose:
				{
					Managers.physLibManager.TeardownWorld(false);
					DestroyActiveBalls();
				} 
				
				break;
				default: break;
			}

			if (OnStateChanged != null)
			{
				OnStateChanged(_state);
			}
			
			// Reaching ReadyToShoot cancels any pending ShotComplete retry, so a stale retry
			// cannot push the board back to ShotComplete. It then snapshots the state for the
			// coming shot.
			if (_state == State.ReadyToShoot)
			{
				if (_pollingForShotCompleteLock && _shotCompletePollingCoroutine != null)
				{
					StopCoroutine(_shotCompletePollingCoroutine);
				}
				
				_pollingForShotCompleteLock = false;
				_shotCompletePollingCoroutine = null;

				Managers.serializationManager.GenerateStateSnapshot();
			}
		}
	}
	
	/// <summary>
	/// Destroys each ball's GameObject and empties the list. Unlike BallFinished, it sends no
	/// end-of-shot logic or events.
	/// </summary>
	public void DestroyActiveBalls()
	{
		int countActiveBalls = _activeBalls.Count;
		
		for (int i=0; i<countActiveBalls; i++)
		{
			Destroy(_activeBalls[i].gameObject);
		}
		
		_activeBalls.Clear();
	}
	
	/// <summary>
	/// Returns the live list, not a copy, so callers see later changes to it.
	/// </summary>
	public List<Ball> GetBallList()
	{
		return _activeBalls;
	}
	
	public void SuppressFreeBallText()
	{
		_showFreeBallText = false;
	}
	
	private IEnumerator _shotCompletePollingCoroutine;
	private bool _pollingForShotCompleteLock;
	
	public bool IsLevelFinished()
	{
		return _levelFinished;
	}

	/// <summary>
	/// A win that is not a boss battle also requires every objective. If that fails, it becomes a
	/// loss with the secondary_objectives reason. A loss costs a life only when the level has no
	/// recorded score above zero. After the last level, end-of-game master dialogs come before the
	/// result dialog unless all content is complete.
	/// </summary>
	public void FinishLevel(bool outcome, string reason)
	{
		if (_levelFinished)
		{
			return;
		}

		_levelFinished = true;
		
		if (outcome)
		{
			if (!Managers.bossBattleManager.isBossBattleActive)
			{
				outcome &= Managers.objectivesManager.AreAllObjectivesSatisfied();
			}
		
			if (outcome)
			{
				SaveLevelStats();
				SendLevelCompleteMetrics("win");
			}
			else
			{
				reason = LoseReasonSecondaryObjectives;
			}
		}

		PersistedDataManager pdm = PersistedDataManager.instance;

		if (outcome == false)
		{
			SendLevelCompleteMetrics("lose", reason);

			if (PersistedDataManager.instance.GetLevelMaxScore(Application.loadedLevelName) <= 0)
			{
				// level does not have an existing score, decrement lives left
				pdm.RecordLostLife(Application.loadedLevelName);
				LifeManager.instance.DecrementLifeCount();
			}
		}

		_cachedLevelOutcome = outcome;
		
		SetState(State.LevelFinished);
		
		pdm.ClearBossBattleCurrentSeriesIndex();

		var levelManager = SharedManagers.levelManager;
		if (outcome == true && levelManager.HasCompletedLastLevel() && !pdm.HasCompletedAllAvailableContent())
		{
			Managers.masterDialogManager.ShowMasterDialogList(levelManager.endOfGameDialogList
				, ShowPostLevelDialog);
		}
		else
		{
			ShowPostLevelDialog();
		}
	}
	
	/// <summary>
	/// Setting the parent keeps the world position and changes the local values. Restoring them
	/// afterwards places the prefab's own local position and scale relative to levelObjects.
	/// </summary>
	private GameObject SpawnDialog(GameObject prefab)
	{
		GameObject go = (GameObject)Instantiate(prefab);
		
		Vector3 localPos = go.transform.localPosition;
		Vector3 localScale = go.transform.localScale;
		
		go.transform.parent = Managers.objectRegistry.levelObjects.transform;
		
		go.transform.localPosition = localPos;
		go.transform.localScale = localScale;
		
		return go;
	}
	
	/// <summary>
	/// Pauses first, then gives the menu its resume, restart and quit callbacks.
	/// </summary>
	public void ShowPauseMenuDialog()
	{
		PauseLevel();
		
		GameObject go = DialogManager.SpawnDialog(inLevelPauseMenuDialogPrefab);

		GUIInLevelPauseMenuDialog inLevelPauseMenuDialog = go.GetComponent<GUIInLevelPauseMenuDialog>();
		inLevelPauseMenuDialog.Activate(UnpauseLevel, ShowRestartConfirmationDialog, ShowQuitConfirmationDialog);

		MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "pause");
		PDebug.Log("The player paused the level and now sees the pause menu");
	}

	/// <summary>
	/// Does nothing when already paused, so a second call does not hide the fever camera or send
	/// the pause sound twice.
	/// </summary>
	private void PauseLevel()
	{
		if (Time.timeScale > 0.0f)
		{
			Managers.physLibManager.ApplyTimeStepModifier(0.0f);
			Time.timeScale = 0.0f;

			Managers.objectRegistry.feverUICamera.gameObject.SetActive(false); 
			Managers.soundManager.LevelPaused();
		}
	}
	
	private void UnpauseLevel()
	{
		Managers.physLibManager.ApplyTimeStepModifier(_originalTimeStepModifier);
		Time.timeScale = _originalTimeScale;

		Managers.objectRegistry.feverUICamera.gameObject.SetActive(true);
		Managers.soundManager.LevelUnpaused();
	}	
	
	/// <summary>
	/// Quitting is free only before any shot, and before a remix master is chosen. Otherwise a
	/// confirmation dialog offers OnQuitConfirmation, which costs a life. Boosts are deactivated
	/// when quitting from ReadyToShoot.
	/// </summary>
	private void ShowQuitConfirmationDialog()
	{
		if (_shotsFired > 0 ||
			(stageRemixParams.isStageRemixLevel && _stageRemixMasterChosen))
		{
			GameObject go = DialogManager.SpawnDialog(quitConfirmationDialogPrefab);
			
			GUIQuitConfirmationDialog quitConfirmationDialog = go.GetComponent<GUIQuitConfirmationDialog>();
			quitConfirmationDialog.Activate(false, UnpauseLevel, OnQuitConfirmation);
			
			MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "confirm_quit_to_map");
			
			PDebug.Log("The player paused the level after taking a shot and needs to confirm quitting to the map and losing a life");
		}
		else
		{
			if (state == State.ReadyToShoot)
			{
				SharedManagers.boostManager.DeactivateAllBoosts();
			}
			
			UnpauseLevel();
			ReturnToMetaMap(false);
			
			MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "quit");
			PDebug.Log("The player quit to the map menu before taking a shot");
		}
	}
	
	/// <summary>
	/// Always records a lost life and lowers the life count, then sends quit metrics and returns to
	/// the map.
	/// </summary>
	private void OnQuitConfirmation()
	{
		PersistedDataManager pdm = PersistedDataManager.instance;

		if (state == State.ReadyToShoot)
		{
			SharedManagers.boostManager.DeactivateAllBoosts();
		}
		
		pdm.RecordLostLife(Application.loadedLevelName);
		
		LifeManager.instance.DecrementLifeCount();
		
		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "quit", "", "", "", true);
		
		MetricsManager.telemetry_eor = "quit";
		MetricsManager.SendCopernicusGamePlayData();
		
		MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", "", "life", "False");
		
		PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");
		
		UnpauseLevel();
		ReturnToMetaMap(false);
		
		MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "quit");
		PDebug.Log("The player quit to the map from the pause menu after taking a shot and confirmed losing life");
	}
	
	/// <summary>
	/// Mirrors the quit rules, but the confirmation dialog is activated in its restart mode and a
	/// free restart reloads the level.
	/// </summary>
	private void ShowRestartConfirmationDialog()
	{
		if (_shotsFired > 0 ||
			(stageRemixParams.isStageRemixLevel && _stageRemixMasterChosen))
		{
			GameObject go = DialogManager.SpawnDialog(quitConfirmationDialogPrefab);
	
			GUIQuitConfirmationDialog quitConfirmationDialog = go.GetComponent<GUIQuitConfirmationDialog>();
			quitConfirmationDialog.Activate(true, UnpauseLevel, OnRestartConfirmation);
	
			MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "confirm_restart");
			
			PDebug.Log("The player paused the level after taking a shot and needs to confirm losing a life");
		}
		else
		{
			if (state == State.ReadyToShoot)
			{
				SharedManagers.boostManager.DeactivateAllBoosts();
			}
			
			UnpauseLevel();
			NotifyAndReloadLevel();
			
			MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "restart");
			PDebug.Log("The player restarted the level from the pause menu before taking a shot");
		}
}
	
	/// <summary>
	/// With exactly one life left, a confirmed restart takes the quit path instead. That spends the
	/// last life and returns to the map rather than reloading.
	/// </summary>
	private void OnRestartConfirmation()
	{
		if (LifeManager.instance.GetLifeCount() == 1)
		{
			OnQuitConfirmation(); // Notify quit
			return;
		}
		
		if (state == State.ReadyToShoot)
		{
			SharedManagers.boostManager.DeactivateAllBoosts();
		}
		
		PersistedDataManager pdm = PersistedDataManager.instance;
		
		pdm.RecordLostLife(Application.loadedLevelName);
		
		LifeManager.instance.DecrementLifeCount();
		
		MetricsManager.SendPELBERIXCustomEvents("2644", "FUNNEL_PROGRESS", MetricsManager.telemetry_ldn, "lose", "", "", "", true);
		
		MetricsManager.telemetry_eor = "lose";
		MetricsManager.SendCopernicusGamePlayData();
		
		MetricsManager.SendPELBERIXCustomEvents("2642", "SINK", "", "life", "False");
		
		PDebug.Log("Sending end of round (lose) telemetry calls to the Metrics Manager");
		
		UnpauseLevel();
		NotifyAndReloadLevel();
		
		MetricsManager.SendPELBERIXCustomEvents("2643", "PAUSE", "restart");
		PDebug.Log("The player restarted the level from the pause menu after taking a shot and confirmed losing life");
}


	/// <summary>
	/// Offers the extra-balls purchase. Buying resumes play, and declining ends the level.
	/// </summary>
	private void OnOutOfBalls()
	{
		Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.OutOfBalls,
			Boost.BoostType.ExtraBallsPointOfLoss, 
			OnPointOfLossAddBalls, 
			OnPointOfLossEndGame);
	}

	public void OnPointOfLossAddBalls()
	{
		SharedManagers.boostManager.ActivateBoost(Boost.BoostType.ExtraBallsPointOfLoss);
		OnPointOfLossResumeGame();
	}

	/// <summary>
	/// The snapshot is taken after setup, so a later restore starts from the resumed shot.
	/// </summary>
	public void OnPointOfLossResumeGame()
	{
		SetupNextShot();
		MakeASnapShot();
	}

	/// <summary>
	/// A boss battle hands running out of balls to the boss battle manager instead of finishing the
	/// level here.
	/// </summary>
	private void OnPointOfLossEndGame()
	{
		if (Managers.bossBattleManager.isBossBattleActive)
		{
			Managers.bossBattleManager.OnOutOfBalls();
		}
		else
		{
			FinishLevel(false, LoseReasonBalls);
		}
	}

	void emptyCallback(string ignore)
	{
		PDebug.Log("Hit empty callback");
	}

	/// <summary>
	/// Forces the pyro ball boost first when the boost manager requires it. The master dialogs are
	/// shown once per series, and ShowRemixSpinner runs when they complete or when they are
	/// skipped.
	/// </summary>
	void ShowMasterDialog()
	{
		if (SharedManagers.boostManager.ShouldForcePyroBall())
		{
			SharedManagers.boostManager.ActivateBoost(Boost.BoostType.PyroBall);
		}

		if (SharedManagers.levelManager.isLevelInSeries() 
			&& SharedManagers.levelManager.HasSeenSeriesLevelDialog())
		{
			// Don't show master dialog again after the first level in series
			ShowRemixSpinner();
		}
		else
		{
			Managers.masterDialogManager.OnMasterDialogsComplete += ShowRemixSpinner;
			Managers.masterDialogManager.ShowMasterDialogs();
		}
		
		// See ShowRemixSpinner for the next step
	}

	/// <summary>
	/// Remix levels show the spin dialog chosen in Awake or by the A/B test, and continue to the
	/// instructions when Play is pressed.
	/// </summary>
	void ShowRemixSpinner()
	{
		if (stageRemixParams.isStageRemixLevel)
		{
			GameObject go = DialogManager.SpawnDialog(_stageRemixPrefab);

			StageRemixSpinDialog stageRemixSpinDialog = go.GetComponent<StageRemixSpinDialog>();
			stageRemixSpinDialog.OnPlay += ShowInstructionsDialog;
		}
		else
		{
			ShowInstructionsDialog();
		}
		
		// See ShowInstructionsDialog for the next step
	}
	
	/// <summary>
	/// Reaching this step on a remix level means a master was chosen, which makes later quits and
	/// restarts need confirmation.
	/// </summary>
	void ShowInstructionsDialog()
	{
		_stageRemixMasterChosen = stageRemixParams.isStageRemixLevel;
		
		Managers.instructionsDialogManager.OnInstructionsDialogsComplete += ShowObjectiveBanner;
		Managers.instructionsDialogManager.ShowInstructionsDialogs();
		
		// See ShowObjectiveBanner for the next step
	}
	
	/// <summary>
	/// Uses the local SpawnDialog, which parents the banner under levelObjects. Dismissing the
	/// banner calls RevealBoard.
	/// </summary>
	private void ShowObjectiveBanner()
	{
		GameObject go = SpawnDialog(objectiveBannerPrefab);
		
		ObjectiveBanner banner = go.GetComponent<ObjectiveBanner>();
		banner.OnDismiss += RevealBoard;
		banner.Show();

		SetState(State.ObjectiveBanner);
		
		// See RevealBoard for the next step
	}
	
	public GameObject GetStageRemixSpinDialogPrefab()
	{
		return _stageRemixPrefab;
	}
	
	/// <summary>
	/// The intro dialog is skipped when the level index is negative and the level has no stars, or
	/// for any series level after the first. Replays use the replay dialog once ExtraGreenPegs is
	/// unlocked. Closing the dialog returns to the map.
	/// </summary>
	private void ShowIntroDialog()
	{
		if (!SharedManagers.levelManager.HasCompletedLevel(Application.loadedLevelName))
		{
			// Send upsight content request "level_start" for first time loading level
			Upsight.sendContentRequest("level_start");
		}

		Action proceedFromIntro = ShowMasterDialog;

		int levelStars = PersistedDataManager.instance.GetLevelMaxStars(Application.loadedLevelName);
		
		LevelManager lm = SharedManagers.levelManager;
		// Example: the second level of a series skips straight to ShowMasterDialog, whatever its
		// stars.
		if ((lm.GetCurrentLevelIndex() < 0 && levelStars <= 0)
            || (lm.isLevelInSeries() && !lm.isFirstLevelInSeries()))
		{	
			// Skip intro dialog for first level
			proceedFromIntro();
		}
		else
		{
			bool extraGreenPegsUnlocked = SharedManagers.boostManager.IsBoostUnlocked(Boost.BoostType.ExtraGreenPegs);
			GameObject dialogPrefab = extraGreenPegsUnlocked && levelStars > 0 ? replayIntroDialogPrefab : introDialogPrefab;
			
			GameObject go = DialogManager.SpawnDialog(dialogPrefab);
			
			GUIIntroDialog introDialog = go.GetComponent<GUIIntroDialog>();
			introDialog.OnPlay += proceedFromIntro;
			introDialog.OnClose += () => { ReturnToMetaMap(false); };

			SetState(State.IntroDialog);
		}
		
		// See ShowMasterDialog for the next step
	}

	/// <summary>
	/// Only sets the RevealBoard state. BoardRevealComplete is the step that later leads to the
	/// first shot.
	/// </summary>
	public void RevealBoard()
	{		
		SetState(State.RevealBoard);
	}
	
	/// <summary>
	/// In a boss battle, a win continues and a loss offers a rematch. The normal dialog shows best
	/// score, this run's score and capped stars, and closing it shows the next level only on a
	/// first-time win. The end-of-level content request is sent on both paths.
	/// </summary>
	private void ShowPostLevelDialog()
	{
		bool isBossBattle = Managers.bossBattleManager.isBossBattleActive;

		if (isBossBattle)
		{
			GameObject go = DialogManager.SpawnDialog(bossBattleResultDialogPrefab);
			GUIBossBattleResultDialog bossBattleResDlg = go.GetComponent<GUIBossBattleResultDialog>();
			bossBattleResDlg.SetBossBattleResult(
				_cachedLevelOutcome, 
				Managers.playerScoreManager.runningTotalScore,
				Managers.bossScoreManager.runningTotalScore);
			
			Managers.soundManager.BossBattleOutcome(_cachedLevelOutcome);

			if (_cachedLevelOutcome)
			{
				bossBattleResDlg.OnNext += OnPostLevelDialogNext;
			}
			else
			{
				// rematch!
				bossBattleResDlg.OnNext += OnPostLevelDialogRetry;
			}
		}
		else 
		{
			GameObject go = DialogManager.SpawnDialog(postLevelDialogPrefab);
			
			GUIPostLevelDialog postLevelDialog = go.GetComponent<GUIPostLevelDialog>();
			postLevelDialog.SetOutcome(_cachedLevelOutcome);
			
			// Index 1 of starThresholds is the score used for the first star.
			int firstStarThreshold = Managers.scoreManager.starThresholds[1];
			
			bool scoreThresholdSatisfied = Managers.scoreManager.runningTotalScore >= firstStarThreshold;
			string pointsText = String.Format("Get {0} points!", ScoreUIController.FormatScoreString(firstStarThreshold));
			
			LevelObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective();
			
			bool primaryObjectiveSatisfied = primaryObjective.IsSatisfied();
			string objectiveText = Managers.objectivesManager.GetObjectiveDescriptionForDisplay();
			
			int bestScore = PersistedDataManager.instance.GetLevelMaxScore(Application.loadedLevelName);
			int runningScore = Managers.scoreManager.runningTotalScore;
			int stars = Math.Min(3, Managers.objectRegistry.starMeter.activeThresholds);
			
			postLevelDialog.SetScores(bestScore, runningScore, stars);
		
			postLevelDialog.OnRetry += OnPostLevelDialogRetry;
			postLevelDialog.OnClose += () => 
			{
				MetricsManager.SendPELBERIXCustomEvents("2643", _cachedLevelOutcome ? "LEVEL_WIN" : "LEVEL_FAIL", _cachedLevelOutcome ? "map" : "quit");
				
				ReturnToMetaMap(_cachedLevelOutcome && !_hasCompletedLevelBefore);
			};
			
			if (_cachedLevelOutcome)
			{
				postLevelDialog.OnNext += OnPostLevelDialogNext;
			}
		}
		
		// Request Upsight content for win/loss
		RequestUpsightEndOfLevelContent(_cachedLevelOutcome, isBossBattle);
	}
	
	/// <summary>
	/// A loss counts as "multiple" only when more than five lives have been lost on the level:
	/// exactly five still sends the plain loss request.
	/// </summary>
	private void RequestUpsightEndOfLevelContent(bool isWin, bool isBossBattle)
	{
		string requestName = null;
		
		if (isWin)
		{
			requestName = isBossBattle ? "boss_win" : "level_win";
		}
		else if (PersistedDataManager.instance.GetLivesLostOnLevel(Application.loadedLevelName) > UpsightMultipleLossThreshold)
		{
			requestName = isBossBattle ? "boss_loss_multiple" : "level_loss_multiple";  
		}
		else
		{
			requestName = isBossBattle ? "boss_loss" : "level_loss";
		}
		
		PDebug.Log("<color=purple>Requesting Upsight " + requestName + " content</color>");
		Upsight.sendContentRequest(requestName);
	}
	
	/// <summary>
	/// Without a playable life, it opens the life bank, and closing that bank spawns the post-level
	/// dialog again.
	/// </summary>
	private void OnPostLevelDialogRetry()
	{
		MetricsManager.SendPELBERIXCustomEvents("2643", _cachedLevelOutcome ? "LEVEL_WIN" : "LEVEL_FAIL", "retry");
		
		if (LifeManager.instance.CanPlayLevel(Application.loadedLevelName))
		{
			NotifyAndReloadLevel();
		}
		else
		{
			ShowLifeBankDialog("POST_LEVEL_DIALOG_RETRY", ShowPostLevelDialog);
		}
	}
	
	private void OnPostLevelDialogNext()
	{
		MetricsManager.SendPELBERIXCustomEvents("2643", "LEVEL_WIN", "next");
		
		NotifyAndLoadNextLevel();
	}

	/// <summary>
	/// _needSetupNextShot is checked first. Boss battles wait in BeforeFirstShot until
	/// BossCoinFlipComplete, and normal levels go straight to ReadyToShoot after master power
	/// setup.
	/// </summary>
	public void BoardRevealComplete()
	{
		if (_needSetupNextShot)
		{
			_needSetupNextShot = false;
			SetupNextShot();
		}
		else if (Managers.bossBattleManager.isBossBattleActive)
		{
			SetState(State.BeforeFirstShot);
		}
		else
		{
			Managers.masterPowersManager.OnShotSetup();
			SetState(State.ReadyToShoot);
		}
	}

	public void BossCoinFlipComplete()
	{
		Managers.masterPowersManager.OnShotSetup();
		SetState(State.ReadyToShoot);
	}

	/// <summary>
	/// Holds shotCompleteLock until the fever UI camera is disabled. This keeps ShotComplete and
	/// next-shot setup from running before the egg point-of-loss dialog appears.
	/// </summary>
	public void DroppedEgg()
	{
		shotCompleteLock.Acquire(this);
		
		this.InvokeWhenConditionIsTrue(
			() => 
			{ 
				shotCompleteLock.Release(this);
				ShowEggWillDropPointOfLoss();
			},
			() => { return !Managers.objectRegistry.feverUICamera.enabled; }
		);
	}
	
	/// <summary>
	/// Uses the same lock and fever-camera wait as DroppedEgg, then ends the level with the
	/// objective_impossible reason.
	/// </summary>
	public void DroppedThingImpossibleObjective()
	{
		shotCompleteLock.Acquire(this);
		
		this.InvokeWhenConditionIsTrue(
			() => 
			{ 
				shotCompleteLock.Release(this);
				FinishLevel(false, LoseReasonObjectiveImpossible);
			},
			() => { return !Managers.objectRegistry.feverUICamera.enabled; }
		);
	}
	
	/// <summary>
	/// The AboutToLose guard makes the offer run only once. With no balls left, the egg net offer
	/// is skipped and the level is lost at once.
	/// </summary>
	public void ShowEggWillDropPointOfLoss()
	{
		if (_state != State.AboutToLose)
		{
			SetState(State.AboutToLose);
			
			if (ballCount > 0)
			{
				Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.EggDropped,
					Boost.BoostType.EggNet, 
					OnPointOfLossUseEggNet, 
					OnPointOfLossEndGameEggDropped);
			}
			else
			{
				OnPointOfLossEndGameEggDropped();
			}
		}
	}

	/// <summary>
	/// Moving to ShotComplete leaves AboutToLose. SetupNextShot's deferred retry waits while the
	/// state is AboutToLose.
	/// </summary>
	private void OnPointOfLossUseEggNet()
	{
		SharedManagers.boostManager.ActivateBoost(Boost.BoostType.EggNet);
		SetState(State.ShotComplete);
		SetupNextShot();
	}

	private void OnPointOfLossEndGameEggDropped()
	{
		FinishLevel(false, LoseReasonEggDropped);
	}
	
	public void TimeBombWillExplode()
	{
		if (_state != State.AboutToLose)
		{
			SetState(State.AboutToLose);
			
			if (ballCount > 0)
			{
				Managers.pointOfLossPurchaseManager.ShowPointOfLossDialog(GUIPointOfLossDialog.LossType.TimeBomb,
					Boost.BoostType.TimeBombExtender,
					OnPointOfLossAddTimeBombTurns,
					OnPointOfLossEndGameTimeBombExploded);
			}
			else
			{
				OnPointOfLossEndGameTimeBombExploded();
			}
		}
	}
	
	/// <summary>
	/// After the extender boost is activated, play continues with the next shot.
	/// </summary>
	private void OnPointOfLossAddTimeBombTurns()
	{
		SharedManagers.boostManager.ActivateBoost(Boost.BoostType.TimeBombExtender);
		SetupNextShot();
	}
	
	/// <summary>
	/// The level is not finished here. The time bomb manager handles the explosion.
	/// </summary>
	private void OnPointOfLossEndGameTimeBombExploded()
	{
		Managers.timeBombManager.ExplodeBombs();
	}
	
	#region ABTestable implemenation
	
	public string GetABTestResourceID()
	{
		return null;
	}
	
	/// <summary>
	/// Ignored once the A/B wait has ended. Shot-count keys change ballCount in place, passing
	/// MinBallCount as the lower bound. The counter is refreshed by SetBallCount when the wait
	/// finishes. The bucket is refreshed only when its conversion reports success.
	/// </summary>
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		if (!_canIntegrateABTests)
			return;
		
		bool updateShotCountDisplay = false;
		bool updateBucketStatus = false;
		
		foreach (string key in variables.Keys)
		{
			string value = variables[key];
			
			switch (key)
			{
			case ABTestVariableShotCountAbsolute:
				updateShotCountDisplay = ABTestManager.TryConvertValueAbsolute(value, ref ballCount, MinBallCount);
				break;
				
			case ABTestVariableShotCountAdditive:
				updateShotCountDisplay = ABTestManager.TryConvertValueAdditive(value, ref ballCount, MinBallCount);
				break;
				
			case ABTestVariableShotCountMultiplier:
				updateShotCountDisplay = ABTestManager.TryConvertValueMultiplier(value, ref ballCount, MinBallCount);
				break;
				
			case ABTestVariableBucketEnabledAbsolute:
				updateBucketStatus = ABTestManager.TryConvertValueAbsolute(value, ref isBucketEnabled);
				break;
				
			case ABTestVariableStageRemix1Variant:
				if (stageRemixParams.isStageRemixLevel)
				{
					int variant = 0;
					
					ABTestManager.TryConvertValueAbsolute(value, ref variant);
					
					// Variant 1 uses the alternate spin dialog only if one is assigned. Any other
					// value, or a missing alternate, falls back to the default.
					if (variant == 1 && stageRemixParams.altStageRemixSpinDialogPrefab != null)
					{
						_stageRemixPrefab = stageRemixParams.altStageRemixSpinDialogPrefab;
					}
					else
					{
						_stageRemixPrefab = stageRemixParams.stageRemixSpinDialogPrefab;
					}
				}
				break;
			}
		}
		
		if (updateBucketStatus)
		{
			Managers.objectRegistry.bucket.UpdateBucketEnabled();
		}
	}

	/// <summary>
	/// In a non-final series level, meeting all objectives skips the result dialog. It sends win
	/// metrics and moves straight on through the series coroutine.
	/// </summary>
	private void OnAllObjectivesSatisfiedInNonFinalLevelSeries()
	{
		StartCoroutine(LoadNextLevelInSeriesCoroutine());

		Managers.soundManager.LoadingNextBossLevel();
		
		SendLevelCompleteMetrics("win");
	}
	
	/// <summary>
	/// Removes the balls, then shows the done text and the loading text one after the other. Each
	/// text fades out from 0.5 s over 0.5 s, and a further 1 s wait follows each one. Finally it
	/// advances the boss series index and loads the next level.
	/// </summary>
	private IEnumerator LoadNextLevelInSeriesCoroutine()
	{		
		DestroyActiveBalls();
		
		float displayTime = 1.0f;
		float halfDisplayTime = displayTime * 0.5f;
		
		Vector3 textEndPosition = gameTextPosition + Vector3.up;
		
		GameTextController gameText = Managers.gameTextManager.ActivateGameText(
			SharedManagers.localizationManager.GetLocalizedString("DoneID"), 
			gameTextPosition, 
			displayTime,
			ObjectPoolManager.PoolType.GameText_CoinFlip);
		
		gameText.SetPositionTween(gameTextPosition, textEndPosition, 1.0f);
		gameText.SetScaleTween(30.0f, gameText.initialScale, 4.0f);
		
		yield return new WaitForSeconds(halfDisplayTime);
		gameText.SetFadeOut(halfDisplayTime);
		
		yield return new WaitForSeconds(1.0f);
		
		gameText = Managers.gameTextManager.ActivateGameText(
			SharedManagers.localizationManager.GetLocalizedString("LoadingNextLevelID"), 
			gameTextPosition, 
			displayTime,
			ObjectPoolManager.PoolType.GameText_CoinFlip);
		
		gameText.SetPositionTween(gameTextPosition, textEndPosition, 1.0f);
		gameText.SetScaleTween(30.0f, gameText.initialScale, 4.0f);
		
		yield return new WaitForSeconds(halfDisplayTime);
		gameText.SetFadeOut(halfDisplayTime);
		
		yield return new WaitForSeconds(1.0f);

		PersistedDataManager.instance.IncrementBossBattleCurrentSeriesIndex();
		LoadNextLevel();
	}
	
	#endregion
	
	/// <summary>
	/// Called when refilling ends. Because the state is already RefillPegs, SetState lets
	/// ReadyToShoot through.
	/// </summary>
	public void PegRefillComplete()
	{
		Debug.LogWarning(">>>> PegRefillComplete");
		SetState(State.ReadyToShoot);
	}

	/// <summary>
	/// The telemetry location is set on the dialog class, not on the spawned instance. The close
	/// callback is optional.
	/// </summary>
	public void ShowLifeBankDialog(string telemetryLocation, Action closeCallBack)
	{
		GameObject lifeBankGO = DialogManager.SpawnDialog(lifeBankDialogPrefab);
		GUILifeBankDialog.telemetryLocation = telemetryLocation;

		if (closeCallBack != null)
		{
			GUILifeBankDialog lifeBankDialog = lifeBankGO.GetComponent<GUILifeBankDialog>();
			lifeBankDialog.OnClose += closeCallBack;
		}
	}

	/// <summary>
	/// Listed roughly in the order of a level's flow. SetState gives LevelFinished and RefillPegs
	/// special handling, and ShotComplete is deferred while the lock is held.
	/// </summary>
	public enum State
	{
		IntroDialog,
        ObjectiveBanner,
		InstructionsDialog,
		RevealBoard,
		BeforeFirstShot,
		RefillPegs,
		ReadyToShoot,
		ReadyToShootFromSecondaryCannon,
		ShotInProgress,
		ShotComplete,
		AboutToLose,
		PostLevelTutorial,
		LevelFinished
	};

}
