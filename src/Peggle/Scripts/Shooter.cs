using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

/**
 * 
 * Shooter allows the player to start trajectories and interact with them.
 * 
 * 
 */


public class Shooter : MonoBehaviour
{

	// game object we rotate to aim the cannon
	public GameObject rotationPoint;
	// game object we use as the origin for spawning balls
	public GameObject firePoint;
	// prefab for balls
	public GameObject ballPrefab;
	
	// One shooter can have 2 idle cannons: front-facing + back-facing
	public GameObject splitCannon;
	public GameObject splitCannonFirePoint;
	public GameObject splitCannonGuideHitObject;
	
	public GameObject cannonFrame; // normal cannon frame
	public GameObject masterFrame; // for master powers
	public GameObject bossFrame; // set this to cannon frame if not fighting the boss or to boss frame if fighting the boss
	public GameObject masterCover; // for opening and closingf the background
	
	// maximum degrees to wich the cannon can rotate on each side
	public float maxRotationDegrees = 110;
	public float maxRotationSideUp = 85F;
	public float maxRotationSideDown = 20F;

	// balls are shot initially at this speed
	public float ballVelocity;
	// Graphic scale for cannonball
	public float ballGraphicsScale = 0.65f;
	// Sphere collider radius for cannonballs for collision purposes
	public float ballColliderSize = 0.2f;
	// For testing smaller balls
	public float smallBallTestGraphicsScale = 0.45f;
	public float smallBallTestColliderSize = 0.13f;
	
	public tk2dSpriteAnimator cannonAnimator;
	public tk2dSpriteAnimator cannonAnimatorFront;
	public tk2dTextMesh masterPowerCounter;
	public tk2dSprite ballCounterBgSprite;
	public tk2dSprite ballTubeSprite;
	
	public GameObject guideHitObject;
	public GameObject guideHitSlimeFX;
	
	public float masterCoverTweenTime;
	public iTween.EaseType masterCoverOpenTweenEaseType;
	public iTween.EaseType masterCoverCloseTweenEaseType;

    public bool canCatchBall;

    public GameObject bjornCannonShotEffectPrefab;

    private float _ballCaptureRadius;

    /**
     * Variables, Properties, and Structs
     */

    // ball trail colours
    public Color shooterTrailStart = new Color(1f, 1f, 1f, 0.7f);
    public Color shooterTrailEnd = new Color(1f, 1f, 1f, 0.2f);
    public Color normalTrailStart = new Color(1f, 1f, 1f, 0.2f);
    public Color normalTrailEnd = new Color(1f, 1f, 1f, 0.2f);

