/*
 * Runs the end-of-shot fever sequence. Each frame it predicts whether a live ball is about to hit
 * the last target pegs or the last egg, or whether the last droppable thing is falling, and if so
 * slows physics and zooms the camera onto it. A hit activates fever mode, which swaps in bonus
 * buckets, shakes the camera, zooms back out and fires automatic bonus shots. A miss tweens zoom
 * and speed back to normal. Prediction pulls every ball shape out of the physics world and steps a
 * cloned circle ahead. iTween value tweens call back by method name to drive zoom and slowdown,
 * and _state, _feverBall and _lastPegs are shared across these paths.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FeverManager : MonoBehaviour {

	public const int PointsPerBall = 10000;

	/// <summary>
	/// Seconds of simulated time that WillBallCollideWithTargets steps the cloned ball forward.
	/// </summary>
	public float lookAheadTime;
	/// <summary>
	/// Scales the cloned ball's radius on the first, near-miss prediction pass; the second pass
	/// uses the true radius.
	/// </summary>
	public float lookAheadBallRadiusMultiplier;
	/// <summary>
	/// AdjustSlowdownFactor clamps with Min against minSlowdownFactor and then Max against this
	/// value, so for the dynamic factor this is the lower bound and minSlowdownFactor the upper
	/// one.
	/// </summary>
	public float maxSlowdownFactor;
	public float minSlowdownFactor;
	/// <summary>
	/// Used in place of maxSlowdownFactor when the slowdown is for a last dropping thing rather
	/// than a predicted ball hit.
	/// </summary>
	public float maxDroppableSlowdownFactor;
	public float slowdownTime;

	/// <summary>
	/// Enables velocity-based scaling of the slowdown factor in AdjustSlowdownFactor; it is ignored
	/// during a dropping slowdown.
	/// </summary>
	public bool		allowDynamicSlowdownTime;		// default is false
	public float	dynamicSlowdownFactorMultiplier;
	public float	dynamicSlowdownBaselineVelocity;

	/// <summary>
	/// Target of the zoom-in tween; OnZoomTweenUpdate sets orthographicSize to 10 / zoom, so 2.0
	/// halves a size of 10 to 5.
	/// </summary>
	public float zoomFactor;
	public float zoomInTime;
	public float feverZoomOutTime;
	public float missZoomOutTime;
	public float cameraShakeAmount;
	public float cameraShakeTime;
	public iTween.EaseType zoomInEaseType = iTween.Defaults.easeType;
	public iTween.EaseType zoomOutEaseType = iTween.Defaults.easeType;

	public float feverBumperRestitution;
	public float feverBumperRolly;

	public float extremeFeverSaturationLevel = 1.6f;
	public float extremeFeverBloomLevel = 1.0f;
	public float slowdownSaturationLevel = 0.2f;

	public GameObject explosionEffect;

	public float autoBonusShotsDelay;
	public float autoBonusShotNonEggStartDelay;
	public float maxAutoShotAngle;
	public float firstAutoBonusShotDegrees = 0.5f;
	public string feverBallSpriteName;

	public float feverShadeTime = 0.5f;
	public Color feverShadeColor;

	/// <summary>
	/// Raised through UpdateFeverState only, and only when the state actually changes.
	/// </summary>
	public delegate void FeverStateChangedEvent(State newState);
	public event FeverStateChangedEvent OnFeverStateChanged;

	public event System.Action preAutoBonusShotEvent;

	/// <summary>
	/// Untouched target pegs collected by ShouldCheckForLastPegCollision and then read by the
	/// prediction and the camera framing; the list keeps its old contents when that check's
	/// conditions fail.
	/// </summary>
	List<Peg> _lastPegs = new List<Peg>();

	Mode _feverMode;
	Style _feverStyle;
	float _currentSlowdownFactor = 1.0f;
	public float currentSlowdownFactor {
		get { return _currentSlowdownFactor; }
	}

	float _currentZoomFactor = 1.0f;
	public float currentZoomFactor {
		get { return _currentZoomFactor; }
	}

	State _state;
	/// <summary>
	/// Unzoomed view rectangle centred on the origin, used by ApplyCameraConstraint to keep a
	/// zoomed view inside it.
	/// </summary>
	Rect _cameraConstraint;
	GameObject _feverBall;
	Vector3 _feverBallPosition = Vector3.zero;
	/// <summary>
	/// False while the zoom-in tween runs; miss handling and ZoomOutFever both wait for it to be
	/// true again.
	/// </summary>
	bool _zoomInNotActive = true;
	/// <summary>
	/// Starts false and is reset in StartFeverSlowdown, so ZoomOutFever cannot proceed until
	/// OnCameraShakeComplete has run.
	/// </summary>
	bool _cameraShakeComplete;
	GameObject _cameraShakeTarget;
	Vector3 _cameraShakeTargetDefaultPosition = Vector3.zero;
	Vector3 _cameraShakeDisplacement = Vector3.zero;
	int _baseScore;
	Vector3 _originalCameraPosition;
	bool _cameraPositionStored;
	bool _feverEnabled = true;
	bool _feverMetricsFunnelStarted;
	/// <summary>
	/// True while the slowdown follows a last dropping thing; it picks the slowdown factor, skips
	/// dynamic scaling and changes the miss test.
	/// </summary>
	bool _inDroppingSlowdown;
	EggHatcherObjective _eggObjective;

	/// <summary>
	/// Scratch lists reused across predictions; they are cleared at the start of each use.
	/// </summary>
	List<MonoBehaviour> _targetPhysics;
	List<bool> _targetsHit;
	/// <summary>
	/// Holds the object currently being looked up so the DoesPhysicsMatchTarget method group can
	/// serve as the FindIndex predicate.
	/// </summary>
	MonoBehaviour _targetToMatch;

	HashSet<MonoBehaviour> _collisionObjectSet;

	public Mode feverMode { get { return _feverMode; } }
	public Style feverStyle { get { return _feverStyle; } }
	public State state { get { return _state; } }
	public GameObject feverBall { get { return _feverBall; } }
	public int baseScore { get { return _baseScore; } }

	public enum Mode {
		Inactive,
		Extreme,
		UltraExtreme,
	}

	public bool IsFeverModeActive() {
		return _feverMode != FeverManager.Mode.Inactive;
	}

	public enum Style {
		Unknown,
		OriginalPeggle,
		StyleShotObjective,
		EggOrThingObjective
	}

	public enum State {
		Default,
		ZoomIn,
		FeverZoomOut,
		MissZoomOut,
		Fevering
	}

	/// <summary>
	/// Builds the constraint rectangle from the unzoomed main camera; e.g. orthographicSize 10 and
	/// aspect 1.5 give x from -15 to 15 and y from -10 to 10.
	/// </summary>
	void Start() {
		var cameraHeight = Camera.main.orthographicSize;
		var cameraWidth = cameraHeight * Camera.main.aspect;
		_cameraConstraint = new Rect (-cameraWidth, -cameraHeight, cameraWidth * 2.0f, cameraHeight * 2.0f);

		// Event handlers are attached for standalone levels and the final level of a series; any
		// other series level leaves fever disabled, so UpdateDefault does nothing there.
		if (!SharedManagers.levelManager.isLevelInSeries()
			|| SharedManagers.levelManager.IsFinalLevelInSeries())
		{
			_feverEnabled = true;
			
			Managers.pegManager.OnCrumbleComplete += OnCrumbleComplete;
			Managers.objectivesManager.OnObjectivesInitialized += InitFeverStyle;
			Managers.boardManager.OnStateChanged += OnBoardStateChanged;
			Managers.boardManager.OnBoardStart += EnsureOriginalCameraPositionIsStored;
			Managers.objectivesManager.OnAllObjectivesSatisfied += OnAllObjectivesSatisfied;
		} else {
			_feverEnabled = false;
		}

		_targetPhysics = new List<MonoBehaviour>();
		_targetsHit = new List<bool>();
		_collisionObjectSet = new HashSet<MonoBehaviour>();
	}

	/// <summary>
	/// For objective styles other than OriginalPeggle, satisfying every objective activates fever,
	/// and UltraExtreme is chosen when no pegs remain.
	/// </summary>
	void OnAllObjectivesSatisfied ()
	{
		if (feverStyle != Style.OriginalPeggle) {
			if (Managers.pegManager.GetNumberOfPegsLeft() <= 0) {
				SetFeverMode (Mode.UltraExtreme, null);
			} else {
				SetFeverMode (Mode.Extreme, null);
			}
		}
	}

	void UpdateFeverState(State newState) {
		if (_state != newState) {
			_state = newState;
			if (OnFeverStateChanged != null) {
				OnFeverStateChanged(_state);
			}
		}
	}

	/// <summary>
	/// After each completed shot during fever, freezes the score display and star meter at the
	/// running total minus fever points so they stop updating automatically.
	/// </summary>
	void OnBoardStateChanged (BoardManager.State currentState)
	{
		if (currentState == BoardManager.State.ShotComplete && IsFeverModeActive())
		{
			// continue adding onto this base score rather than using _baseScore which only stores the running total pre-fever
			_baseScore = Managers.scoreManager.runningTotalScore - Managers.scoreManager.feverPoints;
			Managers.objectRegistry.scoreUI.SetUpdateScoreTotal(false);
			tk2dTextMesh scoreText = Managers.objectRegistry.scoreUI.scoreTotal;
			scoreText.text = ScoreUIController.FormatScoreString(_baseScore);
			scoreText.Commit();
			Managers.objectRegistry.starMeter.SetAutoUpdate(false);
			Managers.objectRegistry.starMeter.SetMeterForValue(_baseScore);
		}
	}

	/// <summary>
	/// Only the first call stores the UI camera position; later board starts keep that value, which
	/// is the home the camera tweens back to and the offset for the clamp.
	/// </summary>
	void EnsureOriginalCameraPositionIsStored ()
	{
		var uiCamera = gameObject.GetComponent<tk2dUIManager>().UICamera;
		_originalCameraPosition = _cameraPositionStored ? _originalCameraPosition : uiCamera.transform.localPosition;
		_cameraPositionStored = true;
	}

	/// <summary>
	/// With no pegs left, fever goes UltraExtreme if every objective is met; otherwise the level
	/// finishes, except in the egg or thing style.
	/// </summary>
	public void OnPegTouched (Peg peg, PhysShape toucher)
	{
		if (Managers.pegManager.GetNumberOfPegsLeft() <= 0) {
			if (Managers.objectivesManager.AreAllObjectivesSatisfied()) {
				SetFeverMode (Mode.UltraExtreme, peg);
			} else if (feverStyle != Style.EggOrThingObjective) {
				Managers.boardManager.FinishLevel (false, "secondary_objectives");
			}
		} else {
			if (feverStyle == Style.OriginalPeggle) {
				bool shouldActivate = false;
				// With a primary objective other than clear-board, touching a red peg once no red
				// pegs remain triggers Extreme fever.
				if (Managers.objectivesManager.GetPrimaryObjective() is ClearBoardObjective) {
					shouldActivate = Managers.pegManager.GetNumberOfPegsLeft() <= 0;
				} else {
					shouldActivate = peg.type == Peg.Type.Red && Managers.pegManager.GetNumberOfRedPegsLeft() <= 0;
				}
				if (shouldActivate) {
					SetFeverMode (Mode.Extreme, peg);
				}
			}
		}
	}

	/// <summary>
	/// Ignores Inactive, the current mode, non-final series levels and boss battles. Going from
	/// Inactive to active runs the one-time activation, while moving from Extreme to UltraExtreme
	/// only refreshes the bonus text. The peg may be null, as it is from OnAllObjectivesSatisfied.
	/// </summary>
	void SetFeverMode(FeverManager.Mode newMode, Peg peg) {
		if (newMode != FeverManager.Mode.Inactive && newMode != _feverMode
			    && !SharedManagers.levelManager.isNonFinalLevelInSeries() && !Managers.bossBattleManager.isBossBattleActive) {
			FeverManager.Mode oldMode = _feverMode;
			_feverMode = newMode;

			// first time activate
			if (oldMode == FeverManager.Mode.Inactive && _feverMode != FeverManager.Mode.Inactive) {
				Managers.soundManager.HandleCameraZoom(State.FeverZoomOut);
				Managers.objectRegistry.bucket.Deactivate();
				Managers.objectRegistry.bonusBuckets.Activate();
				// Only these two styles choose a fever ball; the egg or thing style keeps whatever
				// _feverBall already holds, such as a dropping thing.
				if (_feverStyle == Style.OriginalPeggle || _feverStyle == Style.StyleShotObjective) {
					if (_feverBall == null) {
						// Without a peg the ball search is measured from the world origin.
						Vector3 pegCenter = peg != null ? peg.transform.position : Vector3.zero;
						Ball closestBall = Managers.boardManager.GetClosestBallToPoint(pegCenter);
				
						if (closestBall != null) {
							_feverBall = closestBall.gameObject;
						}
					}
			
					if (_feverBall != null) {
						var swarmEmitters = _feverBall.GetComponents<SwarmingEmitter>();
						foreach (var swarmEmitter in swarmEmitters) {
							swarmEmitter.enabled = true;
						}
					}
				}

				Managers.cameraFXManager.ShadeLevel(feverShadeTime, feverShadeColor);
				// Queued here, but ZoomOutFever holds its body until both the zoom-in and the
				// shake have finished.
				ZoomOutFever();
				BeginCameraShake();
		
				if (peg != null) {
					Managers.effectManager.PlayParticleEffect(explosionEffect, peg.transform.position);
				}
		
				DoAutoBonusShots();
			}
	
			if (_feverMode == FeverManager.Mode.UltraExtreme) {
				Managers.objectRegistry.bonusBuckets.UpdateBonusText();
				Managers.objectRegistry.ultraExtremeFeverText.Activate(_feverMode);			
			}
		}
	}
	
	/// <summary>
	/// Completion is scheduled after cameraShakeTime, the same duration given to the shake itself.
	/// </summary>
	void BeginCameraShake() {
		this.InvokeAsync(cameraShakeTime, OnCameraShakeComplete);
		Managers.cameraFXManager.DoCameraShake(cameraShakeAmount, 0, cameraShakeTime);

		if (!Managers.bossBattleManager.isBossBattleActive) {
			Managers.objectRegistry.masterTVScreen.OnFeverHit();
		}
	}
	
	/// <summary>
	/// Sets the flag ZoomOutFever's condition waits on and queues ZoomOutFever again.
	/// </summary>
	void OnCameraShakeComplete() {
		_cameraShakeComplete = true;
		ZoomOutFever();
	}

	/// <summary>
	/// Physics pause freezes the state machine; only Default and ZoomIn need per-frame work, and
	/// the other states advance through tween callbacks.
	/// </summary>
	void Update () {
		if ( Managers.physLibManager.paused )
		{
			return;
		}
		
		switch (_state) {
		case State.Default:
			UpdateDefault ();
			break;
		case State.ZoomIn:
			UpdateZoomIn ();
			break;
		}
	}

	/// <summary>
	/// Egg hatcher and drop-the-thing objectives share a style, but _eggObjective is non-null only
	/// for the egg hatcher, which the egg-specific checks depend on.
	/// </summary>
	void InitFeverStyle ()
	{
		LevelObjective objective = Managers.objectivesManager.GetPrimaryObjective();

		if (objective is EggHatcherObjective || objective is DropTheThingObjective) {
			_feverStyle = Style.EggOrThingObjective;
			_eggObjective = objective as EggHatcherObjective;
		}
		else if(objective is StyleShotObjective){
			_feverStyle = Style.StyleShotObjective;
		} else {
			_feverStyle = Style.OriginalPeggle;
		}
	}

	/// <summary>
	/// Each frame in Default, looks for a ball about to hit the last target or a last falling thing
	/// and starts the slowdown if one is found.
	/// </summary>
	void UpdateDefault() {
		if (_feverEnabled) {
			Ball closestBallThatMightCollideWithLastItem = null;
			_inDroppingSlowdown = false;
			
			switch(_feverStyle) {
			
			case Style.EggOrThingObjective:
				closestBallThatMightCollideWithLastItem = GetClosestBallThatMightHitLastEgg();
			
				EggNet eggNet = (EggNet)SharedManagers.boostManager.boosts[12];
			
				// A dropping slowdown is considered only when no ball is predicted to hit the last
				// egg and the egg net boost is not activated.
				if(closestBallThatMightCollideWithLastItem == null && !eggNet.IsActivated()) {
					_feverBall = GetLastDroppingThing();
					if(_feverBall != null) {
						_inDroppingSlowdown = true;
					}
				}
			
				break;
			
			case Style.OriginalPeggle:

				if(ShouldCheckForLastPegCollision()) {
					
					closestBallThatMightCollideWithLastItem = GetClosestBallThatMightHitLastPeg();
				}
			
				break;
			}
		
			if(closestBallThatMightCollideWithLastItem != null || _inDroppingSlowdown) {
				StartFeverSlowdown (_inDroppingSlowdown ? maxDroppableSlowdownFactor : maxSlowdownFactor, closestBallThatMightCollideWithLastItem);
			}
		}
	}
	
	/// <summary>
	/// Returns a value only before fever, in Default, and while the shot-complete lock is held; the
	/// object comes from the primary DroppableObjective, otherwise null.
	/// </summary>
	private GameObject GetLastDroppingThing() {
		GameObject lastDroppingThing = null;
		if((_feverMode == Mode.Inactive) && (state == State.Default) && Managers.boardManager.shotCompleteLock.IsLocked()) {
			
			DroppableObjective primaryObjective = Managers.objectivesManager.GetPrimaryObjective() as DroppableObjective;
			
			if(primaryObjective != null) {
				lastDroppingThing = primaryObjective.AreAllThingsAboutToBeDropped();
			}
			
		}
		
		return lastDroppingThing;
	}
	
	/// <summary>
	/// Callers reach this only after ShouldCheckForLastPegCollision found at least one peg, so
	/// _lastPegs[0] exists. The ball closest to that first peg is tested, and balls in a warp are
	/// ignored.
	/// </summary>
	private Ball GetClosestBallThatMightHitLastPeg() {
		Ball closestBallThatMightCollideWithLastPeg = null;

		Ball closestBallToLastPeg = Managers.boardManager.GetClosestBallToPoint (_lastPegs [0].transform.position);
		
		if (closestBallToLastPeg && !closestBallToLastPeg.isInWarp
			&& WillBallCollideWithLastPeg(closestBallToLastPeg.gameObject)) {
			
			closestBallThatMightCollideWithLastPeg = closestBallToLastPeg;
		}
		
		return closestBallThatMightCollideWithLastPeg;
	}
	
	/// <summary>
	/// Applies only during a shot in progress, with exactly one remaining egg that can hatch on its
	/// next hit.
	/// </summary>
	private Ball GetClosestBallThatMightHitLastEgg() {
		Ball closestBallThatMightCollideWithLastEgg = null;
		
		if(_eggObjective != null 
			&& Managers.boardManager.state == BoardManager.State.ShotInProgress
			) {
			
			List<EggHatcher> remainingEggs = _eggObjective.GetRemainingEggs();
			
			if(remainingEggs.Count == 1 && remainingEggs[0] != null) {
				
				EggHatcher lastEgg = remainingEggs[0];

				if(lastEgg.CanHatchNextHit()) {
			
					Ball closestBallToLastEgg = Managers.boardManager.GetClosestBallToPoint (lastEgg.transform.position);
					
					if (closestBallToLastEgg && !closestBallToLastEgg.isInWarp
						&& WillBallCollideWithLastEgg(closestBallToLastEgg.gameObject)) {
						
						closestBallThatMightCollideWithLastEgg = closestBallToLastEgg;
					}
				}
			}
		}
		
		return closestBallThatMightCollideWithLastEgg;
	}
	
	/// <summary>
	/// Counts all pegs for a clear-board objective and red pegs otherwise. During a shot with two
	/// or fewer left, it rebuilds _lastPegs from the untouched ones and returns true only if there
	/// is at least one and every one can be touched; e.g. two red pegs with one not touchable gives
	/// false.
	/// </summary>
	private bool ShouldCheckForLastPegCollision()
	{
		bool shouldCheck = false;
		
		bool isTypeClear = Managers.objectivesManager.GetPrimaryObjective() is ClearBoardObjective;
		PegManager pegManager = Managers.pegManager;
		int numPegs = isTypeClear ? pegManager.GetNumberOfPegsLeft() : pegManager.GetNumberOfRedPegsLeft();
	
		if ( ( Managers.boardManager.state == BoardManager.State.ShotInProgress ) && ( numPegs <= 2 ) )
		{		
			List<Peg> pegList = isTypeClear ? pegManager.allPegsAndBricks : pegManager.redPegsAndBricks;
			_lastPegs.Clear();
			
			int numPegListItems = pegList.Count;
			for (int index=0; index < numPegListItems; ++index)
			{
				Peg peg = pegList[index];
				if ( !peg.IsTouched() )
				{
					_lastPegs.Add(peg);
				}
			}
			
			int count = _lastPegs.Count;
		
			shouldCheck = ( count > 0 );
			for ( int ii = 0; ii < count; ++ii )
			{
				shouldCheck &= (_lastPegs[ii] != null);
				shouldCheck &= _lastPegs[ii].CanBeTouched();
			}
		}

		return shouldCheck;
	}

	/// <summary>
	/// Divides the factor by the ball's speed relative to the baseline, then clamps it. E.g. 0.3 at
	/// speed 20 with baseline 10 gives 0.15; with max 0.1, min 1.0 and multiplier 2, Min(0.15,
	/// 0.2), Min(.., 1.0) and Max(.., 0.1) leave 0.15. A speed of zero gives infinity, which the
	/// first Min caps.
	/// </summary>
	float AdjustSlowdownFactor (float desiredSlowdownFactor, Ball closestBall)
	{
		if (allowDynamicSlowdownTime && !_inDroppingSlowdown) {
			float currentVelocity = closestBall.GetPhysShape ().GetVelocity ().Magnitude ();
			desiredSlowdownFactor /= currentVelocity / dynamicSlowdownBaselineVelocity;
			desiredSlowdownFactor = Math.Min (desiredSlowdownFactor, maxSlowdownFactor * dynamicSlowdownFactorMultiplier);
			desiredSlowdownFactor = Math.Min (desiredSlowdownFactor, minSlowdownFactor);
			desiredSlowdownFactor = Math.Max (desiredSlowdownFactor, maxSlowdownFactor);
		}
		return desiredSlowdownFactor;
	}
	
	/// <summary>
	/// Enters ZoomIn, makes the ball the fever ball with a trail, starts the zoom-in, and tweens
	/// physics speed from minSlowdownFactor to the adjusted factor.
	/// </summary>
	void StartFeverSlowdown(float desiredSlowdownFactor, Ball closestBall) {
	
		desiredSlowdownFactor = AdjustSlowdownFactor (desiredSlowdownFactor, closestBall);
		
		UpdateFeverState(State.ZoomIn);
		Managers.soundManager.HandleCameraZoom(_state);
		if(closestBall != null) {
			_feverBall = closestBall.gameObject;
			closestBall.GetComponent<Ball>().StartFeverTrail();
		}
		
		_cameraShakeComplete = false;
		DoZoomInTween();
		// Reset so DoSlowdownTween, which starts from the current value, begins at
		// minSlowdownFactor.
		_currentSlowdownFactor = minSlowdownFactor;
		DoSlowdownTween(desiredSlowdownFactor, slowdownTime);

		if (!Managers.bossBattleManager.isBossBattleActive) {
			Managers.objectRegistry.masterTVScreen.GetComponent<SlideInAndOut>().SlideIn(true);
			Managers.objectRegistry.masterTVScreen.OnFeverNervous();
		}

		Managers.objectRegistry.feverUICamera.enabled = true;
	}

	/// <summary>
	/// Collects the physics components of still-untouched last pegs. It runs a near-miss pass with
	/// the enlarged radius and then an exact pass, and either one succeeding counts; with no
	/// targets both passes return false.
	/// </summary>
	bool WillBallCollideWithLastPeg(GameObject closestBall) {
		int pegCount = _lastPegs.Count;
		_targetPhysics.Clear();
		for (int pegIndex = 0; pegIndex < pegCount; pegIndex++) {
			
			var phys = (_lastPegs[pegIndex] != null) ? _lastPegs[pegIndex].GetComponent<PegglePhysicsComponent>() : null;
			if( phys is Peg ) {
				Peg pegphys = (Peg)phys;
				if (pegphys.IsTouched()) {
					continue;
				}
				_targetPhysics.Add(phys);
			}
			
		}

		return WillBallCollideWithTargets(closestBall, _targetPhysics, true) || WillBallCollideWithTargets(closestBall, _targetPhysics, false);
	}
	
	/// <summary>
	/// Returns false unless exactly one non-null egg remains.
	/// </summary>
	bool WillBallCollideWithLastEgg(GameObject closestBall) {
		
		List<EggHatcher> remainingEggs = _eggObjective.GetRemainingEggs();
		
		if(remainingEggs.Count != 1 || remainingEggs[0] == null) {
			return false;
		}
		
		_targetPhysics.Clear();
		EggHatcher lastEgg = remainingEggs[0];
		_targetPhysics.Add((lastEgg).GetComponent<PegglePhysicsComponent>());
		
		return WillBallCollideWithTargets(closestBall, _targetPhysics, true) || WillBallCollideWithTargets(closestBall, _targetPhysics, false);
	}

	/// <summary>
	/// Returns true only if the cloned ball touches every target at least once within
	/// lookAheadTime. E.g. with two targets, the first hit gives flags [true, false] and false, and
	/// a later hit on the second gives true, which stays true.
	/// </summary>
	bool WillBallCollideWithTargets(GameObject closestBall, List<MonoBehaviour> targets, bool lookForNearMiss = false) {
		bool isColliding = false;
		PhysWorld world = Managers.physLibManager.GetWorld();
		PhysShapeCircle ballShape = null;

		int count = targets.Count;
		_targetsHit.Clear();
		for ( int targetIndex=0; targetIndex<count; ++targetIndex )
		{
			_targetsHit.Add( false );
		}

		List<Ball> ballList = Managers.boardManager.GetBallList();
		int ballCount = ballList.Count;

		// Every ball shape is pulled from the world so the clone meets only non-ball shapes; both
		// exits below add them all back.
		for ( int ballIndex = 0; ballIndex < ballCount; ++ballIndex)
		{
			Ball ball = ballList[ballIndex];
			PhysShapeCircle shape = (PhysShapeCircle)(ball.GetPhysShape());
			world.RemoveShape(shape);
			if(ball.gameObject == closestBall) {
				ballShape = shape;
			}
		}
		
		// The given ball has no shape in the list, so the world is restored and no collision is
		// predicted.
		if(ballShape == null) {
			for ( int ball = 0; ball < ballCount; ++ball )
			{
				world.AddShape(ballList[ball].GetPhysShape());
			}
			return false;
		}

		PhysShapeCircle simulatedPhysShape = world.CreateShape_Circle(true);
		simulatedPhysShape.SetRadius(ballShape.GetRadius() * (lookForNearMiss ? lookAheadBallRadiusMultiplier : 1.0f));
		simulatedPhysShape.SetVelocity(ballShape.GetVelocity());
		simulatedPhysShape.SetPos(ballShape.GetPos());
		simulatedPhysShape.SetMass(ballShape.GetMass());
		simulatedPhysShape.SetRestitution(ballShape.GetRestitution());
		simulatedPhysShape.SetActive(true);

		// Steps match the real physics step; e.g. 0.02 with lookAheadTime 1.0 gives 50 simulated
		// steps.
		float timeStepForTestUpdate = UnityEngine.Time.fixedDeltaTime * Managers.physLibManager.timeStepMultiplier;
		float time = 0.0f;

		while(time < lookAheadTime) {
			SexyVector2 manifold = new SexyVector2();
			_collisionObjectSet.Clear();
			
			// Advances only the clone and fills _collisionObjectSet with what it touched this
			// step.
			bool hit = world.UpdateOneBall(timeStepForTestUpdate, simulatedPhysShape, ref manifold, _collisionObjectSet);
			if(hit) {

				foreach (MonoBehaviour obj in _collisionObjectSet) {
					_targetToMatch = obj;
					int foundTargetIndex = targets.FindIndex(DoesPhysicsMatchTarget);
					_targetToMatch = null;
					
					if(foundTargetIndex >= 0) {

						_targetsHit[foundTargetIndex]=true;
						isColliding = true;
						for( int targetIndex=0; targetIndex<count; ++targetIndex ) {
							isColliding &=  _targetsHit[targetIndex];
						}

						if(isColliding) {
							// Leaves only the foreach; the simulation keeps stepping until
							// lookAheadTime.
							break;
						}
					}
				}
			}

			time += timeStepForTestUpdate;
		}

		world.RemoveShape(simulatedPhysShape);
		for ( int ball = 0; ball < ballCount; ++ball )
		{
			world.AddShape(ballList[ball].GetPhysShape());
		}
		
		return isColliding;
	}
	
	bool DoesPhysicsMatchTarget(MonoBehaviour mb) {
		return mb == _targetToMatch;
	}

	/// <summary>
	/// Stops any tween on the main camera, such as a MoveTo back home, then tweens zoom from 1 to
	/// zoomFactor, calling back into this object each update and on completion.
	/// </summary>
	void DoZoomInTween () {
		_zoomInNotActive = false;
		Hashtable tweenProperties = new Hashtable ();
		tweenProperties.Add ("from", 1.0f);
		tweenProperties.Add ("to", zoomFactor);
		tweenProperties.Add ("time", zoomInTime);
		tweenProperties.Add("easetype", zoomInEaseType);
		tweenProperties.Add ("onupdate", "OnZoomTweenUpdate");
		tweenProperties.Add ("onupdatetarget", gameObject);
		tweenProperties.Add ("oncomplete", "OnZoomInTweenComplete");
		tweenProperties.Add ("oncompletetarget", gameObject);
		iTween.Stop (Camera.main.gameObject);
		iTween.ValueTo (gameObject, tweenProperties);
	}
	
	/// <summary>
	/// Starts from the current factor, so consecutive slowdown tweens continue without a jump.
	/// </summary>
	void DoSlowdownTween (float slowdownTo, float time) {
		Hashtable tweenProperties = new Hashtable ();
		tweenProperties.Add ("from", _currentSlowdownFactor);
		tweenProperties.Add ("to", slowdownTo);
		tweenProperties.Add ("time", time);
		tweenProperties.Add ("onupdate", "OnSlowdownTweenUpdate");
		tweenProperties.Add ("onupdatetarget", gameObject);
		iTween.ValueTo (gameObject, tweenProperties);
	}
	
	/// <summary>
	/// Pushes each tweened factor into the physics time step.
	/// </summary>
	void OnSlowdownTweenUpdate(float newSlowdownFactor) {
		_currentSlowdownFactor = newSlowdownFactor;
		Managers.physLibManager.ApplyTimeStepModifier(_currentSlowdownFactor);
	}
	
	/// <summary>
	/// Drives the UI camera size as 10 / zoom and refollows the target at every step.
	/// </summary>
	void OnZoomTweenUpdate (float newZoomFactor)
	{
		_currentZoomFactor = newZoomFactor;

		var uiCamera = gameObject.GetComponent<tk2dUIManager>().UICamera;
		uiCamera.camera.orthographicSize = 10 / newZoomFactor;
		
		UpdateCameraTarget();
	}
	
	/// <summary>
	/// If fever was activated during the zoom-in, the fever zoom-out follows.
	/// </summary>
	void OnZoomInTweenComplete () {
		_zoomInNotActive = true;
		if (_feverMode != Mode.Inactive) {
			ZoomOutFever ();
		}
	}

	/// <summary>
	/// Checks in order: a secondary cannon ready to shoot is always a miss; OriginalPeggle repeats
	/// the peg prediction; a dropping slowdown misses when the shot lock is released or the egg
	/// objective failed; otherwise the last-egg prediction decides.
	/// </summary>
	bool CalculateMissCondition ()
	{
		if (Managers.boardManager.state == BoardManager.State.ReadyToShootFromSecondaryCannon) {
			return true;
		}
		else if(_feverStyle == Style.OriginalPeggle) {
			return !WillBallCollideWithLastPeg (_feverBall);
		} else if(_inDroppingSlowdown) {

			return !Managers.boardManager.shotCompleteLock.IsLocked()
				|| ( (_eggObjective != null) && (_eggObjective.IsEggHatcherObjectiveFailed()));
		}

		return _eggObjective != null && !WillBallCollideWithLastEgg (_feverBall);
	}

	/// <summary>
	/// The camera follows every frame, but the miss test stops once fever is active and is acted on
	/// only after the zoom-in tween has ended.
	/// </summary>
	void UpdateZoomIn ()
	{
		UpdateCameraTarget ();
		
		if (_feverMode != Mode.Inactive) {
			return;
		}

		bool miss = CalculateMissCondition ();
		
		if (_zoomInNotActive && miss) {
			UpdateFeverState(State.MissZoomOut);
			Managers.soundManager.HandleCameraZoom(_state);
			DoZoomOutTween (missZoomOutTime, "OnZoomOutMissTweenComplete");
			DoSlowdownTween (1.0f, missZoomOutTime);

			if(_feverBall != null) {
				Ball ballComponent = _feverBall.GetComponent<Ball>(); 
				// The Ball is captured now because OnZoomOutMissTweenComplete clears _feverBall
				// before this delayed call runs.
				this.InvokeAsync(missZoomOutTime, () => {
					if(ballComponent != null) {
						ballComponent.StopFeverTrail();
					}
				});
			}
		}
	}

	/// <summary>
	/// For OriginalPeggle, aims halfway between the ball and the average of the last pegs; e.g. a
	/// ball at (0,0) and pegs at (2,0) and (4,0) average to (3,0) and give (1.5,0). Null pegs count
	/// as the ball's position. Other styles follow the ball, or hold still without one.
	/// </summary>
	void UpdateCameraTarget() {
		if (_feverBall != null) {
			_feverBallPosition = _feverBall.transform.position;
		}else{
			// A destroyed Unity object compares equal to null; clearing the field drops it, while
			// _feverBallPosition keeps its last position.
			_feverBall = null;
		}
		Transform cameraTransform = Camera.main.transform;
		Vector3 cameraTarget;
		if (_feverStyle == Style.OriginalPeggle) {
			
			Vector3 lastPegPos = _feverBallPosition; //for debugging sake
			if(_lastPegs.Count > 0) {
				lastPegPos = Vector3.zero;
				for(int i=0; i<_lastPegs.Count; i++) {
					if(_lastPegs[i] == null) {
						lastPegPos +=  _feverBallPosition; //for debugging sake
					}else{			
						lastPegPos += _lastPegs[i].transform.position;
					}
				}
				lastPegPos *= 1/((float)_lastPegs.Count);
			}
			
			cameraTarget = _feverBallPosition + (lastPegPos - _feverBallPosition) * 0.5f;
			cameraTarget += _cameraShakeDisplacement;
		} else if (_feverBall != null) {
			cameraTarget = _feverBallPosition;
		}else{
			cameraTarget = cameraTransform.position; //for debugging sake
		}

		// handles the case where the ball leaves the board after the transition ended	
		// resize ortho size zooms in/out relative to the center of the viewport so the above algorithm for camera transition would not match up with the camera position after the tween
		if (_state == State.FeverZoomOut) {
			// Moves only 1% of the remaining offset per call; e.g. an offset of 10 moves 0.1.
			cameraTarget = cameraTransform.position + (cameraTarget - cameraTransform.position) * 0.01f ;
		}

		cameraTransform.localPosition = new Vector3 (cameraTarget.x, cameraTarget.y, cameraTransform.localPosition.z);

		ApplyCameraConstraint ();
	}
	
	/// <summary>
	/// Keeps the zoomed view inside the unzoomed rectangle shifted by the stored home position.
	/// E.g. with x from -15 to 15 and a zoomed half width of 7.5, x is clamped to -7.5 to 7.5 plus
	/// home.x; at zoom 1 the camera is pinned to home.
	/// </summary>
	void ApplyCameraConstraint () {
		Transform cameraTransform = Camera.main.transform;
		
		Vector3 cameraPosition = cameraTransform.localPosition;
		float cameraHeight = Camera.main.orthographicSize;
		float cameraWidth = cameraHeight * Camera.main.aspect;
		float maxX = _cameraConstraint.xMax - cameraWidth + _originalCameraPosition.x;
		float minX = _cameraConstraint.xMin + cameraWidth + _originalCameraPosition.x;
		float maxY = _cameraConstraint.yMax - cameraHeight + _originalCameraPosition.y;
		float minY = _cameraConstraint.yMin + cameraHeight + _originalCameraPosition.y;
		cameraPosition.x = Mathf.Clamp(cameraPosition.x, minX, maxX);
		cameraPosition.y = Mathf.Clamp(cameraPosition.y, minY, maxY);
		
		cameraTransform.localPosition = cameraPosition;
	}
	
	/// <summary>
	/// Polls until both the zoom-in and the shake are finished, then tweens zoom back to 1 and
	/// physics speed to minSlowdownFactor.
	/// </summary>
	void ZoomOutFever () {
		// only run this if we are done zooming in.
		// because this is a delegate, you may get a weird feedback loop.
		// EX: INFO: Done Zooming in
		// Starting to zoom out
		// INFO: Done Zooming in.
		// We need to fire the next item in the function
		
		this.InvokeWhenConditionIsTrue(() => {
			UpdateFeverState(State.FeverZoomOut);
			DoZoomOutTween(feverZoomOutTime, "OnZoomOutFeverTweenComplete");
			DoSlowdownTween (minSlowdownFactor, feverZoomOutTime);

			if (!Managers.bossBattleManager.isBossBattleActive) {
				Managers.objectRegistry.ultraExtremeFeverText.Activate (_feverMode);
			}
		},() => {
			return _zoomInNotActive && _cameraShakeComplete;
		});
	}
	
	/// <summary>
	/// Tweens from the current zoom back to 1; the completion method name decides between the fever
	/// and miss outcomes.
	/// </summary>
	void DoZoomOutTween(float time, string completeFunction) {
		
		Hashtable tweenProperties = new Hashtable ();
		tweenProperties.Add ("from", _currentZoomFactor);
		tweenProperties.Add ("to", 1.0f);
		tweenProperties.Add ("time", time);
		tweenProperties.Add("easetype", zoomOutEaseType);
		
		tweenProperties.Add ("onupdate", "OnZoomTweenUpdate");
		tweenProperties.Add ("onupdatetarget", gameObject);
		
		tweenProperties.Add ("oncomplete", completeFunction);
		tweenProperties.Add ("oncompletetarget", gameObject);
		
		iTween.ValueTo (gameObject, tweenProperties);
	}
	
	/// <summary>
	/// Fever reaches its resting state and the camera moves home over one second.
	/// </summary>
	void OnZoomOutFeverTweenComplete () {
		UpdateFeverState(State.Fevering);
		iTween.MoveTo (Camera.main.gameObject, _originalCameraPosition, 1.0f);
	}
	
	/// <summary>
	/// Returns to Default with no fever ball so UpdateDefault can detect a new chance.
	/// </summary>
	void OnZoomOutMissTweenComplete () {
		UpdateFeverState(State.Default);
		_feverBall = null;

		if (!Managers.bossBattleManager.isBossBattleActive) {
			Managers.objectRegistry.masterTVScreen.OnFeverMiss();
		}
		iTween.MoveTo (Camera.main.gameObject, _originalCameraPosition, 1.0f);
	}

	/// <summary>
	/// Once fever is active and no fever ball, ball count or live balls remain, it starts the
	/// rainbow, or in a boss battle goes straight to the tally result. It then unsubscribes so this
	/// runs only once.
	/// </summary>
	void OnCrumbleComplete ()
	{
		BoardManager boardManager = Managers.boardManager;

		if (_feverMode != FeverManager.Mode.Inactive
			&& _feverBall == null
				&& boardManager.ballCount <= 0
					&& boardManager.GetBallList ().Count <= 0)
		{
			if (!Managers.bossBattleManager.isBossBattleActive) {
				Managers.objectRegistry.feverRainbow.Activate ();
			}

			else {
				OnFeverScoreTallyComplete ();
			}


			Managers.pegManager.OnCrumbleComplete -= OnCrumbleComplete;
		}
	}
	
	public void OnFeverRainbowReadyForStars() {
		Managers.objectRegistry.feverScoreTally.Activate();
		Managers.objectRegistry.feverStarUI.Activate();
	}
	
	public void OnFeverScoreTallyComplete () {
		Managers.cameraFXManager.UnshadeLevel(feverShadeTime);
		if (Managers.bossBattleManager.isBossBattleActive) {
			Managers.bossBattleManager.CompareScores ();
		} else {
			// Any active star threshold counts as success when the level is completed.
			bool starThresholdWasReached = Managers.objectRegistry.starMeter.activeThresholds > 0;
			Managers.boardManager.OnLevelComplete (starThresholdWasReached, "threshold");
		}
	}

	/// <summary>
	/// The egg or thing style converts the balls in play into bonus shots, at least one; e.g. 3
	/// live balls are destroyed and both the ball count and the shooter's remaining balls rise by
	/// 3.
	/// </summary>
	void DoAutoBonusShots() {
		
		if(_feverStyle == Style.EggOrThingObjective) {
			List<Ball> ballList = Managers.boardManager.GetBallList();
			int bonusShots = System.Math.Max(1, ballList.Count);
			Managers.boardManager.DestroyActiveBalls();
			Managers.boardManager.AlterBallCount(bonusShots);
			
			for(int i=0; i<bonusShots; i++) {
				Managers.objectRegistry.primaryShooter.IncrementRemainingBalls();
			}
		}

		if (this.preAutoBonusShotEvent != null) {
			this.preAutoBonusShotEvent();
		}

		StartCoroutine(AutoBonusShotsCoroutine ());
	}

	/// <summary>
	/// Forces the board into ShotInProgress and holds shotCompleteLock until the last bonus ball is
	/// fired, one ball per current ballCount entry.
	/// </summary>
	IEnumerator AutoBonusShotsCoroutine ()
	{
		BoardManager boardManager = Managers.boardManager;
		
		// Old boards retain the secondary shooter state which can cause major problems with auto bonus shots if left unchanged
		// See vertical challenge where the secondary is left on by default...
		if (Managers.objectRegistry.activeShooter != Managers.objectRegistry.primaryShooter)
		{
			Managers.objectRegistry.activeShooter.Shoot (true, true);
		}
		
		if (boardManager.state != BoardManager.State.ShotInProgress) {
			boardManager.SetState(BoardManager.State.ShotInProgress);
		}
		
		boardManager.isFiringAutoBonusShots = true;
		boardManager.shotCompleteLock.Acquire (this);
		// ballsToShoot is a snapshot; the pending count is raised by the same amount and lowered
		// by one per shot.
		int ballsToShoot = boardManager.ballCount;
		boardManager.IncrementPendingBallCount (ballsToShoot);
		EggHatcherObjective eggHatcherObjective = Managers.objectivesManager.GetPrimaryObjective () as EggHatcherObjective;
		// An egg objective waits for its hatcher count to reach zero; other objectives wait a
		// fixed delay.
		if (eggHatcherObjective != null) {
			while (eggHatcherObjective.GetRemainingHatchersCount () > 0) {
				yield return null;
			}
		} else {
			yield return new WaitForSeconds(autoBonusShotNonEggStartDelay);
		}
		
		bool positive = true;
		float degreesPerBall = 0;
		int ballsShot = 0;
		
		
		
		// Spreads shots alternately to each side. E.g. 5 balls with maxAutoShotAngle 30 gives
		// cycles ceil(4 / 2) = 2 and 15 degrees per ball, so Rotate receives
		// firstAutoBonusShotDegrees, then -15, 30, -45 and 60.
		if (ballsToShoot > 1) {
			int cycles = (int)Math.Ceiling((double)((ballsToShoot-1)/2f));
			degreesPerBall = maxAutoShotAngle/cycles;
		} 
		
		
		Shooter shooter = Managers.objectRegistry.primaryShooter;
		// The aim is reset to identity before the first shot.
		shooter.rotationPoint.transform.localRotation = Quaternion.identity;
		while ( ballsToShoot > 0 ) {
			float degrees = ballsShot * degreesPerBall * (positive ? 1 : -1);
			if (ballsShot == 0) {
				degrees = firstAutoBonusShotDegrees;
			}
			shooter.Rotate(degrees, true, maxAutoShotAngle);
			shooter.SpawnNextBall(null, feverBallSpriteName, true);
			shooter.Shoot(true, true);
			Managers.cameraFXManager.DoCameraShake(0.15f, 0.1f, 0.2f);
			boardManager.DecrementPendingBallCount(1);
			boardManager.AlterBallCount(-1);
			ballsShot++;
			ballsToShoot--;
			positive = !positive;
			yield return new WaitForSeconds(autoBonusShotsDelay);
		}
		
		boardManager.shotCompleteLock.Release (this);
	}
}
