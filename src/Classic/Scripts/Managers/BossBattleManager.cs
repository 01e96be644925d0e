using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs boss battle levels. It flips a coin for the first shot, swaps control between player and
/// boss, reworks the HUD and picks the winner by score. On other levels it hides the boss HUD and
/// disables itself.
/// </summary>
public class BossBattleManager : MonoBehaviour, ABTestable
{
	private const string ABTestVariableShotRefinementIterationsAbsolute = "shot_refinement_iterations_absolute";
	private const string ABTestVariableShotRefinementIterationsAdditive = "shot_refinement_iterations_additive";
	private const string ABTestVariableShotRefinementIterationsMultiplier = "shot_refinement_iterations_multiplier";
	private const string ABTestVariableShotRefinementQualityFractionAbsolute = "shot_refinement_quality_fraction_absolute";
	private const string ABTestVariableShotRefinementQualityFractionAdditive = "shot_refinement_quality_fraction_additive";
	private const string ABTestVariableShotRefinementQualityFractionMultiplier = "shot_refinement_quality_fraction_multiplier";
	/// <summary>
	/// Seconds before the player's turn text appears when 4 or fewer balls remain.
	/// </summary>
	private const float showTurnTextDelay = 1f;

	#region Serialized fields
	
	/// <summary>
	/// These are floors handed to the AB test converters. Game data overrides in Awake write here,
	/// not into shotRefinementIterations or shotRefinementQualityFraction.
	/// </summary>
	public int MinimumShotRefinementIterations = 5;
	public float MinimumShotRefinementQualityFraction = 0.2f;
	public int shotRefinementIterations = 50;
	public float shotRefinementQualityFraction = 0.7f;
	
	public float maxDegreeRangeForShotRefinement = 360;
	public float styleShotMultiplier = 0.5f;
	public float probabilityPlayerGoesFirst = .6f;
	
	/// <summary>
	/// The time to spend aiming.
	/// </summary>
	public float timeToSpendAiming = 2f;
	
	public string playerWinsCoinFlipText = "BossBattleCoinFlipWin";
	public string playerLosesCoinFlipText = "BossBattleCoinFlipLoss";

	public string objectiveDescription = "ObjectiveDescriptionBossBattle";
	public string yourTurnText = "BossBattleYourTurn";
	public string bossTurnText = "BossBattleBossTurn";

	public bool isBossBattleActive = false;
	public bool isBossControllingShooter = false;
	
	public Sprite objectiveIconSprite = null;

	#endregion
	
	/**
	 * Make the player variable public:
	 */
	public MasterPower playerMasterPower
	{
		get
		{
			return _playerMasterPower;
		}
	}
	
	/**
	 * Make the boss variable public:
	 */
	public MasterPower bossMasterPower
	{
		get
		{
			return _bossMasterPower;
		}
	}
	
	private ScoreManager _playerScoreManager;
	private ScoreManager _aiScoreManager;
	private int _greenPegsTouched;
	private bool _spawnGreenPegNextShot = false;
	private MasterPower _playerMasterPower;
	private MasterPower _bossMasterPower;
	private string _localizedObjectiveDesc = null;
	private string _localizedYourTurn = null;
	private string _localizedBossTurn = null;
	private bool _playerWonCoinToss;
	
	public GameObject objectiveBannerIconPrefab;

	/// <summary>
	/// Is used by AI gong Bjorn, and notes the number of turns it has remaining.
	/// </summary>
	[NonSerialized]
	public int aiTurnsRemaining;

	/// <summary>
	/// Is used by AI gong Bjorn, and notes the number of turns it's taken so far.
	/// </summary>
	[NonSerialized]
	public int aiTurnsTaken;
	
