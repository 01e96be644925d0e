/*
 * Drives one game ball during a shot. It builds the ball's circle physics shape and reacts to
 * physics collisions and peg touches. While a shot is in progress and the ball is not the cannon's
 * loaded ball, each Update sets its depth, then checks whether it has reached the bucket, fallen
 * below the floor, or is stuck, and keeps it between the side walls. Start subscribes to board
 * state and peg-touched events and registers the ball with the board manager; OnDestroy undoes all
 * three and hands the active particle trails to the level so they fade out. Collision and touch
 * handlers reset the board-contact timer that the stuck-ball failsafe reads, and they feed the
 * slide and wall-ball lists used for style-shot tracking.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Ball : PegglePhysicsComponent
{
	public float restitution;
    public GameObject rainbowSparklesPrefab;
    public GameObject rainbowTrailPrefab;
    public GameObject ringOfFireFX;
    public GameObject rainbowBallFX;
    public GameObject slimeBallFX;
    public GameObject extraFeverBallFX;
    /// <summary>
    /// Holds the copy spawned by ActivateExtraFeverBallTrail so AdjustBallLayering can shift it
    /// along with the ball; null until then.
    /// </summary>
    GameObject _extraFeverBallFXInstantiated = null;
    public GameObject slideSparksFX;
    public float slidingDrag;
    public bool killsMultiHitPhysicsObjects;

    /// <summary>
    /// Effects whose emission this ball currently drives. StartBallTrail refuses an object already
    /// in it, and when the ball is destroyed DetachTrailsFromBall reparents every entry and
    /// schedules its destruction.
    /// </summary>
    List<GameObject> _activeTrailFX = new List<GameObject>();

	/// <summary>
	/// Compared with the squared distance from the last recorded point, so 0.5 means a new point
	/// needs about 0.71 units of travel (sqrt 0.5 ≈ 0.707).
	/// </summary>
	public float minPositionDifferenceToRecord = 0.5f;
	public float effectZOffset = 0.3f;
	public float effectZPosition = 0.1f; //The position the special effects are given

	[HideInInspector]
	public int longShotCounter; //how many separate physics frames has this ball traveled without hitting a peg?
	[HideInInspector]
	public int slideCounter; //how many bricks has this been touching for the last several consecutive physics frames?
	[HideInInspector]
	public List<Peg> pegsInSlide = new List<Peg>();
	[NonSerialized]
	public List<Vector3> slidingBallPositions = new List<Vector3>();
	/// <summary>
	/// Filled every Update while wall recording is on. OnCollision clears it when a new collision
	/// arrives and the previous one was not a LinePhysics.
	/// </summary>
	[NonSerialized]
	public List<Vector3> wallBallPositions = new List<Vector3>();

    /// <summary>
    /// -1 means the bucket has not been hit since the last Cleanup; GetTimeSinceLastBucketCollision
    /// passes that value through.
    /// </summary>
    private float _lastBucketCollisionTime = -1;
	private List<Vector3> _recordedPositions = new List<Vector3>();

	/// <summary>
	/// Threshold for CheckForStuckBall, compared with the squared per-frame move after dividing by
	/// the squared time step modifier.
	/// </summary>
	const float ZeroTravelDistanceSquared = 0.00062500004f;
	/// <summary>
	/// While the time since last board contact is below this, Update still counts a brick touch as
	/// sliding even if the physics shape reports no slide.
	/// </summary>
	const float SlideTimeOut = 0.1f;
	bool _willBeDestroyed;
	/// <summary>
	/// The bucket shape is looked up lazily in OnCollision and dropped in Cleanup, so it is fetched
	/// again after each board state change.
	/// </summary>
	PhysShape _lastCollisionShape, _bucketPhysShape;
	Shooter _lastShotFrom;
	float _timeAtPosition;
	bool _isRecordingPositions;
	bool _addedToBoardManager;
	bool _ringOfFireEnabled;
	bool _slimeEnabled;
	float _slimeSimulationRadius;
	/// <summary>
	/// Scaled seconds since the ball last touched a peg, egg hatcher, time bomb or key. It drives
	/// both the slide grace period and the free-ball failsafe.
	/// </summary>
	float _timeSinceBallAffectedBoard;
	bool _hasAffectedBoard;
	Peg _lastPegTouched;
	float _lastSafeX;
	bool _isFeverBall; // Fever ball, or regular.
	bool _isRecordingWallBallPositions;
	GameObject _rainbowSparkles;
	GameObject _rainbowTrail;
	public delegate void BallCollisionEvent(PhysShape shape);
	public event BallCollisionEvent OnBallCollision;
	public bool isFeverBall { get { return _isFeverBall; } set { _isFeverBall = value; } }
    //the most recent object this ball hit (not including powerup+, or hits before pinball)
    public PhysShape lastCollision { get { return _lastCollisionShape; } }
    public Shooter lastShotFrom { get { return _lastShotFrom; } set { _lastShotFrom = value; } }
	public override PeggleSerializable.SerializableType serializableType { get { return PeggleSerializable.SerializableType.NotSerializable; } }
    public bool ringOfFireEnabled { get { return _ringOfFireEnabled; } }
	public bool slimeEnabled { get { return _slimeEnabled; } }
	public float slimeSimulationRadius { get { return _slimeSimulationRadius; } }
	public bool hasAffectedBoard { get { return _hasAffectedBoard; } }
	public Peg lastPegTouched { get { return _lastPegTouched; } }

    [NonSerialized]
    public bool isInWarp;
	/// <summary>
	/// Only sets a flag that WillBeDestroyed reports; nothing in this class destroys the ball
	/// because of it.
	/// </summary>
	public void MarkForDestruction() { _willBeDestroyed = true; }
	public bool WillBeDestroyed() { return _willBeDestroyed; }
	/// <summary>
	/// Clears the previous path so each recording starts fresh; Update then appends points only
	/// after enough travel.
	/// </summary>
	public void StartRecordingPositions()
	{
		_isRecordingPositions = true;
		_recordedPositions.Clear();
	}
	/// <summary>
	/// Returns the live list rather than a copy, so it keeps growing while recording and is emptied
	/// by the next StartRecordingPositions.
	/// </summary>
	public List<Vector3> GetRecordedPositions() { return _recordedPositions; }
	public void StopRecordingPositions() { _isRecordingPositions = false; }
    public event System.Action OnBallStuckTimeout;
    public event System.Action OnBallLeftScreen;
	void Start()
	{
		Managers.boardManager.OnStateChanged += OnStateChanged;
		Managers.pegManager.OnPegTouched += OnPegTouched;
		AddToBoardManager();
		_lastSafeX = transform.position.x;
	}

	/// <summary>
	/// The flag makes registration happen once, whether this is called before Start, by Start, or
	/// repeatedly.
	/// </summary>
	public void AddToBoardManager()
	{
		if (_addedToBoardManager) return;
		_addedToBoardManager = true;
		Managers.boardManager.AddBall(this);
	}
	/// <summary>
	/// An existing shape is reused when the ball rejoins a world, and its properties are reapplied
	/// only if marked dirty. In both cases the shape is moved to the transform's x/y so physics
	/// starts where the ball is drawn.
	/// </summary>
	protected override void CreatePhysicsObject(PhysWorld world)
	{
		if (_physShape == null)
		{
			PhysShapeCircle circle = world.CreateShape_Circle(true);
			SetPhysicsProperties(circle);
			_physShape = circle;
		}
        else
        {
            if (_physicsDirty) SetPhysicsProperties(_physShape as PhysShapeCircle);
            world.AddShape(_physShape);
        }
		
        Vector3 position = _transform.position;
		_physShape.SetPos(position.x, position.y);
	}
	/// <summary>
	/// The Unity SphereCollider is disabled and serves only as the source of the radius. Mass is
	/// fixed at 1, and the user data points back to this ball so touch handlers can recognise it.
	/// </summary>
	void SetPhysicsProperties(PhysShapeCircle physicsBall)
	{
		SphereCollider col = GetComponent<SphereCollider>();
		col.enabled = false;
		physicsBall.SetUserData(this);
		physicsBall.SetActive(true);
		physicsBall.SetRadius(col.radius);
		physicsBall.SetRestitution(restitution);
		physicsBall.SetMass(1.0f);
        physicsBall.SetSlidingDrag(slidingDrag);
    }

    public override void OnCollision(PhysShape shape)
	{
		// Cached after the first collision of a shot; a bucket hit records the time that
		// GetTimeSinceLastBucketCollision measures from.
		if (_bucketPhysShape == null) _bucketPhysShape = Managers.objectRegistry.bucket.GetPhysShape();
		if (shape == _bucketPhysShape)
        {
            _lastBucketCollisionTime = Time.time;
			Managers.soundManager.OnBucketHit(shape);
		}
		// This reads the previous collision, before _lastCollisionShape is overwritten below. A
		// wall hit followed by a peg keeps recording until the collision after the peg; a null
		// previous shape also ends it.
		object lastCollisionUserData = _lastCollisionShape != null ? _lastCollisionShape.GetUserData() : null;
		if (_isRecordingWallBallPositions && !(lastCollisionUserData is LinePhysics))
		{
			_isRecordingWallBallPositions = false;
			wallBallPositions.Clear();
		}

		_lastCollisionShape = shape;
		if (shape != null)
		{
			object shapeUserData = shape.GetUserData();
			// These objects count as board contact and reset the failsafe timer, as peg touches do
			// in OnPegTouched.
			if (shapeUserData is EggHatcher || shapeUserData is TimeBomb || shapeUserData is Key)
			{
				BallAffectedBoard();
			}
			else if (shapeUserData is BonusBucketBumper)
			{
				BonusBucketBumper bumper = (BonusBucketBumper)shapeUserData;
				// The bumper receives the ball's own shape, not the shape passed in.
				bumper.OnCollision(_physShape);
			}
			else
			{
				LinePhysics wall = shapeUserData as LinePhysics;
				// Only lines flagged isWall start recording; other lines leave the flag as it was.
				if (wall != null && wall.isWall) _isRecordingWallBallPositions = true;
			}
		}
		// Subscribers get every shape, including the bucket and null.
		if (OnBallCollision != null) OnBallCollision(shape);
	}
	/// <summary>
	/// The peg manager raises this for every toucher, so the user data set in SetPhysicsProperties
	/// is used to keep only this ball's touches.
	/// </summary>
	void OnPegTouched(Peg peg, PhysShape toucher)
	{
		if (toucher != null && toucher.GetUserData() is Ball)
		{
			Ball ball = toucher.GetUserData() as Ball;
			if (ball == this)
			{
				BallAffectedBoard();
				_lastPegTouched = peg;
			}
		}
	}
	public void BallAffectedBoard()
	{
		_timeSinceBallAffectedBoard = 0;
		_hasAffectedBoard = true;
	}
	/// <summary>
	/// Resets the slide and long-shot state and the last touched peg; the wall recording flag
	/// itself is left unchanged.
	/// </summary>
	public void ClearStyleShotHistory()
	{
		_lastPegTouched = null;
		pegsInSlide.Clear();
		slidingBallPositions.Clear();
		wallBallPositions.Clear();
		slideCounter = 0;
		longShotCounter = 0;
	}
	/// <summary>
	/// Runs on every board state change and on destroy, so bucket timing and the cached bucket
	/// shape never carry into the next state.
	/// </summary>
	void Cleanup()
	{
		_lastCollisionShape = null;
        _lastBucketCollisionTime = -1;
		_bucketPhysShape = null;
	}
	void OnStateChanged(BoardManager.State currentState)
	{
        if(ringOfFireFX.activeSelf && currentState == BoardManager.State.ReadyToShootFromSecondaryCannon)
        {
            this.InvokeAsync(0.01f,() =>
            {
                //HACK - There is a possibility that the level_objects components have been reset/restored in the next frame.
                // This is a basic guarantee that the ring of fire will be within the sidewalls at the next ball pose.
                UpdateEffectZPosition(ringOfFireFX.transform);
            });
        }

		Cleanup();
	}

	/// <summary>
	/// Unsubscribes from both events subscribed in Start and removes the ball from the board
	/// manager, after its trails have been handed off.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Cleanup();
        DetachTrailsFromBall();
		Managers.boardManager.RemoveBall(this);
		Managers.pegManager.OnPegTouched -= OnPegTouched;
		Managers.boardManager.OnStateChanged -= OnStateChanged;
	}

    /// <summary>
    /// For example, a bucket hit at time 10.0 queried at 10.5 returns 0.5.
    /// </summary>
    public float GetTimeSinceLastBucketCollision() {
        if(_lastBucketCollisionTime < 0) {
            return -1;
        }
        return Time.time - _lastBucketCollisionTime;
    }

    /// <summary>
    /// A new copy of the prefab is spawned, then every TrailRenderer under the ball is turned off,
    /// including any in the new copy.
    /// </summary>
    public void ActivateExtraFeverBallTrail()
    {
        _extraFeverBallFXInstantiated = StartBallTrail(extraFeverBallFX, true);
        EnableTrailRenderer(false);
    }

    /// <summary>
    /// With effectIsPrefab, a new copy is spawned effectZOffset further along z and parented to the
    /// ball; otherwise the given object itself is reused. Returns null when that object is already
    /// active, so callers storing the result may get null.
    /// </summary>
    public GameObject StartBallTrail(GameObject fx, bool effectIsPrefab = false)
    {
        GameObject spawnedfx = fx;
        if (effectIsPrefab)
        {
            Vector3 spawnPosition = transform.position;
            spawnPosition.z += effectZOffset;
            spawnedfx = (GameObject) Instantiate(fx, spawnPosition, transform.rotation);

            //The trail has not been destroyed on level load if it is a prefab.
            spawnedfx.transform.parent = gameObject.transform;
        }

        if(_activeTrailFX.Contains(spawnedfx))
        {
            return null;
        }
        spawnedfx.SetActive(true);
        spawnedfx.particleSystem.enableEmission = true;
        _activeTrailFX.Add(spawnedfx);
        return spawnedfx;
    }

    /// <summary>
    /// Emission stops, but the object stays active so existing particles finish. Once removed from
    /// the list, DetachTrailsFromBall no longer reparents or destroys it.
    /// </summary>
    public void StopBallTrailEmission(GameObject fx)
    {
        fx.particleSystem.enableEmission = false;
        _activeTrailFX.Remove(fx);
    }

    //If the ball is destroyed when there are particle effects still on screen....
    // This method will move all the particle effects to the board transform,
    // and delay their destruction until the expirey of longest particle system.
    void DetachTrailsFromBall()
    {
        // When there is no level object to move trails onto, nothing is detached and emission is
        // left running.
        if(Managers.objectRegistry == null || Managers.objectRegistry.levelObjects == null)
        {
            return;
        }
        int numberOfTrails = _activeTrailFX.Count;
        for (int i = 0; i < numberOfTrails; i++)
        {
            GameObject trail = _activeTrailFX[i];
            trail.transform.parent = Managers.objectRegistry.levelObjects.transform;
            // Each trail is kept alive for its particle duration, and the board manager runs the
            // delayed Destroy.
            float duration = EffectManager.GetComplexParticleEffectDuration(trail);

            Managers.boardManager.InvokeAsync(duration, () => {
                    Destroy(trail);
            });
        }

        // These effects only stop emitting here; unless they are also in the active list, they
        // stay parented to the ball.
        if (_rainbowSparkles != null)
            _rainbowSparkles.particleSystem.enableEmission = false;
        if (_rainbowTrail != null)
            _rainbowTrail.particleSystem.enableEmission = false;

        if(ringOfFireFX.activeSelf)
        {
            ParticleSystem[] emitters = ringOfFireFX.GetComponentsInChildren<ParticleSystem>();
            foreach(ParticleSystem emitter in emitters)
            {
                if(emitter != null)
                {
                    emitter.enableEmission = false;
                }
            }
        }
    }

    /// <summary>
    /// The first call spawns the sparkles and restores the prefab's local offset under the ball.
    /// Later calls reuse the stored object, and StartBallTrail leaves it unchanged if it is still
    /// active.
    /// </summary>
    public void StartFeverTrail()
    {
        if (_rainbowSparkles == null)
        {
            _rainbowSparkles = StartBallTrail(rainbowSparklesPrefab, true);
            _rainbowSparkles.transform.localPosition = rainbowSparklesPrefab.transform.localPosition;
        }
        else
        {
            StartBallTrail(_rainbowSparkles); 
        }
        Managers.soundManager.StartBallFeverTrail(gameObject);
    }

    public void StopFeverTrail()
    {
        StopBallTrailEmission(_rainbowSparkles);
        Managers.soundManager.StopBallFeverTrail(gameObject);
    }

	/// <summary>
	/// Near the cannon the ball is drawn with the cannon, otherwise with the bucket. For example, a
	/// fire point 2 units from the rotation point gives a squared length of 4, so within about 2.01
	/// units (sqrt 4.04) the ball's z becomes 0.1 below the cannon front's z; elsewhere it becomes
	/// 0.01 above the bucket front's z.
	/// </summary>
	void AdjustBallLayering()
	{
		Shooter shooter = Managers.objectRegistry.primaryShooter;

		//if the ball will be in the cannon, brick walls, or self, layering is in front of the cannon
		Vector2 distanceFromCannon = (Vector2)shooter.rotationPoint.transform.position - (Vector2)transform.position;
		Vector2 distanceToCannonRotationPoint = (Vector2)shooter.firePoint.transform.position - (Vector2)shooter.rotationPoint.transform.position;
		float shooterDistanceSquared = distanceFromCannon.sqrMagnitude;
		float shooterLengthSquared = distanceToCannonRotationPoint.sqrMagnitude;
		Vector3 pos = gameObject.transform.position;
		if (shooterDistanceSquared < shooterLengthSquared * 1.01f)
		{
			Vector3 shootingPosition = gameObject.transform.position;
			shootingPosition.z = shooter.cannonAnimatorFront.gameObject.transform.position.z - 0.1f;
			gameObject.transform.position = shootingPosition;
		}
		else //otherwise, the ball is behind the cannon, and it may collide with the bucket
		{
			Bucket bucket = Managers.objectRegistry.bucket;
			Vector3 postShootingPosition = gameObject.transform.position;
			postShootingPosition.z = bucket.bucket_sprite_front.transform.position.z + 0.01f;
			gameObject.transform.position = postShootingPosition;
		}
		// Each effect gets the old position minus the new one added; for example, a ball moved
		// from z 1.0 to 0.9 adds 0.1 to each effect's z.
		if (pos.z != gameObject.transform.position.z) //The ball has had its layering changed, update the position of all the FX so they follow it.
		{
			Vector3 diff = pos - gameObject.transform.position;
			if (ringOfFireFX != null) ringOfFireFX.transform.position += diff;
			if (rainbowBallFX != null) rainbowBallFX.transform.position += diff;
			if (_extraFeverBallFXInstantiated != null) _extraFeverBallFXInstantiated.transform.position += diff;
			if (slideSparksFX != null) slideSparksFX.transform.position += diff;
			if (slimeBallFX != null) slimeBallFX.transform.position += diff;
		}
    }

    /// <summary>
    /// The bucket, floor, stuck, wall and slide logic runs only during a shot and not for the
    /// loaded ball, but base.Update runs every frame.
    /// </summary>
    protected override void Update()
    {
		BoardManager bm = Managers.boardManager;
		if (bm.state == BoardManager.State.ShotInProgress && Managers.objectRegistry.primaryShooter.nextBall != gameObject)
		{
			Bucket bucket = Managers.objectRegistry.bucket;
			
			AdjustBallLayering();

			// Bucket, floor and stuck checks are exclusive, so a ball in the bucket or below the
			// floor does not advance the stuck or failsafe timers that frame.
			if (bucket && bucket.ContainsPhysShape(_physShape) && bucket.gameObject.activeSelf)
			{
				if (ringOfFireFX != null) ringOfFireFX.SetActive(false);
				bm.BallInBucket(this);
			}
			else if (_transform.position.y < bm.floorY) //if ball leaves screen ON BOTTOM
			{
                // When a listener exists, it alone handles leaving the screen and BallFinished is
                // not called here. The abyss sound plays either way, at the last x inside the
                // walls.
                if (OnBallLeftScreen != null) {
						OnBallLeftScreen();
					}
				else {
					if (ringOfFireFX != null) ringOfFireFX.SetActive(false);
					bm.BallFinished(this);
				}
				Managers.soundManager.BallIntoAbyss(_lastSafeX);
			}
			else
			{
				CheckForStuckBall();
			}
			CheckForOutsideWalls();
			if (_isRecordingPositions)
			{
				// The first point is always stored; later points need
				// minPositionDifferenceToRecord of squared travel.
				if (_recordedPositions.Count == 0 || (transform.position-_recordedPositions[_recordedPositions.Count - 1]).sqrMagnitude >= minPositionDifferenceToRecord)
				{
					_recordedPositions.Add(transform.position);
				}
			}
			if (_isRecordingWallBallPositions) wallBallPositions.Add(transform.position);

			PhysShapeCircle circle = _physShape as PhysShapeCircle;
			bool sliding = circle != null && circle.IsSliding();
			slideSparksFX.SetActive(sliding);
			// The rainbow trail is spawned once, only after the sparkles are active during fever.
			// It is placed at the ball's x/y but at the prefab's z, and TrailRenderers are then
			// disabled.
			if (_rainbowSparkles != null && _rainbowSparkles.activeSelf && _rainbowTrail == null && Managers.feverManager.IsFeverModeActive())
			{
				_rainbowTrail = StartBallTrail(rainbowTrailPrefab, true);
				var position = transform.position;
				position.z = rainbowTrailPrefab.transform.position.z;
				_rainbowTrail.transform.position = position;
				EnableTrailRenderer(false);
			}

			// Example: the ball touches brick A, then brick B while sliding. slideCounter becomes
			// 2, pegsInSlide holds [A, B], and BallSlideCounterChanged is raised twice. Once
			// neither the sliding nor the grace condition holds, all three are reset.
			if (lastPegTouched != null && lastPegTouched.isBrick && (sliding || _timeSinceBallAffectedBoard < SlideTimeOut))
			{
				int c = pegsInSlide.Count;
				if (c == 0 || lastPegTouched != pegsInSlide[c - 1])
				{
					slideCounter++;
					pegsInSlide.Add(lastPegTouched);
					slidingBallPositions.Add(transform.position);
					Managers.boardManager.BallSlideCounterChanged(this, lastPegTouched);
				}
			}
			else if (slideCounter != 0)
			{
				slideCounter = 0;
				pegsInSlide.Clear();
				slidingBallPositions.Clear();
			}
		}
		base.Update();
		
    }

    //Keeps the ball from escaping the board walls.
    void CheckForOutsideWalls() {
        Vector3 pos = _transform.position;
		
		if(!Managers.boardManager.IsBetweenWalls(pos.x)) {
			
           // The ball snaps back to the last x seen inside the walls, and the physics shape is
           // moved too. Horizontal speed is cut by 10%, so a vx of 5 becomes 4.5. _lastSafeX
           // starts at the spawn x set in Start.
           pos.x = _lastSafeX;
           _transform.position = pos;
           _physShape.SetPos(pos.x, pos.y);
		   
		   //A bit-o-spreading to avoid escape velocity.
		   SexyVector2 vel = _physShape.GetVelocity();
		   vel.x = vel.x * 0.9f;
		   _physShape.SetVelocity(vel);
		   
        }
        else {
           _lastSafeX = pos.x;
        }
    }

    /// <summary>
    /// Checks if ball is stuck and invokes fail-safe if necessary.
    /// </summary>
	void CheckForStuckBall()
	{
		Vector3 pos = _transform.position;
		Vector3 posDiff = pos - _lastPosition;
		// The modifier is squared because posDiff is compared as a squared length.
		float magicNumber = Managers.physLibManager.timeStepModifier * Managers.physLibManager.timeStepModifier; // sorry about that

        // Check if ball is in the same position
		if (posDiff.sqrMagnitude/magicNumber < ZeroTravelDistanceSquared)
		{
			// Stuck time only builds while movement stays under the threshold, and any real move
			// resets it. On timeout the board crumbles and the counter restarts, so it fires at
			// most once per timeout period.
			_timeAtPosition += Time.deltaTime * Managers.physLibManager.timeStepModifier;
			if (_timeAtPosition >= Managers.boardManager.ballStuckTimeout) {
				Managers.boardManager.DoCrumbleBoard(false);
				_timeAtPosition = 0;
				if (OnBallStuckTimeout != null) {
					OnBallStuckTimeout();
				}
			}
		}
		else
		{
			_timeAtPosition = 0;
		}

        // Check failsafe timeout that will grant a free ball
		_timeSinceBallAffectedBoard += Time.deltaTime * Managers.physLibManager.timeStepModifier;
        // Double the timeout while fever mode is active
		float failsafeTimeout = Managers.feverManager.IsFeverModeActive() ? 2.0f * Managers.boardManager.stuckBallFailsafeTimeout : Managers.boardManager.stuckBallFailsafeTimeout;
		if (_timeSinceBallAffectedBoard >= failsafeTimeout)
		{
            InvokeBallFailsafe ();
		}
	}

    /// <summary>
    /// In fever the ball is moved 3 units above the bonus bucket back at index 2, and the game
    /// object is synced from physics. Otherwise the ball is finished, a free ball is granted, and
    /// the prompt appears at the ball's position. The timer is reset in both cases.
    /// </summary>
    void InvokeBallFailsafe () {

        // Fever mode- Ball is sent back to the middle of the bonus buckets
		if (Managers.feverManager.IsFeverModeActive ())
        {
			Managers.logManager.log ("stuck ball fever failsafe");
			Vector3 middleBonusBucket = Managers.objectRegistry.bonusBuckets.backs [2].transform.position;
			GetPhysShape().SetPos (PegglePhysicsComponent.UnityToSexyVec(middleBonusBucket + Vector3.up*3));
			PushPhysicsStateToGameObject ();
		}
        // Non-fever mode: Ball is lost. Free ball is granted and a visual indicator is displayed
		else
        {
			Managers.logManager.log ("stuck ball failsafe");
			Managers.boardManager.PreventCoinFlip();
			Managers.boardManager.GrantFreeBall(false, null, "stuck_ball_failsafe", -1);
			Managers.boardManager.BallFinished(this);
			Managers.objectRegistry.ballReturnedPrompt.Activate(_transform.position);
		}
		_timeSinceBallAffectedBoard = 0;
    }
    
    /// <summary>
    /// A supplied prefab is set as the one the ring effect's InstantiateOnAwake uses. The ring is
    /// then moved to the effect z, toggled, and added to or removed from the active trails.
    /// </summary>
    public void EnableRingOfFire(bool enable, GameObject ballFXPrefab = null)
	{
		_ringOfFireEnabled = enable;
		if (enable && ballFXPrefab != null)
		{
			InstantiateOnAwake reapplyPowerUpColor = ringOfFireFX.GetComponent<InstantiateOnAwake>();
			if (reapplyPowerUpColor != null)
			{
				reapplyPowerUpColor.prefabToInstantiate = ballFXPrefab;
			}
		}

        UpdateEffectZPosition(ringOfFireFX.transform);
		ringOfFireFX.SetActive(enable);
		if (enable == true)
			_activeTrailFX.Add(ringOfFireFX);
		else
			_activeTrailFX.Remove(ringOfFireFX);
    }

	void UpdateEffectZPosition(Transform effectTransform)
	{
		var tweak = effectTransform.position;
		// The position is written only when z differs.
		if (tweak.z != effectZPosition)
		{
			tweak.z = effectZPosition;
			effectTransform.position = tweak;
		}
	}
    
    /// <summary>
    /// The effect is rescaled to blastRadius even when it is being disabled.
    /// </summary>
    public void EnableRainbowBall(bool enable, float blastRadius)
    {
        _ringOfFireEnabled = enable;
        rainbowBallFX.SetActive(enable);
        ScaleEffectSprite(rainbowBallFX, blastRadius);
    }

	public void EnableSuperSlime(bool enable, float slimeRadius, float simulationRadius)
	{
		_slimeEnabled = enable;
		_slimeSimulationRadius = simulationRadius;
		slimeBallFX.SetActive(enable);
		// The slime effect is scaled to slimeRadius, while simulationRadius is only stored for the
		// slimeSimulationRadius getter.
		ScaleEffectSprite(slimeBallFX, slimeRadius);
	}

    public void EnableTrailRenderer(bool enabled)
    {
        TrailRenderer[] trails = gameObject.GetComponentsInChildren<TrailRenderer>();
        foreach(TrailRenderer tr in trails) {
            tr.enabled = enabled;
        }
    }

	public void ScaleEffectSprite(GameObject effectObject, float radius)
	{
		var ballScale = transform.localScale.x;
		var ballRadius = GetComponent<SphereCollider>().radius;
		// Example: radius 3, collider radius 0.5 and ball scale 0.2 give an effectScale of 1.2,
		// and the local position is multiplied by 1.2 / 0.2 = 6.
		var effectScale = (radius / ballRadius ) * ballScale;
		effectObject.transform.localPosition = (effectScale / ballScale) * effectObject.transform.localPosition;
		effectObject.transform.localScale = new Vector3(effectScale, effectScale, 1);
		
	}
	
	public void SetBallSprite(string spriteName)
	{
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		sprite.SetSprite(spriteName);
	}
}
