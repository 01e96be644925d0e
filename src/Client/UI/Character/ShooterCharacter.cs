/*
 * Drives the shooter character's animations and facing from board, master power and fever events.
 * Start subscribes to the managers' events, while Update polls the fever manager. Idle runs as a
 * chain in which each PlayIdle starts WaitAndPlayIdleCoroutine, which calls PlayIdle again after
 * the clip's length; the active power animation loops the same way through
 * WaitAndPlayPowerAnimation. The flags _powerActive, _feverActive and _forceIdleUntilStateChange
 * decide which chain may continue: idle is skipped while a power is active outside fever unless
 * forced, and the power animation never plays during fever. One character model per master power
 * is instantiated, cached and shown under characterRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShooterCharacter : MonoBehaviour {

	// Constants
	private const float DEGREES_TO_RADIANS = Mathf.PI / 180;
	private enum CharacterDirection {
		Left,
		Right
	}

	// Interface objects
	public GameObject rotationPoint;
	public MeshFilter backingSpriteMeshFilter;
	public GameObject characterRoot;
	public Color orbColor = new Color(0.25f, 0.625f, 1f);
	
	// Configurable values
	public float headTurnAngleThreshold;
	public int idleMinimumRepeats;
	public int idleMaximumRepeats;
	public float activePowerAnimationLengthMin;
	public float activePowerAnimationLengthMax;
	
	// Helper values
	private float _prevRotation;
	private bool _powerActive;
	private bool _feverActive;
	private CharacterAnimation _characterAnimation;
	private Coroutine _nextIdleCoroutine;
	private bool _forceIdleUntilStateChange;
	/// <summary>
	/// Entries can outlive their objects, so lookups also check for a destroyed (null) value.
	/// </summary>
	private Dictionary<MasterPowersManager.MasterPowerID, CharacterAnimation> _cachedAnimations = new Dictionary<MasterPowersManager.MasterPowerID, CharacterAnimation>();
	private BoardManager.State _currentBoardState;
	
	private MasterPowersManager.MasterPowerID _currentMaster;
	private CharacterDirection _characterDirection;

	#region Init
	
	private void Start() {
		SetColor(orbColor);
		UpdateDirection();
		Managers.masterPowersManager.OnMasterPowerActivate += OnMasterPowerActive;
		Managers.masterPowersManager.OnMasterPowerDeactivate += OnMasterPowerInactive;
		Managers.masterPowersManager.OnMasterChanged += OnMasterChanged;
        
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
	}

	private void OnBoardStateChanged(BoardManager.State currentState) {
		_forceIdleUntilStateChange = false;
		_currentBoardState = currentState;
		// Switches straight to idle, which PlayIdle turns into the nervous pose when pegs refill
		// or only one ball is left.
		if (currentState == BoardManager.State.RefillPegs || (currentState == BoardManager.State.ReadyToShoot && Managers.boardManager.ballCount <= 1)) {
			InterruptAndPlayIdle();
		}
    }

	private void OnMasterChanged() {
		if (Managers.masterPowersManager.currentMasterPower.IsActive()) { // After this update tick, power will be active
			// Clearing the flag lets OnMasterPowerActive pass its guard and restart the power
			// animation for the new master, even if the previous master's power was already
			// active.
			_powerActive = false;
			OnMasterPowerActive();
		} else {
			OnMasterPowerInactive();
		}
	}

	private void SetColor(Color color) {
		// Writes vertex colors into the shared mesh asset, so every renderer using that mesh gets
		// the same color.
		Mesh mesh = backingSpriteMeshFilter.sharedMesh;
		Color[] colors = new Color[mesh.vertices.Length];
		for(int i = 0; i < colors.Length; i++)
			colors[i] = color;
		mesh.colors = colors;
	}
	
	#endregion
	
	private void Update() {
		if (!_feverActive && Managers.feverManager.IsFeverModeActive()) {
			OnFeverActive();
		} else if (_feverActive && !Managers.feverManager.IsFeverModeActive()) {
			OnFeverInactive();
		}
	}

	public void PlayAnimationState(CharacterAnimation.State animState, bool forceIdleUntilStateChange=false) {
		// Coroutines are started by name so they can be stopped by name here; stopping both keeps
		// either chain from overriding the requested state.
		StopCoroutine("WaitAndPlayIdleCoroutine");
		StopCoroutine("WaitAndPlayPowerAnimation");
		// Play returns how long to wait before the idle chain resumes.
		float nextIdleDelay = _characterAnimation.Play(animState);
		_nextIdleCoroutine = StartCoroutine("WaitAndPlayIdleCoroutine", nextIdleDelay);
		_forceIdleUntilStateChange = forceIdleUntilStateChange;
	}

    public void OnFeverActive() {
        if (!_feverActive) {
            _feverActive = true;
            // PlayIdle ignores an active power while fever is on, so this replaces the power
            // animation with idle.
            InterruptAndPlayIdle();
        }
	}

    public void OnFeverInactive() {
        _feverActive = false;
        StopCoroutine("WaitAndPlayPowerAnimation");
        // Restarts the power loop when fever ends; PlayActivePowerAnimation does nothing if no
        // power is active.
        PlayActivePowerAnimation();
    }
    
    public void OnMasterPowerActive() {
        if (!_powerActive) {
            _powerActive = true;
			PlayActivePowerAnimation();
		}
	}

    public void OnMasterPowerInactive() {
        _powerActive = false;
            
		// Interrupt idle animation
		InterruptAndPlayIdle();
	}
    
    public void UpdateDirection() {
		// z is converted to signed degrees and then to radians, so headTurnAngleThreshold is
		// compared in radians. The character turns only when the angle crosses the threshold since
		// the last call: with a threshold of 0.3, a previous value of 0.2 and a new value of 0.35,
		// it faces right.
		float z = rotationPoint.transform.rotation.eulerAngles.z;
		
		// Fix angle quirk (0 at top, decreases positive to CCW, -180 at top also)
		if (z > 180)
			z = z - 360;
		
		z = z * DEGREES_TO_RADIANS;
  
        if (_prevRotation < headTurnAngleThreshold && z >= headTurnAngleThreshold && _characterDirection != CharacterDirection.Right) {
			Transform parent = characterRoot.transform;
			Vector3 scale = parent.localScale;
			// The facing sign is inverted for characters whose animation already faces right.
			scale.x  = -Mathf.Abs(scale.x) * (Managers.masterPowersManager.currentMasterPower.isCharacterAnimationFacingRight ? -1f : 1f);
			parent.localScale = scale;
			_characterDirection = CharacterDirection.Right;
        } else if (_prevRotation > -headTurnAngleThreshold && z <= -headTurnAngleThreshold && _characterDirection != CharacterDirection.Left) {
			Transform parent = characterRoot.transform;
			Vector3 scale = parent.localScale;
			scale.x  = Mathf.Abs(scale.x) * (Managers.masterPowersManager.currentMasterPower.isCharacterAnimationFacingRight ? -1f : 1f);
			parent.localScale = scale;
			_characterDirection = CharacterDirection.Left;
        }
        
		_prevRotation = z;
    	
    }

	private void InterruptAndPlayIdle() {
		if (_nextIdleCoroutine != null) {
			StopCoroutine("WaitAndPlayIdleCoroutine");
			_nextIdleCoroutine = null;
		}
		PlayIdle();
	}

	private void PlayIdle() {
		// Idle yields to an active power outside fever unless a caller forced idle; with no
		// character loaded there is nothing to play.
		if ((_powerActive && !_feverActive && !_forceIdleUntilStateChange) || _characterAnimation == null) return;
		CharacterAnimation.State idleState = CharacterAnimation.State.Unknown;
		bool isNormalIdle = false;
		int idleRepeats = 1;

		const int nervousBallCount = 1;
		int ballCount = Managers.boardManager.ballCount;

		// Fever overrides nervousness; otherwise, a single ball left or a peg refill shows the
		// nervous pose.
		if (!_feverActive && (ballCount == nervousBallCount || _currentBoardState == BoardManager.State.RefillPegs)) {
			idleState = CharacterAnimation.State.ShooterNervous;
		} else {
			isNormalIdle = true;
		}

		if (isNormalIdle) {
			// Do idle logic
			if (_characterAnimation.GetState() == CharacterAnimation.State.ShooterIdle) {
				// Play variation
				idleState = CharacterAnimation.State.ShooterIdleVariation;
			} else {
				idleState = CharacterAnimation.State.ShooterIdle;
				// The integer overload of Random.Range excludes its maximum, so values 2 and 4
				// give 2 or 3 repeats.
				idleRepeats = UnityEngine.Random.Range(idleMinimumRepeats, idleMaximumRepeats);
			}
		}

		float animLen = _characterAnimation.Play(idleState);
		// For example, 3 repeats of a 1.5 s clip schedule the next idle choice after 4.5 s.
		float nextIdleDelay= idleRepeats * animLen;
		_nextIdleCoroutine = StartCoroutine("WaitAndPlayIdleCoroutine", nextIdleDelay);
	}

	private IEnumerator WaitAndPlayIdleCoroutine(float delay) {
		yield return new WaitForSeconds(delay);
		PlayIdle();
	}

    private IEnumerator WaitAndPlayPowerAnimation(float delay) {
        yield return new WaitForSeconds(delay);
        PlayActivePowerAnimation();
    }
    
    private void PlayActivePowerAnimation() {
        if (!_powerActive || _feverActive || _characterAnimation == null) return;
		_characterAnimation.Play(CharacterAnimation.State.ShooterActivePower);
		// Each power clip runs for a random time before it is replayed.
		float animLen = UnityEngine.Random.Range(activePowerAnimationLengthMin, activePowerAnimationLengthMax);
		StartCoroutine("WaitAndPlayPowerAnimation", animLen);
	}
    
	public void SetupCharacter(MasterPower newMaster, bool destroyPrevious=false) {
		// Selecting the current master again does nothing.
		if (newMaster.masterPowerID == _currentMaster) return;
		
		if (_characterAnimation != null) {
			// The old character is either destroyed and uncached, or only hidden so the cache can
			// show it again later.
			if (destroyPrevious) {
				// Destroy previous and remove from cache
				Destroy(_characterAnimation.gameObject);
				_cachedAnimations.Remove(_currentMaster);
			} else {
				_characterAnimation.gameObject.SetActive(false);
			}
        }
		
		_currentMaster = newMaster.masterPowerID;
		_characterAnimation = GetOrCreateCachedCharacter(newMaster);
		_characterAnimation.gameObject.SetActive(true);
	}

	public CharacterAnimation GetOrCreateCachedCharacter(MasterPower master) {
		MasterPowersManager.MasterPowerID masterID = master.masterPowerID;
		
		if (_cachedAnimations.ContainsKey(masterID) && _cachedAnimations[masterID] != null) { // Key might be left over, but object may have been destroyed
			return _cachedAnimations[masterID];
		}
		
		CharacterAnimation createdAnim = CreateNewCharacter(master);
		// New characters start hidden; SetupCharacter is what activates the chosen one.
		createdAnim.gameObject.SetActive(false);
		_cachedAnimations[masterID] = createdAnim;
		
		return createdAnim;
	}
	
	private CharacterAnimation CreateNewCharacter(MasterPower master) {
		GameObject characterObject = (GameObject)Instantiate(master.characterPrefab);
		Transform characterTransform = characterObject.transform;
		// The prefab's local position and scale are saved before reparenting and applied again
		// afterwards, so they become offsets relative to characterRoot rather than keeping the
		// world pose.
		Vector3 setPos = characterTransform.localPosition;
		Vector3 setScale = characterTransform.localScale;
		characterTransform.parent = characterRoot.transform;
		characterTransform.localPosition = setPos;
        characterTransform.localScale = setScale;

		CharacterAnimation newCharAnim = characterObject.GetComponent<CharacterAnimation>();

		// Boss characters get render queue -1 and have animation autoplay turned off.
		if (newCharAnim.isBossCharacter) {
			newCharAnim.SetRenderQueue(-1);
			Animation anim = characterObject.GetComponent<Animation>();
			anim.playAutomatically = false;
		}
		
		return newCharAnim;
	}

	public CharacterAnimation GetCharacterAnimation() {
		return _characterAnimation;
	}
}