	void Awake()
	{
		if(isBossBattleActive)
		{
			/* watch out! there are AB tests for bossbattle refinement iterations and quality fraction parameters that
			 * may override what's in the game data. */
			if (GameDataTunables.IsGameDataTunablesEnabled())
			{
				// An override left null keeps the serialized value.
				float? probabilityPlayerGoesFirstOverride = null;
				int? iterationsOverride = null;
				float? qualityFractionOverride = null;
				
				GameDataTunables.GetBossBattleDetails (
					Managers.boardManager.levelDescriptiveName,
					out probabilityPlayerGoesFirstOverride,
					out iterationsOverride,
					out qualityFractionOverride);
				
				MinimumShotRefinementIterations = iterationsOverride.HasValue && iterationsOverride.HasValue ? iterationsOverride.Value : MinimumShotRefinementIterations;
				MinimumShotRefinementQualityFraction = qualityFractionOverride.HasValue && qualityFractionOverride.HasValue ? qualityFractionOverride.Value : MinimumShotRefinementQualityFraction;
				probabilityPlayerGoesFirst = probabilityPlayerGoesFirstOverride.HasValue && probabilityPlayerGoesFirstOverride.HasValue ? probabilityPlayerGoesFirstOverride.Value : probabilityPlayerGoesFirst;
			}

			this.ActivateSecondaryTransforms(SecondaryTransform.Label.BOSS_BATTLE);
			
			// Master powers may not exist yet in Awake. Both power fields stay null until
			// currentMasterPower is set and isn't NONE. SwitchControl and ShowTurnText dereference
			// them.
			this.InvokeWhenConditionIsTrue( () => 
			               	{
								_playerMasterPower = Managers.masterPowersManager.currentMasterPower;
								_bossMasterPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.EVIL_BJORN);
							}, () => 
							{
								return
								Managers.masterPowersManager.currentMasterPower != null &&
								( Managers.masterPowersManager.currentMasterPower.masterPowerID != MasterPowersManager.MasterPowerID.NONE );
								
							});
			
			SharedManagers.abTestManager.RegisterTestable( this );
		
			// Enable collisions on green pegs
			Managers.pegManager.greenPegsCount = 1;
			
			// Boss battles always start with the player controlling the ball
			isBossControllingShooter = false;
			
			_playerScoreManager = Managers.playerScoreManager;
			_aiScoreManager = Managers.bossScoreManager;

			// Subscribe to game events
			Managers.boardManager.OnStateChanged += HandleOnBoardStateChanged;
			Managers.boardManager.OnShotSetup += HandleOnShotSetup;
			Managers.pegManager.OnPegTouched += HandleOnPegTouched;
			Managers.boardManager.OnShotFinished += HandleOnShotFinished;

			SetupUI();

			aiTurnsTaken = 0;
			// Integer division, so an odd count rounds down: 11 balls gives the boss 5.
			aiTurnsRemaining = Managers.boardManager.ballCount / 2;
		}
		else
		{
			ObjectRegistry obj = Managers.objectRegistry;
			obj.bossScoreMeter.SetActive(false);
			Managers.bossScoreManager.enabled = false;
			obj.bossScoreUI.gameObject.SetActive(false);
			obj.yourBallCounterText.gameObject.SetActive(false);
			obj.yourBallCounterText.transform.parent.gameObject.SetActive(false);
			obj.bossBallCounterText.gameObject.SetActive(false);
			obj.bossBallCounterText.transform.parent.gameObject.SetActive(false);
			
			// Keeps Update from driving the shooter on normal levels.
			enabled = false;
		}
	}

	public void RefreshPlayerMasterPower()
	{
		_playerMasterPower = Managers.masterPowersManager.currentMasterPower;
	}

	void OnDestroy()
	{
		SharedManagers.abTestManager.UnregisterTestable( this );
	}

	void HandleOnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot)
	{
		// Turn counters move only on the boss's shots.
		if(isBossControllingShooter)
		{
			aiTurnsTaken++;
			aiTurnsRemaining--;
		}

		// A shot with no red peg touched costs a quarter of the running total. For example, 1000
		// becomes 750. Integer division means 10 loses 2 and becomes 8.
		if (Managers.pegManager.redPegsTouchedThisShot < 1)
		{
			ScoreManager score = Managers.scoreManager;
			int runningTotalScore = score.runningTotalScore;

			int percentReduction = runningTotalScore / 4;
			Managers.styleShotsManager.AddStyleShot(
				StyleShotsManager.StyleShot.BossBattleNoOrangePegs, 
				-percentReduction, 
				Managers.boardManager.gameTextPosition, 
				Color.red, 
				displayTextAndPoints: true, 
				allCaps: false);

			score.ResetBallScore();
			score.score = runningTotalScore - percentReduction;

			// Update UI for score change
			Managers.objectRegistry.scoreUI.UpdateUI(true);
		}
	}

	public string GetObjectiveDescription()
	{
		// Resolved once and cached, so later changes to objectiveDescription are not picked up.
		if(_localizedObjectiveDesc == null)
		{
			_localizedObjectiveDesc = SharedManagers.localizationManager.GetLocalizedString(objectiveDescription);
		}
		
		return _localizedObjectiveDesc;
	}

	public float GetStyleShotMultiplier()
	{
		// Style shots are scaled only in boss battles; otherwise the factor is 1.
		return (isBossBattleActive) ? styleShotMultiplier : 1.0f;
	}

	void HandleOnPegTouched(Peg peg, PhysShape toucher)
	{
		if(peg.type == Peg.Type.Green)
		{
			_greenPegsTouched++;
			
			// Spawn a new green peg next shot
			if(_greenPegsTouched == 1)
			{
				// Only the first green touch in the level schedules a respawn, since
				// _greenPegsTouched is never reset here.
				_spawnGreenPegNextShot = true;
			}
		}
	}
	
	private void SetupUI()
	{
		ObjectRegistry obj = Managers.objectRegistry;

		ReplaceBorders();
		ReplaceScoreMeters();
		ReplacePlayerBallFeed();
		MoveFeverMeterToCenter();

		GameObject bossScoreMeter = obj.bossScoreMeter;
		GameObject starMeter = obj.starMeter.gameObject;

		// Update and show boss score meter
		obj.bossScoreUI.UpdateUI(true);

		DisableStars(bossScoreMeter);
		DisableStars(starMeter);
		
		// Deactivate Objectives UI
		ObjectivesUIController objectivesUI = obj.objectivesUI;
		if(objectivesUI != null)
		{
			objectivesUI.gameObject.SetActive(false);
		}
		
		obj.defaultBallCounterText.gameObject.SetActive(false);
		obj.defaultBallCounterText.transform.parent.gameObject.SetActive(false);
		obj.yourBallCounterText.gameObject.SetActive(true);
		obj.yourBallCounterText.transform.parent.gameObject.SetActive(true);
		obj.bossBallCounterText.gameObject.SetActive(true);
		obj.bossBallCounterText.transform.parent.gameObject.SetActive(true);

		// Player frame to start with. SwitchControl swaps this with the boss frame.
		FindLevelPrefab("Shooter/top_ui/cannon_frame/backing_sprite").GetComponent<tk2dSprite>().SetSprite("masterFrame");
	}

	private void ReplacePlayerBallFeed()
	{
		FindLevelPrefab("Shooter/top_ui/ball_counter").SetActive(false);
		FindLevelPrefab("Shooter/top_ui/orb_sprite/balls").SetActive(false);
		FindLevelPrefab("Shooter/top_ui/boss_ball_feed").SetActive(true);
		FindLevelPrefab("Shooter/top_ui/boss_battle_your_ball_feed").SetActive(true);
	}

	private void ReplaceScoreMeters()
	{
		GameObject score = FindLevelPrefab("ScoreUI/ScoreBg");
		score.GetComponent<tk2dSprite>().SetSprite("bossBattleBjornScore");
	}

	private void MoveFeverMeterToCenter()
	{
		ObjectRegistry obj = Managers.objectRegistry;
		// Subtracting x moves the meter to x = 0 and leaves y and z unchanged.
		obj.feverMeter.transform.position = obj.feverMeter.transform.position + Vector3.left * obj.feverMeter.transform.position.x;
	}

	private void ReplaceBorders()
	{
		GameObject borderRight = FindLevelPrefab("Border/border_right");
		borderRight.GetComponent<tk2dSprite>().SetSprite("bossBattleSideFrame");
		
		GameObject bottomHUD = FindLevelPrefab("BottomHUD");
		bottomHUD.GetComponent<tk2dSprite>().SetSprite("bossBattleBottomFrame");
		
		GameObject orbSprite = FindLevelPrefab("Shooter/top_ui/orb_sprite");
		orbSprite.GetComponent<tk2dSprite>().SetSprite("bossBattleTopFrame");
	}

	private GameObject FindLevelPrefab(string path)
	{
		// Transform.Find returns null for a missing path, so a wrong path throws here.
		return Managers.objectRegistry.root.transform.Find("Level Prefabs/" + path).gameObject;
	}
	
	private void DisableStars(GameObject scoreMeter)
	{
		Transform star1 = scoreMeter.transform.Find("star_1");
		// Unity object truthiness: stars missing from this meter are skipped.
		if(star1)
		{
			star1.gameObject.SetActive(false);
		}
		
		Transform star2 = scoreMeter.transform.Find("star_2");
		if(star2)
		{
			star2.gameObject.SetActive(false);
		}
		
		Transform star3 = scoreMeter.transform.Find("star_3");
		if(star3)
		{
			star3.gameObject.SetActive(false);
		}

		Transform starFilled = scoreMeter.transform.Find("Filled");
		if(starFilled)
		{
			starFilled.gameObject.SetActive(false);
		}
	}
	
	private void HandleOnBoardStateChanged(BoardManager.State currentState)
	{
		// Invoke goes by method name, so renaming FlipCoinForFirstShot breaks it without a compile
		// error.
		if(currentState == BoardManager.State.BeforeFirstShot)
		{
			// Delay briefly to fix shooter position bug
		    Invoke("FlipCoinForFirstShot", 0.1f);
		}
	}

	/// <summary>
	/// The player goes first with probabilityPlayerGoesFirst, read when the coin asks for it, so
	/// game data overrides apply.
	/// </summary>
	private void FlipCoinForFirstShot()
	{
		// This callback supplies the probability that the player goes first
		Func<float> outcomeProbabilityCallback = delegate 
			{
				return probabilityPlayerGoesFirst; 
			};
		
		// This callback is invoked when the coin flip completes, and tells us whether the player won the toss
		Action<bool> onCompleteCallback = delegate(bool outcome) 
			{
				_playerWonCoinToss = outcome;
				// Outcome is true if player goes first
				isBossControllingShooter = outcome == false;
				
				// Show win/loss text
				string textStr = (isBossControllingShooter) ? playerLosesCoinFlipText : playerWinsCoinFlipText;
				
				string localeized = SharedManagers.localizationManager.GetLocalizedString(textStr);
				
				// Display coin flip result text
				Managers.gameTextManager.ActivateGameText(localeized, 
					Managers.boardManager.gameTextPosition, 2f, 
					ObjectPoolManager.PoolType.GameText_CoinFlip);
				
				// Invoke after win/loss text begins to fade out
				this.InvokeAsync( 2f, () => 
					{
						// Runs 2 s after the result text, which is shown for 2 s. A true outcome
						// gives control to the player.
						SwitchControl( outcome );
						Managers.boardManager.BossCoinFlipComplete();
						
						// We don't want to have the flip you get from the boss battle affect the total shots for your team
						Managers.objectRegistry.primaryShooter.DecrementRemainingBalls();
					} );
			};

		// All callbacks are set before Activate. alwaysWinFirstFlip is cleared so the probability
		// callback decides.
		Managers.objectRegistry.coinFlip.alwaysWinFirstFlip = false;
		Managers.objectRegistry.coinFlip.onCompleteCallback = onCompleteCallback;
		Managers.objectRegistry.coinFlip.outcomeProbabilityCallback = outcomeProbabilityCallback;
		Managers.objectRegistry.coinFlip.Activate(false);
	}

	void HandleOnShotSetup()
	{
		// Spawn new green peg if one was touched in last shot
		if(_spawnGreenPegNextShot)
		{
			// Recolours one peg from all pegs and bricks. The flag is cleared so it happens once
			// per touch.
			Managers.pegManager.ColorRandomPegs(Managers.pegManager.allPegsAndBricks, Peg.Type.Green, 1, 0);
			_spawnGreenPegNextShot = false;
		}
	}

	/// <summary>
	/// Switches control of aim and fire based on turn, and changes active master power.
	/// </summary>
	/// <param name="toPlayer">If set to <c>true</c> to player.</param>
	public void SwitchControl(bool toPlayer)
	{
		isBossControllingShooter = !toPlayer;

		// Only the shooting side's score manager is enabled, so points go to whoever fired.
		Managers.playerScoreManager.enabled = !isBossControllingShooter;
		Managers.bossScoreManager.enabled = isBossControllingShooter;

		// Null until the condition in Awake has been met.
		MasterPower masterPower = isBossControllingShooter ? _bossMasterPower : _playerMasterPower;
		Managers.masterPowersManager.SetCurrentMaster(masterPower.masterPowerID, false);
		
		ShowTurnText();

		FindLevelPrefab("Shooter/top_ui/cannon_frame/backing_sprite").GetComponent<tk2dSprite>()
			.SetSprite(isBossControllingShooter ? "bossBattleFnordFrame" : "masterFrame");
	}

	/// <summary>
	/// Displays indicator of whose turn it is
	/// </summary>
	private void ShowTurnText()
	{
		// Both strings are cached on first use. The boss's name is filled into {MASTER} only then.
		if(_localizedYourTurn == null)
		{
			_localizedYourTurn = SharedManagers.localizationManager.GetLocalizedString(yourTurnText);
			
			Dictionary<string, string> replacements = new Dictionary<string, string>();
			replacements["{MASTER}"] = _bossMasterPower.GetLocalizedName();
			
			_localizedBossTurn = SharedManagers.localizationManager.GetLocalizedString(bossTurnText, replacements);
		}
		string textStr = isBossControllingShooter ? _localizedBossTurn : _localizedYourTurn;

		Vector3 pos = Managers.boardManager.gameTextPosition;

		float showTime = Managers.objectRegistry.scoreUI.scoreDisplayTime;
		float halfDisplayTime = 0.5f * showTime;
		// The player's turn text waits showTurnTextDelay when 4 or fewer balls remain. The boss's
		// turn text shows at once.
		float delay = (!isBossControllingShooter && Managers.boardManager.ballCount <= 4) ? showTurnTextDelay : 0f;

		GameTextController gameText = Managers.gameTextManager.ActivateGameTextAsync(
			delay,
			textStr, 
			pos, showTime, 
			isBossControllingShooter ? 
			ObjectPoolManager.PoolType.GameText_BossPhaseStarted : 
			ObjectPoolManager.PoolType.GameText_PlayerTurn);

		gameText.SetPositionTween(pos, pos + Vector3.up, 1.0f);

		// Fades over the second half of showTime. With showTime 2 s, the fade starts 1 s after the
		// delay and lasts 1 s.
		this.InvokeAsync(
			delay + halfDisplayTime,
			() => gameText.SetFadeOut(halfDisplayTime));
	}

	public void OnOutOfBalls()
	{
		CompareScores();
	}

	public bool IsPlayersScoreHigher()
	{
		return _playerScoreManager.runningTotalScore > _aiScoreManager.runningTotalScore;
	}

	public void CompareScores()
	{
		int playerScore = _playerScoreManager.runningTotalScore;
		int aiScore = _aiScoreManager.runningTotalScore;
		PDebug.Log("Player scored " + playerScore + ", computer scored " + aiScore);
		
		// A tie goes to the player.
		if(playerScore < aiScore)
		{
			// Player loses automatically if AI scores higher
			Managers.boardManager.OnLevelComplete(false, "lost_to_ai");
		}
		else
		{
			// Player wins if ties
			Managers.boardManager.OnLevelComplete(true, "tasty rainbow poop");
		}
		
		tk2dTextMesh scoreTextMesh = Managers.objectRegistry.scoreUI.scoreTotal;
		scoreTextMesh.text = ScoreUIController.FormatScoreString(Managers.scoreManager.runningTotalScore);
		scoreTextMesh.Commit();

		// The metric fields are positional, so their order matters. The tuning values sent are the
		// possibly AB-adjusted ones, not the Minimum floors.
		MetricsManager.SendPELBERIXCustomEvents(
			"2651", // bossbattlelevels
			aiScore.ToString(), // score of the boss (computer)
			playerScore.ToString(), // player's final score
			_playerWonCoinToss ? "FIRST" : "SECOND", // the result of the coin flip.  pertinent for calculating, e.g., the win rate of the player vs. boss.
			shotRefinementIterations.ToString(), // tuning parameter for AI: number of times to refine the shot
			shotRefinementQualityFraction.ToString(), // tuning parameter for AI: ideal fraction of possible solutions to reach in refinement
			string.Empty, // not used.
			false);

		// send the data to telemetry as well:
		MetricsManager.telemetry_bbl = true; // this was a boss battle level
		MetricsManager.telemetry_bbsc = aiScore; // score of the boss (computer)
		MetricsManager.telemetry_scr = playerScore; // player's final score
		MetricsManager.telemetry_bbcf = _playerWonCoinToss ? "FIRST" : "SECOND"; // the result of the coin flip.  pertinent for calculating, e.g., the win rate of the player vs. boss.
		MetricsManager.telemetry_bbsri = shotRefinementIterations; // tuning parameter for AI: number of times to refine the shot
		MetricsManager.telemetry_bbsrq = shotRefinementQualityFraction; // tuning parameter for AI: ideal fraction of possible solutions to reach in refinement
	}

	void Update()
	{
		if(isBossControllingShooter)
		{
			// Asked to shoot every frame the boss has control; whether a shot fires is left to the
			// shooter.
			Managers.objectRegistry.activeShooter.Shoot(force: false);
		}
	}
	
	#region ABTestable implementation

	public string GetABTestResourceID ()
	{
		// A null id means there are no assets to swap.
		return null; // since we specify a null id here, we're saying there are no assets that need to be swapped or retrieved from build
	}
	
	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		// Unknown keys are ignored. When several variants target one value, the order of the keys
		// decides the result.
		foreach(string v in variables.Keys)
		{
			string vValue = variables[v];

			switch(v)
			{
			case ABTestVariableShotRefinementIterationsAbsolute:
				// The matching Minimum field is passed as each converter's floor.
				ABTestManager.TryConvertValueAbsolute(vValue, ref shotRefinementIterations, MinimumShotRefinementIterations);
				break;

			case ABTestVariableShotRefinementIterationsAdditive:
				ABTestManager.TryConvertValueAdditive(vValue, ref shotRefinementIterations, MinimumShotRefinementIterations);
				break;

			case ABTestVariableShotRefinementIterationsMultiplier:
				ABTestManager.TryConvertValueMultiplier(vValue, ref shotRefinementIterations, MinimumShotRefinementIterations);
				break;

			case ABTestVariableShotRefinementQualityFractionAbsolute:
				ABTestManager.TryConvertValueAbsolute(vValue, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
				break;

			case ABTestVariableShotRefinementQualityFractionAdditive:
				ABTestManager.TryConvertValueAdditive(vValue, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
				break;

			case ABTestVariableShotRefinementQualityFractionMultiplier:
				ABTestManager.TryConvertValueMultiplier(vValue, ref shotRefinementQualityFraction, MinimumShotRefinementQualityFraction);
				break;
			}
		}
	}
	#endregion
}