	public Color guideHitColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);

	// Parameters for player ball's trajectory trail
	public float defaultTrailTimeLimit = 2f;
	public int defaultTrailMaxCollisions = 1;
	public float superGuideTrailTimeLimit = 6f;
	public int superGuideTrailMaxCollisions = 2;
	public float evilBjornTrailTimeLimit = 9f;
	public int evilBjornTrailMaxCollisions = 3;
	public float reaganingTrailTimeLimit = 25f;
	public int reaganingTrailMaxCollisions = 100;

    private GameObject _nextBall;

    private ShooterCharacter _character;

    public GameObject nextBall { get { return _nextBall; } }

    public ShooterCharacter character { get { return _character; } }
	
	public bool spawnBallAtStart = true;
	
	// shot refinement-related settings
	private int _shotRefinementIterationsToGo = -1;
	private float _shotRefinementQualityFraction = 1.0f;
	private float _shotRefinementAngularRange;
    public int shotRefinementIterationsTotal = 10;
    public int shotRefinementIterationsPerFrame = 10;
    public float playerShotRefinementAngularRange = 0.25f;
    public GameObject[] balls;
    public GameObject[] duelPlayerBalls;
    public GameObject[] duelBossBalls;
    private int _remainingBalls;
    private int _duelPlayerRemainingBalls;
    private int _duelBossRemainingBalls;
    public tk2dTextMesh freeBallText;
    public float freeBallTextTime;
    public float freeBallTextTweenY = 1f;
    private const string FreeBallTextKey = "FreeBallText";
    private int _freeBallTextCounter;
    private Vector3 _freeBallTextInitialPosition;
    public GameObject characterRoot;
    public tk2dSprite backingSprite;
    public FreeBallMeter freeBallMeter;

    /**
     * Points along the simulated trajectory
     */
    private List<SexyVector2> _simulationPath;
    private float _guideOffset;
    
    public RotationEvent rotationEvent;
    public delegate void RotationEvent(GameObject shooterGameObject, float angle);
	
	/**
	 * The best shot so far
	 */
	private ShotDetails _bestShot;
	
	private int _slidePegCount = 0;
	
	/**
	 * Split Cannon specific data
	 */
	private const int minSlidePegCount = 2; // Minimum for split cannon to appear
	private bool _splitCannonEnabled = false;
	private GameObject _splitCannonBall;
    private List<SexyVector2> _splitCannonSimulationPath;
    private float _splitCannonGuideOffset;
    private int _splitCannonSlidePegCount = 0;
	 
 	/**
     * Methods
     */
    
    // Only the Left Cannons in Duels can catch balls, but many could exist in a scene
    // if we happen to load in a duel, exit, and then do a duel once again
    // So create a static list of shooter catchers, and remove them when they are destroyed
	private static List<Shooter> _shooterCatchers;

    void Start()
    {
		// The catcher list is static and outlives scenes. Each catcher adds itself here and
		// removes itself in OnDestroy.
		if (canCatchBall) {
			if(_shooterCatchers == null) {
				_shooterCatchers = new List<Shooter>(2);
			}
			_shooterCatchers.Add (this);
		}

        cannonAnimator.AnimationCompleted += ShootAnimationCompleted;
        _animationClip = cannonAnimator.DefaultClip;
		if(cannonAnimatorFront != null) {
			_animationClipFront = cannonAnimatorFront.DefaultClip;
		}
		
		// save this off
		if(cannonAnimatorFront != null) {
			originalCannonAnimatorFrontZ = cannonAnimatorFront.gameObject.transform.position.z;
		}
		
		if (spawnBallAtStart)
		{
			// create our ball
			SpawnNextBall();
		}


		_character = GetComponent<ShooterCharacter>();
		_lineRenderer =  GetComponent<LineRenderer>();
		_guideRenderer = GetComponent<GuideRenderer>();
		
		
		tk2dSprite guideSprite = guideHitObject.GetComponent<tk2dSprite>();
		_defaultGuideHitSpriteName = guideSprite.CurrentSprite.name;
		_defaultGuideHitSpriteCollection = guideSprite.Collection;
		_defaultGuideHitSpriteScale = guideSprite.scale;
		
		// listen for state changes
        Managers.serializationManager.OnStateSnapshotRestored += OnStateSnapshotRestored;
		
		// Only catcher cannons have a side. The one with positive x is the right side, and that
		// decides which rotation limit is up and which is down.
		_isRightSideShooter = canCatchBall && (transform.position.x > 0.0f);
        
		Managers.masterPowersManager.OnMasterPowerActivate += OnMasterPowerActivate;
		Managers.masterPowersManager.OnMasterPowerDeactivate += OnMasterPowerDeactivate;
		
		Managers.boardManager.OnStateChanged += OnBoardStateChanged;
		
        Managers.boardManager.OnShotFinished += OnShotFinished;
		
		Managers.masterPowersManager.OnMasterChanged += OnMasterChanged;
		
		_started = true;
        if (freeBallText != null)
        {
            _freeBallTextInitialPosition = freeBallText.transform.localPosition;
        }
    }
    
    void OnDestroy()
    {
		if(canCatchBall) {
			_shooterCatchers.Remove(this);
		}
        cannonAnimator.AnimationCompleted -= ShootAnimationCompleted;
        Managers.serializationManager.OnStateSnapshotRestored -= OnStateSnapshotRestored;
		Managers.masterPowersManager.OnMasterPowerActivate -= OnMasterPowerActivate;
		Managers.masterPowersManager.OnMasterPowerDeactivate -= OnMasterPowerDeactivate;
		
		Managers.boardManager.OnStateChanged -= OnBoardStateChanged;
		Managers.boardManager.OnShotFinished -= OnShotFinished;
	}
	
	void OnMasterPowerDeactivate()
	{
		_animationClip = cannonAnimator.DefaultClip;
        tk2dSpriteAnimationFrame frame = _animationClip.frames[0];
        cannonAnimator.SetSprite(frame.spriteCollection, frame.spriteId);
		if (cannonAnimatorFront != null) {
			_animationClipFront = cannonAnimatorFront.DefaultClip;
			frame = _animationClipFront.frames[0];
        	cannonAnimatorFront.SetSprite(frame.spriteCollection, frame.spriteId);

		}
		
		if (masterPowerCounter != null) {
			masterPowerCounter.gameObject.SetActive(false);	
		}
    }

    void OnMasterPowerActivate()
    {
        string animationClipName = Managers.masterPowersManager.currentMasterPower.customShooterClipName;
        // Only the primary shooter swaps to the master's clip. The front clip is looked up under
        // the same name plus "Front".
        if (!string.IsNullOrEmpty(animationClipName) && this == Managers.objectRegistry.primaryShooter)
        {
            _animationClip = cannonAnimator.GetClipByName(animationClipName);
            tk2dSpriteAnimationFrame frame = _animationClip.frames[0];
            cannonAnimator.SetSprite(frame.spriteCollection, frame.spriteId);
			
			if (cannonAnimatorFront != null) {
				_animationClipFront = cannonAnimatorFront.GetClipByName(animationClipName + "Front");
				frame = _animationClipFront.frames[0];
				cannonAnimatorFront.SetSprite(frame.spriteCollection, frame.spriteId);
			}
        }
		
		if (masterPowerCounter != null) 
		{
			int numTurnsLeft = UpdateMasterPowerCounter();
			// The counter is shown only while the power has turns left.
			if (numTurnsLeft > 0)
			{
				masterPowerCounter.gameObject.SetActive(true);	
			}
		}
	}
	
    float originalCannonAnimatorFrontZ;
    void OnShotFinished(Ball ball, bool ballInBucket, bool coinFlipShot) {
		UpdateMasterPowerCounter();
	}
	
	public List<SexyVector2> GetCollisionPoints() {
		return _collisionPoints;
	} // GetCollisionPoints()
	
	public int UpdateMasterPowerCounter()
	{
		if (masterPowerCounter != null) {
			int numTurnsLeft = Managers.masterPowersManager.currentMasterPower.GetNumberOfTurnsLeftActive();
			masterPowerCounter.text = numTurnsLeft.ToString();
			masterPowerCounter.Commit();
			return numTurnsLeft;	
		}
		return 0;
	} // UpdateMasterPowerCounter()

    
    void OnBoardStateChanged(BoardManager.State newState)
    {
		UpdateMasterCover(newState);
	}
	
	void OnMasterChanged() {
		UpdateMasterFrame();
		UpdateMasterPowerCounter();	
	}
	
	void UpdateMasterFrame() {
		if(masterFrame != null && bossFrame != null) {
			BossBattleManager boss = Managers.bossBattleManager;
			if(boss.isBossBattleActive) {
				if(boss.isBossControllingShooter) {
					bossFrame.SetActive(true);
					masterFrame.SetActive(false);
				}
				else {
					bossFrame.SetActive(false);
					masterFrame.SetActive(true);
				}
			}
		} // make sure this is the master's cannon to the right of the two (in future levels where there are two Shooters)	
	}
	
	void UpdateMasterCover(BoardManager.State newState)
	{
		if (masterCover != null  && Managers.masterPowersManager.defaultMasterPowerID != MasterPowersManager.MasterPowerID.NONE)
		{
			// Shifting the texture y by −1 opens the cover and +1 closes it. The cover is hidden
			// when opening completes and re-enabled before closing.
			Vector2 offset = masterCover.renderer.material.GetTextureOffset("_MainTex"); // expected y = 0 open, y = -1 closed
			switch (newState)
			{
				case BoardManager.State.RevealBoard:
					// Stage remix levels leave the cover in place at reveal.
					if(!Managers.boardManager.stageRemixParams.isStageRemixLevel) {
						Hashtable args = new Hashtable();
						args["from"] = offset.y;
						args["to"] = offset.y - 1;
						args["easetype"] = masterCoverOpenTweenEaseType;
						args["time"] = masterCoverTweenTime;
						args["onupdate"] = "OnMoveTweenUpdate";
						args["onupdatetarget"] = this.gameObject;
						args["oncomplete"] = "OnMoveTweenComplete";
						args["oncompletetarget"] = this.gameObject;
						iTween.ValueTo(this.gameObject, args);
					}
					break;
				case BoardManager.State.LevelFinished:
					masterCover.SetActive(true);
					Hashtable args2 = new Hashtable();
					args2["from"] = offset.y;
					args2["to"] = offset.y + 1;
					args2["onupdate"] = "OnMoveTweenUpdate";
					args2["onupdatetarget"] = this.gameObject;
					args2["easetype"] = masterCoverCloseTweenEaseType;
					args2["time"] = masterCoverTweenTime;
					iTween.ValueTo(this.gameObject, args2);
					break;
				default:
					break;	
			}
		}
	} // UpdateMasterCover()
	
	void OnMoveTweenUpdate(float newValue){
		Material mat = masterCover.renderer.material;
		Vector2 offset = mat.GetTextureOffset("_MainTex");
        offset.y = newValue;  
        mat.SetTextureOffset("_MainTex", offset);

	} // OnMoveTweenUpdate()
	
	void OnMoveTweenComplete()
	{
		masterCover.SetActive(false);
	} // OnMoveTweenComplete()
	
	private bool _started = false;
	public bool IsStarted() {
		return _started;
	} // when this is true, it's safe from generated board upon restart
    
    void OnStateSnapshotRestored()
    {
    }
	
	// Set the number of balls displayed in the UI
	public void SetRemainingBalls(int count) {
		// no balls on the left side in a duel
        if(!canCatchBall) {
            _remainingBalls = count;
            // show remaining balls
            int ballslength = balls.Length;
            for(int i=0; i<ballslength; i++) {
                // Slots below the count stay visible. For example, a count of 3 shows slots 0, 1
                // and 2.
                balls[i].SetActive(i < _remainingBalls);
            }        
        }
    }
	
	public void DecrementRemainingBalls() {
        // no balls on the left side in a duel
        if(!canCatchBall) {
            if(Managers.bossBattleManager.isBossBattleActive) {
				// When the boss isn't controlling the shooter, the player's duel ball is the one
				// used.
				DecrementRemainingBallsForDuel(!Managers.bossBattleManager.isBossControllingShooter);
                return;
            }
			
			_remainingBalls--;
			// The UI count may lag the board's count by one while a ball is loaded. A larger gap
			// is only logged.
			if (Math.Abs(_remainingBalls - Managers.boardManager.ballCount) > 1) {
				PDebug.LogWarning("Decrementing balls, count in Shooter = " + _remainingBalls + " but BoardManager count = " + Managers.boardManager.ballCount + ", something is wrong");
			}
			// Free balls won't have an associated UI ball
            if (_remainingBalls >= 0 && _remainingBalls < balls.Length) {
                balls[_remainingBalls].SetActive(false);
            } else {
				PDebug.LogWarning("Remaining ball count is " + _remainingBalls + ", something is wrong");
			}
        }
    }
    
    public void IncrementRemainingBalls() {
        // no balls on the left side in a duel
        if(!canCatchBall) {
			
			// The slot at the current count is shown before the count rises. For example, 3 left
			// shows balls[3] and then becomes 4.
			if (_remainingBalls >= 0 && _remainingBalls < balls.Length) {
	            balls[_remainingBalls].SetActive(true);
	        } else {
				PDebug.LogWarning("Too many balls for UI to display");
			}
			
			_remainingBalls++;
		}
    }
    
    public void SetRemainingBallsForDuel(int count, bool isPlayer) {
        if(isPlayer) {
            _duelPlayerRemainingBalls = count;
        } else {
			_duelBossRemainingBalls = count;
        }
        
        // show remaining balls
        GameObject[] relevantBalls = isPlayer ? duelPlayerBalls : duelBossBalls;
        int ballslength = relevantBalls.Length;
        for(int i=0; i<ballslength; i++) {
            relevantBalls[i].SetActive(i < count);
        }        
    }
    
	public void DecrementRemainingBallsForDuel(bool isPlayer) {
		// no balls on the left side in a duel
		if(!canCatchBall) {
			int currentBalls = 0;
			GameObject[] relevantBalls = isPlayer ? duelPlayerBalls : duelBossBalls;
			if(isPlayer) {
				currentBalls = --_duelPlayerRemainingBalls;
			} else {
				currentBalls = --_duelBossRemainingBalls;
			}
			// Free balls won't have an associated UI ball
            if (currentBalls >= 0 && currentBalls < relevantBalls.Length) {
				relevantBalls[currentBalls].SetActive(false);
			}
		}
	}

    public void SpawnNextBall(GameObject alreadyCreatedBall = null,  string overrideSpriteID = null, bool isFeverBall = false)
    {
        // A passed-in ball, such as a caught one, is reused. The current _nextBall is only
        // destroyed when a fresh ball is made.
        if(_nextBall != null && alreadyCreatedBall == null) {
            Destroy(_nextBall);
        		   
		 }
		 if(cannonAnimatorFront != null) {
			cannonAnimatorFront.gameObject.transform.position = new Vector3(cannonAnimatorFront.transform.position.x, cannonAnimatorFront.transform.position.y, originalCannonAnimatorFrontZ);
		 }
		 
		 _nextBall = SpawnBall(firePoint.transform.position, firePoint.transform, alreadyCreatedBall);
		 Ball nextBallScript = _nextBall.GetComponent<Ball>();
        nextBallScript.lastShotFrom = this;
		 if (!string.IsNullOrEmpty(overrideSpriteID)) {
			 _nextBall.GetComponent<tk2dSprite>().SetSprite(overrideSpriteID);
		 }
		 
		 nextBallScript.isFeverBall = isFeverBall;
		 _ballRadius = _nextBall.GetComponent<SphereCollider>().radius;
             
        if(isFeverBall) {
            nextBallScript.ActivateExtraFeverBallTrail();
        }
      }

    public GameObject SpawnBall(Vector3 position, Transform parent, GameObject alreadyCreatedBall) {
        float ballGraphicsScale = this.ballGraphicsScale;
        float ballColliderSize = this.ballColliderSize;
        if(Preferences.Should ("Use smaller ball")) {
            ballGraphicsScale = smallBallTestGraphicsScale;
            ballColliderSize = smallBallTestColliderSize;
        }
        GameObject newBall = (alreadyCreatedBall != null) ? alreadyCreatedBall : (GameObject)GameObject.Instantiate(ballPrefab, position, ballPrefab.transform.rotation);
        newBall.transform.position = position;
        newBall.transform.rotation = ballPrefab.transform.rotation;
        // setup ball
        newBall.GetComponent<SphereCollider>().radius = ballColliderSize;
        newBall.transform.parent = parent;
        // For example, a scale of 0.65 under a shooter scaled 1.3 gives 0.5 local.
        newBall.transform.localScale = Vector3.one * ballGraphicsScale / this.transform.localScale.x;  // undo any scaling from the local scale of the shooter

        return newBall;
    }
    
    public GameObject SpawnBall(Vector3 position, Transform parent) {
        return SpawnBall(position, parent, null);
    }

	float _ballRadius = 1;

    public void AimAt(Vector3 aimPoint)
    {
        Vector3 unityAimPoint = Camera.main.ScreenToWorldPoint(aimPoint);
		AimAtWorldPoint(unityAimPoint);
    }
	
	public void AimAtWorldPoint(Vector3 worldAimPoint)
	{
		float originX = rotationPoint.transform.position.x;
        float originY = rotationPoint.transform.position.y;
        float targetX = worldAimPoint.x;
		float targetY = worldAimPoint.y;

        float rad = (float)Math.Atan2(originY - targetY, targetX - originX);
		
		SexyVector2 directionVector = new SexyVector2(targetX - originX, targetY - originY);
		float the_deg = Math.Abs((float)Math.Atan2(directionVector.x, directionVector.y));

		// The bias grows with squared distance and is capped at 1 radian. For example, a target
		// 500 units away scales the angle by 250000 × 1.3e-06 = 0.325. A target about 877 units or
		// more away hits the cap.
		the_deg *= directionVector.MagnitudeSquared() * 1.3e-06f;
		if(the_deg > 1) {
			the_deg = 1;
		}
		
		if(directionVector.x < 0) {
			the_deg *= -1;
		}

        rad += the_deg;

		float optimalRad = rad;
        float bestDistance = 1000000.0f;
      
        float fireRadius = Vector3.Distance(firePoint.transform.position, rotationPoint.transform.position);
        float testX = originX + fireRadius + _ballRadius;
        float testY = originY + 1;

        // The ballistic search only runs when the target is more than fireRadius + ballRadius + 10
        // from the test point. Nearer targets keep the biased direct angle rad.
        if ((Vector3.Distance(new Vector3(testX, testY), new Vector3(targetX, targetY))) > (fireRadius + _ballRadius + 10)) { // if the click is really far away then just go straight for it.
            // This samples 20 angles from rad − 0.10 to rad + 0.09 in steps of 0.01 radian. It
            // keeps the one whose flight-time height error at the target's x is smallest.
            for (int i = -10; i < 10; i++) {
                float testAngle = rad + (i * 0.01f);
                float testUnclampedXDist = testX;
                float testUnclampedYDist = testY;
                RotateXY(ref testUnclampedXDist, ref testUnclampedYDist, originX, originY, testAngle);
                float testXDist = targetX - testUnclampedXDist;
                float testYDist = targetY - testUnclampedYDist;

                // scale the initial velocity vector by the desired amount of x-axis decomposition
                float vectorScale = ballVelocity;

                float radCos = (float)Math.Cos((double)testAngle);

                float distance;
                if (System.Math.Abs(radCos) >= 0.001f) {
                    // t is the time to cover the horizontal gap. A negative t means the target
                    // lies behind the launch direction, so that angle is discarded with a huge
                    // distance.
                    float t = testXDist / (vectorScale * radCos);

                    if (t >= 0) {
                        float gravity = Managers.physLibManager.gravityStrength;

                        float distOffsetX = -vectorScale * t * (float)Math.Sin((double)testAngle);
                        float distOffsetY = (0.5f * gravity) * (t * t);

                        distance = Math.Abs((distOffsetX + distOffsetY) - (testYDist));
                    } else {
                        distance = 1000000.0f;
                    }
                } else {  // special case to avoid division by zero
                    if (testXDist == 0) {
                        distance = 0;
                    } else {
                        distance = 1000000.0f;
                    }
                }

                if (distance < bestDistance) {
                    optimalRad = testAngle;
                    bestDistance = distance;
                }
            }
        }



        // This converts to the cannon's z rotation in degrees. For example, rad = π/2 (straight
        // down on screen) gives 0.
        float optimalAngle = 90 - (optimalRad * Mathf.Rad2Deg);
        float angle = rotationPoint.transform.eulerAngles.z;
        // Euler z comes back in [0, 360). Here it is folded to (−180, 180] so that the delta takes
        // the short way round.
        if(angle > 180) {
            angle -= 360;
        }
        
        float delta = optimalAngle - angle;
        Rotate(delta, true);
        if(character) {
            _character.UpdateDirection();
        }
	}
	
	static void RotateXY(ref float x, ref float y, float cx, float cy, float rad) {
		float relativeX = x - cx;
		float relativeY = y - cy;

		x = cx + (relativeX * (float)Math.Cos((double)rad)) + (relativeY * (float)Math.Sin((double)rad));
		y = cy + (relativeY * (float)Math.Cos((double)rad)) - (relativeX * (float)Math.Sin((double)rad));
	}

    public void Rotate(float degrees, bool isHuman = true, float maxAngle = float.MaxValue)
    {
        // if the boss is controlling the cannon, do nothing
        if(isHuman && Managers.bossBattleManager.isBossControllingShooter) {
            return;
        }
        
        Transform rotator = rotationPoint.transform;
		
		// maxAngle clamps the raw target before it is wrapped into [0, 360). The side limits below
		// are then applied on the wrapped value.
		float absouluteRotation = rotator.localRotation.eulerAngles.z + degrees;
		
        absouluteRotation = Math.Min(maxAngle, Math.Max(-maxAngle, absouluteRotation));
		
		float maxRotationDown = maxRotationDegrees;
		float maxRotationUp = maxRotationDegrees;
		// Catcher cannons get asymmetric limits that are mirrored by side. The right side may go
		// up 85 and down 20, and the left side the reverse.
		if(canCatchBall) {
			maxRotationUp = _isRightSideShooter ? maxRotationSideUp : maxRotationSideDown;
			maxRotationDown = _isRightSideShooter ? maxRotationSideDown : maxRotationSideUp;
		}

        while (absouluteRotation >= 360) {
            absouluteRotation -= 360;
        }
        while (absouluteRotation < 0) {
            absouluteRotation += 360;
        }
		
		// Allowed angles are [0, maxDown] and [360 − maxUp, 360). For example, with 110 on both
		// sides, 130 is pulled back to 110 and 240 up to 250.
		if(absouluteRotation > maxRotationDown && absouluteRotation < 180) {
			degrees = maxRotationDown - rotator.localRotation.eulerAngles.z;
		}
		else if(absouluteRotation > 180 && absouluteRotation < (360 - maxRotationUp)) {
			degrees = (360 - maxRotationUp) - rotator.localRotation.eulerAngles.z;
		}
     
        // it doesnt look good when this function is called every frame and the rotation is getting clamped by max rotation from the physics update function
        // basically the muzzle will kinda smoothly veer off the angle sometime, recovering if Rotate() is not called
        rotator.Rotate(Vector3.forward, degrees);
        if(_splitCannonEnabled) {
            // The split cannon turns opposite to the main cannon to mirror it. Each ball gets the
            // counter-rotation of its own parent chain, so its sprite does not spin with the
            // barrel.
            splitCannon.transform.Rotate(Vector3.forward, -degrees);
            if(_splitCannonBall != null) {
                _splitCannonBall.transform.Rotate(Vector3.forward, degrees);	
            }
        }
		if(_nextBall) {
      		_nextBall.transform.Rotate(Vector3.forward, -degrees);
		}
		
		if(character) {
			_character.UpdateDirection();
        }
		
		if(rotationEvent != null) {
			rotationEvent(this.gameObject, rotator.localRotation.eulerAngles.z);
		}
	}
    
    public void RotateTo(Quaternion quaternion, bool isHuman = true) {
        rotationPoint.transform.rotation = quaternion;
    }
    
    public Quaternion GetRotation() {
        return rotationPoint.transform.rotation;
    }


	private bool _isRightSideShooter;
	
	tk2dSpriteAnimationClip _animationClip, _animationClipFront;
	
	string _defaultGuideHitSpriteName;
	tk2dSpriteCollectionData _defaultGuideHitSpriteCollection;
	Vector3 _defaultGuideHitSpriteScale;

	float _aimingTimeToGo = -1;
	public void EaseCannonToRotation(Quaternion target, float seconds) {
        //ease the cannon towards the target direction
		float startTime = Time.time;
        float finishTime = startTime + seconds;
		
		Quaternion startQuaternion = GetRotation();
		
		Action routine = delegate() {
			Quaternion quaternion = Quaternion.Lerp(startQuaternion, target, (Time.time - startTime)/seconds);
			RotateTo(quaternion);
		};
		
		Func<bool> condition = delegate() {
			// _aimingTimeToGo is the value Shoot waits on. When time runs out it is set to −1 and
			// the cannon is snapped exactly onto target, so the last Lerp step can't stop short.
			bool conditionTemp = Time.time < finishTime;
			_aimingTimeToGo = finishTime - Time.time;
			if(_aimingTimeToGo < 0) {
				_aimingTimeToGo = -1;
				RotateTo(target);
			}
			return conditionTemp;
		};
		
		this.InvokeWhileConditionIsTrue(
			routine,
			condition);
	}
	
	public bool Shoot(bool force = false, bool immediate = false)
	{
		// Don't start a shot while we're in the middle of a transaction.
		// e.g. Player shoots while coins are exploding from a fever ball
		if(SharedManagers.transactionManager.IsTransactionInProgress()) {
			UnityEngine.Debug.Log ("---------- TRANSACTION IN PROGRESS! ----------");
		}
        // _shotRefinementIterationsToGo < 0 means no refinement is pending. PreAnimationShotSetup
        // resets it to −1, which allows the next shot.
        if (force || (Managers.boardManager.canShoot
		    && _shotRefinementIterationsToGo < 0
            && cannonAnimator.Playing == false
		    && SharedManagers.transactionManager.IsTransactionInProgress() == false)) {
			
            if(Managers.bossBattleManager.isBossControllingShooter) {
				_shotRefinementAngularRange = Managers.bossBattleManager.maxDegreeRangeForShotRefinement;
				RefineShot(Managers.bossBattleManager.shotRefinementIterations, Managers.bossBattleManager.shotRefinementQualityFraction, Managers.bossBattleManager.timeToSpendAiming);
                // The boss eases toward the refined shot only after every refinement iteration has
                // run. Refinement itself only advances in Update while this shooter is active and
                // canShoot holds.
                this.InvokeWhenConditionIsTrue(() => {
					EaseCannonToRotation(_bestShot.GetRotation(this), Managers.bossBattleManager.timeToSpendAiming);
                }, () => { return _shotRefinementIterationsToGo == 0; });
			}
			else
			{
				_shotRefinementAngularRange = playerShotRefinementAngularRange;
				RefineShot(shotRefinementIterationsTotal);
			}
			
			// we want to do all the shooting here for immediate shots - since we don't want to wait for refinement or
			// any fancy cooldown bullshit. no, we want to shoot RIGHF NOW
			if(immediate) {
				PreAnimationShotSetup();
				PostAnimationShootBall();
				Managers.soundManager.PlayCannonShot();
			}
			else {
				this.InvokeWhenConditionIsTrue(() => {
					
					if (_bestShot != null) {
						RotateTo(_bestShot.GetRotation(this), false);
					}
					
					PreAnimationShotSetup();
					cannonAnimator.Play(_animationClip);
					
					if(cannonAnimatorFront != null) 
					{
						cannonAnimatorFront.Play(_animationClipFront);
					}
					
					Managers.soundManager.PlayCannonShot();
					
				}, () => { return _shotRefinementIterationsToGo == 0 && _aimingTimeToGo <= 0;} );
			}
			
            if(!_hasFiredFirstShot)
            {			
                _hasFiredFirstShot = true;
				
				// telemetry call
                Vector3 guideHitPos = guideHitObject.transform.position;
				// F8 always gives at least ten characters, so Substring(0, 10) can't run short.
				// For example, 1.5 becomes "1.50000000", while −12.5 is cut to "-12.500000".
				string telemetryX = guideHitPos.x.ToString("F8").Substring(0, 10);
				string telemetryY= guideHitPos.y.ToString("F8").Substring(0, 10);
				MetricsManager.telemetry_xyc = telemetryX + "_" + telemetryY;
				PDebug.Log("telemetry call: first shot coordinates = " + MetricsManager.telemetry_xyc);
			}
			
			return true;
		}
		
		return false;
	}
	
	void PreAnimationShotSetup() {
		
		if (_nextBall == null && spawnBallAtStart)
		{
			SpawnNextBall();
			_nextBall.GetComponent<MeshRenderer>().enabled = false;
			
			MeshRenderer[] renderers = _nextBall.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer renderer in renderers) {
				renderer.enabled = false;
			}
		}
		
		_shotRefinementIterationsToGo = -1;
		_bestShot = null;
	}
	
	bool _hasFiredFirstShot = false;

	public void FixedUpdate()
	{
		if(!Managers.boardManager.canShoot && !Managers.physLibManager.paused) {
			FixedUpdateGuide(ref _simulationPath, ref _guideOffset);
			FixedUpdateGuide(ref _splitCannonSimulationPath, ref _splitCannonGuideOffset);
		}
	}
	
	void FixedUpdateGuide(ref List<SexyVector2> simulationPath, ref float guideOffset) {
		if(simulationPath != null) {
			if(simulationPath.Count > 0) {
	            if(simulationPath.Count > 1) {
					// While the shot flies, one path point is consumed per fixed step. The
					// distance it covered is added to the offset so the guide pattern doesn't jump
					// as points drop off.
					guideOffset += (simulationPath[0] - simulationPath[1]).Magnitude();
				} else {
					guideOffset = 0;
				}
	            simulationPath.RemoveAt(0);
			}
		}
    }
	
	void RefineShot(int iterations, float fractionOfBestShotToPick = 1.0f, float timeToSpendAiming = 0)
	{
        // clear out the vector so that we can reuse it
        // we don't want all those empty vectors polluting the saved state since they
        // don't really do anything or have any meaning
        Managers.shotRefinementManager.ClearShotList();
        
        _shotRefinementQualityFraction = fractionOfBestShotToPick;
        _shotRefinementIterationsToGo = iterations;
		_aimingTimeToGo = timeToSpendAiming;
    }
    
    ShotDetails RefineShotIncremental() {
        if(Managers.physLibManager.paused) {
            return _bestShot;
        }
        // The last call may be shorter. For example, 25 left with 10 per frame runs 10, 10, then
        // 5, ending exactly at 0 for Shoot's condition.
        int iterationsToPerform = Math.Min(_shotRefinementIterationsToGo, shotRefinementIterationsPerFrame);
        // incrementally find a better shot
        ShotDetails ret = Managers.shotRefinementManager.RefineShot(iterationsToPerform, _shotRefinementAngularRange, _shotRefinementQualityFraction, false);
        
        // The search range narrows by 0.8 on each call. With 30 iterations at 10 per frame, the
        // three frames search range × 1, × 0.8 and × 0.64.
        _shotRefinementAngularRange *= 0.8f; // tighten up the results - the more we refine over frames and iterations, the tighter
        // the range should narrow to avoid extreme initial velocities
        _shotRefinementIterationsToGo -= iterationsToPerform;
        
        return ret;
    }

	private void SetupBallCaptureRadius() {
		if(canCatchBall) {
			_ballCaptureRadius = this.GetComponent<SphereCollider>().bounds.extents.x;	
		}
	}
	
	public void Update()
	{
		// A zero radius means it has not been read yet. Non-catchers never set it, so they retry
		// on every frame.
		if(_ballCaptureRadius == 0) {
			SetupBallCaptureRadius();
		}
		
		// Update the player cannon's remaining balls
        if(this == Managers.objectRegistry.primaryShooter) {
			// A ball loaded in the cannon is counted as already used. For example, a board count
			// of 5 with a loaded ball shows 4.
			int nextBallCount = _nextBall != null ? -1 : 0;
            SetRemainingBalls(Managers.boardManager.ballCount + nextBallCount);
        }
		
		// handle the cannons that catch balls
		
		if(canCatchBall && (Managers.boardManager.state == BoardManager.State.ShotInProgress) && !Managers.feverManager.IsFeverModeActive())
		{
			List<Ball> balls = Managers.boardManager.GetBallList();
			int ballCount = balls.Count;
			float sqrBallCaptureRadius = _ballCaptureRadius * _ballCaptureRadius;
			for(int i = 0; i < ballCount; ++i)
			{
				Ball ball = balls[i];
				// A ball counts as caught when its 2D centre is strictly inside the catcher's
				// collider extent. Distances are compared squared to avoid a square root.
				if(VectorUtils.Get2DDistanceSquared(ball.transform.position, transform.position) < sqrBallCaptureRadius) {
					Managers.objectRegistry.secondaryShooter = this;
					Managers.boardManager.SetState(BoardManager.State.ReadyToShootFromSecondaryCannon);
					if(Managers.curatedRandomnessManager.refillPegs && Managers.curatedRandomnessManager.doFakeCrumble) {
						Managers.pegManager.FakeCrumbleBoard();
						
					}
					else {
						Managers.boardManager.DoCrumbleBoard(false);
					}
					ball.ClearStyleShotHistory();
					ball.BallAffectedBoard();
					SpawnNextBall(ball.gameObject);
				}
			}
		}
		
		// update line renderer
        if (Managers.boardManager.canShoot && (Managers.objectRegistry.activeShooter == this))
        {	
			// do an iteration of the shot refinement (run a bunch of conditions to find the best refined shot)
            if(_shotRefinementIterationsToGo > 0) {
                _bestShot = RefineShotIncremental();
            }
			
			int trailMaxCollisions = defaultTrailMaxCollisions;
			float trailTimeLimit = defaultTrailTimeLimit;
			bool shouldFollowSlides = false;
			
			if(Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.BJORN)) {
				trailTimeLimit = superGuideTrailTimeLimit;
				trailMaxCollisions = superGuideTrailMaxCollisions;
				shouldFollowSlides = true;
			}
			else if(Managers.boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.EVIL_BJORN)) {
				trailTimeLimit = evilBjornTrailTimeLimit;
				trailMaxCollisions = evilBjornTrailMaxCollisions;
				shouldFollowSlides = true;
			}
			// Reaganing or the "Show full guide" preference overrides any master-power trail
			// limits set above.
			if(Managers.boardManager.IsReaganing() || Preferences.Should("Show full guide")) {
                trailTimeLimit = reaganingTrailTimeLimit;
                trailMaxCollisions = reaganingTrailMaxCollisions;
				shouldFollowSlides = true;
			}
			
			if(_splitCannonEnabled) {
				_splitCannonSimulationPath = UpdateSimulationPath(isSplitCannonBall: true,
			                                       maxCollisions: trailMaxCollisions,
			                                       maxTime: trailTimeLimit,
			                                       shouldFollowSlides: shouldFollowSlides,
                                                   slidePegCount: out _splitCannonSlidePegCount);
			}
			_simulationPath = UpdateSimulationPath(isSplitCannonBall: false,
			                                       maxCollisions: trailMaxCollisions,
			                                       maxTime: trailTimeLimit,
			                                       shouldFollowSlides: shouldFollowSlides,
                                                   slidePegCount: out _slidePegCount);

		}
        else
        {
			if (_lineRenderer != null) {
	            _lineRenderer.enabled = false;
			}
			// hide guide hit object
			if (guideHitObject != null) {
	            guideHitObject.SetActive(false);
			}
			if(splitCannonGuideHitObject != null) {
				splitCannonGuideHitObject.SetActive(false);	
			}
        }
		
		// Main guide
		// nextBall can be null for a falling shot
		if (_simulationPath != null)
		{
			// if next ball is null, we shouldn't be drawing any trail, even if we just 
			//crumbled a board and are about to do the visual setting to allow a shot
			if (Managers.boardManager.canShoot && _nextBall == null)
			{
				// Clearing here stops a guide from being drawn while no ball is loaded.
				_simulationPath.Clear();
			}
            
            // draw the next ball trail
			// Guide (but not the extra life guides) use this
            if (_guideRenderer) {
	            // The split-cannon hint is drawn once at least minSlidePegCount (2) slide pegs are
	            // counted.
	            _guideRenderer.DrawGuideForPath(_simulationPath, _guideOffset, _collisionPoints, _slidePegCount >= minSlidePegCount);
				_guideOffset -= _guideRenderer.motionSpeed;
				
				if(_splitCannonSimulationPath != null) {
					_guideRenderer.DrawGuideForPath(_splitCannonSimulationPath, _splitCannonGuideOffset, _collisionPoints, _splitCannonSlidePegCount >= minSlidePegCount);
					_splitCannonGuideOffset -= _guideRenderer.motionSpeed;
				}
			}
        }
	} // Update()
	
	
	// Get the simulation path with the currect isSplitCannonBall value
	public List<SexyVector2> GetSimulationPath() {
		return _splitCannonEnabled ? _splitCannonSimulationPath : _simulationPathStorage;
	}
    
    private List<SexyVector2> _simulationPathStorage = new List<SexyVector2>();
    private List<SexyVector2> _collisionPoints = new List<SexyVector2>();
	
	HashSet<MonoBehaviour> _collisionObjectList = new HashSet<MonoBehaviour>();
	
	bool _hideGuideHitObject;
	
	private LineRenderer _lineRenderer;
	private GuideRenderer _guideRenderer;
		
	private List<SexyVector2> UpdateSimulationPath(bool isSplitCannonBall, int maxCollisions, float maxTime, bool shouldFollowSlides, out int slidePegCount) {
		// The split branch uses _splitCannonSimulationPath, which EnableSplitCannon(true) creates.
		// Update only takes this branch while the split cannon is enabled.
		List<SexyVector2> simulationPath = isSplitCannonBall ? _splitCannonSimulationPath : _simulationPathStorage;
		
		// _collisionPoints is shared by both guides and cleared on each call. Update simulates the
		// split cannon first and the main cannon last, so the points left afterwards belong to the
		// main cannon.
		_collisionPoints.Clear();
		_collisionObjectList.Clear();
        
        simulationPath.Clear();	
		SimulateOneBall(isSplitCannonBall, Time.fixedDeltaTime * Managers.physLibManager.defaultTimeStepMultiplier, maxTime, maxCollisions, _collisionPoints, _collisionObjectList, out slidePegCount, shouldFollowSlides, simulationPath);
		
		// displayed path per frame
		if (maxCollisions == _collisionPoints.Count) {
			simulationPath.Add(_collisionPoints[maxCollisions - 1]);
		}

        GameObject guideHitObject = isSplitCannonBall ? splitCannonGuideHitObject : this.guideHitObject;

		// update reticle pos if there are collision points and the guide hit is not to be hidden
		if (guideHitObject != null && _collisionPoints.Count > 0 && !_hideGuideHitObject)
		{
            guideHitObject.SetActive(true);
			Vector3 lastPathPoint = _collisionPoints[_collisionPoints.Count - 1].ToUnityVec();
			Transform guideTransform = guideHitObject.transform;
            guideTransform.position = new Vector3(lastPathPoint.x, lastPathPoint.y, guideTransform.position.z);
            guideTransform.localScale = Vector3.one / this.transform.localScale.x;
            guideHitObject.GetComponent<tk2dSprite>().color = guideHitColor;
			
		}
		else if (guideHitObject != null)
		{
			guideHitObject.SetActive(false);
		}
        
        return simulationPath;
	} // UpdateSimulationPath()
	

	public void SimulateOneBall(float deltaT, float totalTime, int maxCollisions, List<SexyVector2> collisionPoints, HashSet<MonoBehaviour> collisionObjectSet, out int slidePegCount, bool shouldFollowSlides = false, List<SexyVector2> resultFrames = null) {
		SimulateOneBall(false, deltaT, totalTime, maxCollisions, collisionPoints, collisionObjectSet, out slidePegCount, shouldFollowSlides, resultFrames);
	}
	
	public void SimulateOneBall(bool isSplitCannonBall, float deltaT, float totalTime, int maxCollisions, List<SexyVector2> collisionPoints, HashSet<MonoBehaviour> collisionObjectSet, out int slidePegCount, bool shouldFollowSlides = false, List<SexyVector2> resultFrames = null) {
		
		int collisions = 0;
		slidePegCount = 0; // We compare this against a minimum to determine if the additional lives should appear
		
		GameObject ballToSimulate = isSplitCannonBall ? _splitCannonBall : _nextBall;
		if(ballToSimulate == null) {
			return;	
		}
		
		Ball ballScript = ballToSimulate.GetComponent<Ball>();
		bool ringOfFireEnabled = ballScript.ringOfFireEnabled;
		bool slimeEnabled = ballScript.slimeEnabled;
		
		PegglePhysicsComponent physComponent = ballToSimulate.GetComponent<PegglePhysicsComponent>();
        if (!(bool)physComponent)
        {
            return;
        }
		physComponent.MarkDirty();
		
		// Only do this once in here so we don't keep rewriting it
		// Make sure the second cannon is visible
		Managers.physLibManager.SetupWorld(false);
		PhysWorld world = Managers.physLibManager.GetWorld();
		
		// Temp while simulating, add this to the physics world since we don't create the second
		// cannon until we hit a ball in the trajectory
		if(_shooterCatchers != null && _shooterCatchers.Count > 0) {
			AddShooterCatchersToSimulation(world);
		}
		
		// Velocity
		Vector3 unitVector;
		if(isSplitCannonBall) {
			unitVector = splitCannonFirePoint.transform.position - splitCannon.transform.position;
		}
		else {
			unitVector = firePoint.transform.position - rotationPoint.transform.position;
		}
		unitVector.z = 0; // Ignore depth
		unitVector.Normalize();
		Vector3 velocityVector = unitVector * ballVelocity;
		SexyVector2 velocity = PegglePhysicsComponent.UnityToSexyVec(velocityVector);
		
		// Do a hack to get a bigger radius for slime. We shouldn't change back the radius or it'll
		// start changing what we show on the guide. Just revert it back to the default at the end
		PhysShapeCircle circleShape = (PhysShapeCircle)physComponent.GetPhysShape();
		
		circleShape.SetVelocity(velocity);
		float defaultBallRadius = circleShape.GetRadius();
		
		if(slimeEnabled) {
			circleShape.SetRadius(ballScript.slimeSimulationRadius);
		}
		
		float elapsedTime = 0;
		
		// If resultFrames is null, we don't have to record the ball's trajectory positions in each frame iteration
		bool recordResultFrames = false;
		if(resultFrames != null)
		{
			recordResultFrames = true;
			// reserve space if required
			int capacity = Math.Min((int)(totalTime / deltaT), 1000);
			resultFrames.Capacity = resultFrames.Capacity < capacity ? capacity : resultFrames.Capacity;
		}
		
		// Take the ball's velocity at the end of the last frame (or its initial velocity if there are no previous frames)
		SexyVector2 previousPosition = velocity;
		
		float floorYForSimulation = Managers.boardManager.floorY;
		
		int lastFrameCollisionObjectCount = 0;
		int slidePegCountTemp = 0;
		// The loop also stops early when the ball touches a Shooter, touches a FirePit without
		// ring of fire, or drops below floorY.
		while(elapsedTime <= totalTime && collisions < maxCollisions) // for each increment of deltaT (up to totalTime) simulate the ball
		{
			if(recordResultFrames) {
	            resultFrames.Add(circleShape.GetPos()); // record the positions
			}
			
			SexyVector2 newCollisionPoint = new SexyVector2();
			bool hasCollided = world.UpdateOneBall(deltaT, circleShape, ref newCollisionPoint, collisionObjectSet);
			elapsedTime += deltaT;
			bool isFirepitOrShooter = false;
			if(hasCollided)
			{
				int currentFrameCollisionObjectCount = collisionObjectSet.Count;
				
				// Ball is still sliding if collisionObjectSet stays the same with at least one peg in there
				if(circleShape.IsSliding() && currentFrameCollisionObjectCount > lastFrameCollisionObjectCount) {
					slidePegCountTemp++;	
				}
				lastFrameCollisionObjectCount = currentFrameCollisionObjectCount;
				
				// Check if the slide has diverged too much from the initial direction.
				// If it has, the player should be able to control it again so uncheck the slide collision counter.
				if(!shouldFollowSlides || !circleShape.IsSliding() || !((circleShape.GetVelocity().Normalize() - previousPosition.Normalize()).Magnitude() < 0.5f)) {
					collisions++;	
				}
				
				// collisionPoints is only filled when resultFrames is given. A caller that passes
				// null for resultFrames gets an empty collisionPoints back even when hits occur.
				if(recordResultFrames) {
					collisionPoints.Add(newCollisionPoint);
	           	 	resultFrames.Add(newCollisionPoint);
				}
				
				foreach(MonoBehaviour collisionObject in collisionObjectSet) {
					if((collisionObject is Shooter) || (!ringOfFireEnabled && collisionObject is FirePit)) {
						isFirepitOrShooter = true;
						break;	
					}
				}
            }
			
			previousPosition = circleShape.GetVelocity();
			
            if(isFirepitOrShooter) {
                break;
            }
			
			if(circleShape.GetYPos() < floorYForSimulation) {
				break;	
			}
			// only want to do total time in game world, browse time is irrelevant here
        } // for each deltaT/increment of time
		
		if(Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN)) {
			// Add all the pegs we've hit that aren't indestructible
			// Don't include indestructible pegs since we'll never hit those
			int pegCount = 0;
			foreach(MonoBehaviour collisionObject in collisionObjectSet) {
				Peg peg = collisionObject as Peg;
				if(peg != null && !peg.isIndestructible) {
						pegCount++;	
				}
			}
			// We'll hit the wall before any pegs so we need to take the smallest of all pegs we hit and all pegs we've slid across
			slidePegCount = Math.Min (pegCount, slidePegCountTemp);
		}
		
		// The slime radius is swapped in only for the simulation and always restored before the
		// method returns. Otherwise the real ball would keep the larger radius.
		if(slimeEnabled) {
			circleShape.SetRadius(defaultBallRadius);	
		}
		
		Managers.physLibManager.TeardownWorld(true);
	} // SimulateOneBall()
	
	static void AddShooterCatchersToSimulation(PhysWorld world) {
		// Idea: find Shooters that can catch and *only* add those to the simulation
		if(_shooterCatchers != null) {
			int length = _shooterCatchers.Count;
			for(int index = 0; index < length; index++){	
				//Generate fake 2nd cannon
				if(Managers.objectRegistry.secondaryShooter != _shooterCatchers[index] && _shooterCatchers[index] != null) {
					_shooterCatchers[index].AddShooterCatcherPhysics(world);
				}
				
			}
		}
	}
	
	void AddShooterCatcherPhysics(PhysWorld world) {
		PhysShapeCircle newCircleShape = world.CreateShape_Circle(false);
		// bouncing off ballCatcher
		newCircleShape.SetUserData(this);
		if(_ballCaptureRadius == 0) {
			SetupBallCaptureRadius();	
		}
		newCircleShape.SetRadius(_ballCaptureRadius * Managers.boardManager.boardScale);
		newCircleShape.SetPos(transform.position.x, transform.position.y);  // no conversion here necessary
		world.AddShape(newCircleShape);
	} // AddShooterCatcherPhysics()
  
  
  void ShootAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
      bool okayToShoot = false;

      // Intro and Outro clips never launch a ball. Only the shot clip finishing does.
      if (clip.name != "Intro" && clip.name != "Outro") {
          // note that the intro/outro animation clips should not be set as the default clip
          // if they were, then when we reached the end of the animation, according to the Unity docs it would
          // just start playing the intro animation over; since the default cannon animation doesn't just "start"
          // there's no pausing. Setting the default clip to something innocuous just turns the Animator into a display
          // and shows one frame since we go "stop and reset frame" right after setting up the animator
          animator.StopAndResetFrame();
          okayToShoot = true;
		
		  if(cannonAnimatorFront != null) {
				cannonAnimatorFront.StopAndResetFrame();
				
				// The front animator's depth is saved here and restored by SpawnNextBall. It is
				// then placed 0.001 in front of the cannon's z for the rest of the shot.
				originalCannonAnimatorFrontZ = cannonAnimatorFront.gameObject.transform.position.z;
				
				// place animator behind cannon ball
				cannonAnimatorFront.gameObject.transform.position = new Vector3(cannonAnimatorFront.transform.position.x, cannonAnimatorFront.transform.position.y, cannonAnimator.transform.position.z - 0.001f);		 
		   }
      }
      
      if (okayToShoot) {
        PostAnimationShootBall();
      }
  }
	  
  void PostAnimationShootBall() {
      PostAnimationShootBallHelper(false);
      
      Managers.boardManager.BallShot(_nextBall);
      _nextBall = null;

      if (_splitCannonEnabled) {
          PostAnimationShootBallHelper(true);
          _splitCannonBall = null;
      }
      if (canCatchBall) {
          Managers.objectRegistry.secondaryShooter = null;
      }
  }
    
  void PostAnimationShootBallHelper(bool isSplitCannonBall) {
    GameObject ball = isSplitCannonBall ? _splitCannonBall : _nextBall;
    ball.GetComponent<MeshRenderer>().enabled = true;
    
    Vector3 cannonUnitVector;
    if(isSplitCannonBall) {
        cannonUnitVector = splitCannonFirePoint.transform.position - splitCannon.transform.position;
    } else {
        cannonUnitVector = firePoint.transform.position - rotationPoint.transform.position;
    }
      cannonUnitVector.z = 0; // Ignore depth
      cannonUnitVector.Normalize();

      Vector3 initialVelocity = cannonUnitVector * ballVelocity;
      SexyVector2 direction = PegglePhysicsComponent.UnityToSexyVec(initialVelocity);
      
      PegglePhysicsComponent physComponent = ball.GetComponent<PegglePhysicsComponent>();
      physComponent.MarkDirty();
      
      if(!isSplitCannonBall) {
          if (Managers.boardManager.state == BoardManager.State.ReadyToShoot || Managers.boardManager.state == BoardManager.State.ReadyToShootFromSecondaryCannon) {
              // Only the main ball rebuilds the live physics world, and only from a ready state.
              // The split ball launches into the same world.
              Managers.physLibManager.SetupWorld(true);
          }
      }
      
      PhysShape circleShape = physComponent.GetPhysShape();
      circleShape.SetVelocity(direction);
      
      ball.transform.parent = null;
      Vector3 tempPosition = ball.transform.position;
      ball.transform.position = tempPosition;
      ball.transform.rotation = Quaternion.identity;
      Transform shotEffectTransform = (isSplitCannonBall ? splitCannonFirePoint : firePoint).transform;
      if (Managers.masterPowersManager.IsActive(MasterPowersManager.MasterPowerID.BJORN))
      {
          Managers.effectManager.PlayParticleEffect(bjornCannonShotEffectPrefab,
                                                    shotEffectTransform.position,
                                                    null,
                                                    shotEffectTransform);
      }
      else
      {
          Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.CannonSmoke,
                                                    shotEffectTransform.position,
                                                    null,
                                                    shotEffectTransform);
      }
  }
  
  public void ShowFreeBallText(int freeBallScoreThresholdPassed)
  {
        if(freeBallScoreThresholdPassed > 0) 
		{
            // Each call starts its own timer. Only the timer that brings the counter back to 0
            // restores the character and hides the text. For example, two calls 0.5 s apart with a
            // 2 s time hide at 2.5 s.
            _freeBallTextCounter++;
            if(_freeBallTextCounter == 1)
            {
                freeBallText.transform.gameObject.SetActive(true);
            }
            freeBallMeter.UpdateText(true);
            freeBallText.text = SharedManagers.localizationManager.GetLocalizedString(FreeBallTextKey);
		    freeBallText.Commit();
			
			
			string uniqueFreeBallTextTweenName = "freeBallTextTween";
			// The named tween is stopped first so a repeated free ball restarts the rise and fade
			// rather than stacking tweens.
			iTween.StopByName(uniqueFreeBallTextTweenName);
			Hashtable args = new Hashtable();
			args.Add("name", uniqueFreeBallTextTweenName);
			args.Add ("from", 0f);
			args.Add("to", 1f);
			args.Add("time", freeBallTextTime);
			args.Add("onupdate", "UpdateFreeBallTextTween");
	        args.Add("onupdatetarget", this.gameObject);
			iTween.ValueTo(this.gameObject, args);
			
			StartCoroutine(ShowFreeBallTextCoroutine());
		}
  }
  
  
  void UpdateFreeBallTextTween(float val)
  {
        Vector3 position = _freeBallTextInitialPosition;
        // The tween value runs from 0 to 1. At 0.5 with freeBallTextTweenY 1, the text is raised
        // 0.5 and at half alpha.
        position.y += val * freeBallTextTweenY;
        freeBallText.transform.localPosition = position;
        Color color = freeBallText.color;
        color.a = 1 - val;
        freeBallText.color = color;
        freeBallText.Commit();
  }
    
  IEnumerator ShowFreeBallTextCoroutine()
  {
      yield return new WaitForSeconds(freeBallTextTime);
      --_freeBallTextCounter;
      if (_freeBallTextCounter == 0)
      {
        characterRoot.SetActive(true);
        freeBallText.transform.gameObject.SetActive(false);
        backingSprite.color = Color.white;
        backingSprite.ForceBuild();
        freeBallMeter.UpdateText(false);
      }
  }
  
  public void EnableSplitCannon(bool enable) {
      _splitCannonEnabled = enable;
	  splitCannon.SetActive(enable);
      
      if (enable) {
          
          // Split cannon rotates opposite of the main cannon
          // That way it knows exactly what "aim" Vector to shoot at (e.g. normal is 50/40 = 10, so split is 40/50 = -10 to normalize as 0)
          float angle = 0;
          Vector3 axis = Vector3.zero;
          // The mirror angle is taken from the main cannon's current rotation, so turning on
          // mid-aim starts symmetric.
          rotationPoint.transform.rotation.ToAngleAxis(out angle, out axis);
          splitCannon.transform.rotation = Quaternion.AngleAxis(-angle, axis);
          
          // Init the cannonball spawning proper
          if(Managers.boardManager.canShoot && (_splitCannonBall == null)) {
              // Balls get added to _nextBall - we use _splitCannonBall as a separate handle since its position will actually be different
              _splitCannonBall = SpawnBall(splitCannonFirePoint.transform.position, splitCannonFirePoint.transform);
              _splitCannonBall.GetComponent<Ball>().lastShotFrom = this;
          }
          
          // Split cannon needs it's own trajectory simulation path to avoid clobbering one from the main cannon
          if(_splitCannonSimulationPath == null) {
              _splitCannonSimulationPath = new List<SexyVector2>();
          }
      } else {
          // Cleanup
          if(_splitCannonSimulationPath != null) {
              _splitCannonSimulationPath.Clear();
              _splitCannonSimulationPath = null;
          }
          if(splitCannonGuideHitObject != null) {
			 splitCannonGuideHitObject.SetActive(false);
			}
      }
  }
  
  public List<Peg> GetCollidingPegs() {
  	if(_ballCaptureRadius == 0) {
		SetupBallCaptureRadius();
	}
      List<Peg> pegList = new List<Peg>();
      List<Peg> allPegsList = Managers.pegManager.pegs;
      int pegCount = allPegsList.Count;
      float sqrBallCaptureRadius = _ballCaptureRadius * _ballCaptureRadius;
      Vector3 shooterPos = transform.position;
      for(int i = 0; i < pegCount; ++i)
      {
          Peg peg = allPegsList[i];
          // This uses a strict less-than on squared distance, the same test as ball capture in
          // Update.
          if(VectorUtils.Get2DDistanceSquared(peg.transform.position, shooterPos) < sqrBallCaptureRadius) {
            pegList.Add (peg);
          }
      }
      return pegList;
  }
  
  public void SetGuideHitObjectInvisible(bool value)
  {
	_hideGuideHitObject = value;
  }
  
  public void SetGuideHitSprite (string spriteName, tk2dSpriteCollectionData collection = null)
  {
	tk2dSprite guideSprite = guideHitObject.GetComponent<tk2dSprite>();
	if(collection == null)
	{
		collection = _defaultGuideHitSpriteCollection;
	}
	// An empty name restores the sprite captured in Start, including its scale. A null collection
	// falls back to that default collection.
	if(string.IsNullOrEmpty(spriteName))
	{
		guideSprite.SetSprite(_defaultGuideHitSpriteCollection, _defaultGuideHitSpriteName);
		guideSprite.scale = _defaultGuideHitSpriteScale;
		
	}
	else
	{
		guideSprite.SetSprite(collection, spriteName);	
	}
	
  }
  
  public void SetGuideHitScale(Vector3 scale)
  {
  	tk2dSprite guideSprite = guideHitObject.GetComponent<tk2dSprite>();
	guideSprite.scale = scale;
  }
  
  #region Character Reactions

  public void PlayReactionAnimation(CharacterAnimation.State animationState)
  {
	  MasterPowersManager masterPowersManager = Managers.masterPowersManager;
	  // Reactions play only when no master power is active and the level has a default master.
	  if (!masterPowersManager.currentMasterPower.IsActive() && masterPowersManager.defaultMasterPowerID != MasterPowersManager.MasterPowerID.NONE) {
		  _character.PlayAnimationState(animationState, false);
	  }
  }
  #endregion
}
