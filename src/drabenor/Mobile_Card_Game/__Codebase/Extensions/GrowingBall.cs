using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Master power that swaps the shooter's ball for a growing ball. Qualifying collisions grow it up
/// to maxScaleFactor. It explodes once it has sat at max scale longer than explosionDelay, or on
/// its first growth-qualifying hit after a relaunch from the bucket.
/// </summary>
public class GrowingBall : MasterPower
{
	#region Public Member Data
	public GameObject growBallPrefab;
	public GameObject debugExplosionPrefab;
	public GameObject sodaSprayPrefab;

	public float maxScaleFactor = 2f;
	public float scaleIncreasePerHit = 0.1f;
	public float debugExplosionTime;
	public float debugExplosionDestructionDelay;
	public float minimumCollisionDelay;
	public float minimumSameObjectCollisionDelay;
	public float minimumVelocityThreshold;
	public float explosionDelay;
	public float explosionActivationDelay;
	public float disableBucketCollisionOnRelaunchTime = 0.1f;
	public float yVelocityWhenLaunchedFromBucket;
	public int numberOfHitsByBall;
	public Vector3 customGuideHitScale;
	public bool adjustPositionWithGrowth;
	public bool launchFromBucketWhenGoingOffscreen;
	public bool litPegsGrowBall;
	public float growAnimationTime;
	public iTween.EaseType growAnimationEaseType;
	public List<BallParameters> ballParametersPerSize; // Parameters spread evenly from the initial size up to the max size
	#endregion


	#region Private Member Data
	private HashSet<Peg> _pegsHitThisShot = new HashSet<Peg>();
	private float _currentBallScale = 1f; 
	private bool _feverStarting;
	private bool _explodeOnNextCollision;
	private float _originalGraphicSize;
	private float _originalColliderSize;
	private GameObject _originalBallPrefab;
	private Ball _currentBall;
	private PhysShape _lastShape;
	private float _currentExplosionTimer;
	private float _currentCollisionDelay;
	private string _newGuideHitSpriteName;
	private tk2dSpriteCollectionData _newGuideHitSpriteCollection;
	private Shooter _shooter; 
	#endregion


	#region Monobehavior Overrides
	/// <summary>
	/// These originals are what OnPreBonusShot and OnShotEnd restore, so they must be cached before
	/// any shot changes the shooter.
	/// </summary>
	private void Start()
	{
		_shooter = Managers.objectRegistry.primaryShooter;
		_originalBallPrefab = Managers.objectRegistry.primaryShooter.ballPrefab;
		_originalGraphicSize = _shooter.ballGraphicsScale;
		_originalColliderSize = _shooter.ballColliderSize;

		// growBallPrefab must carry a tk2dSprite; its current sprite becomes the aiming guide's
		// hit sprite while the power is active.
		tk2dSprite newGuideHitSprite = growBallPrefab.GetComponent<tk2dSprite>();
		_newGuideHitSpriteName = newGuideHitSprite.CurrentSprite.name;
		_newGuideHitSpriteCollection = newGuideHitSprite.Collection;

		_feverStarting = false;
	}

	private void OnPreBonusShot()
	{
		// Only Start clears this flag, so once the fever bonus shot begins, later shot setups no
		// longer swap in the growing ball.
		_feverStarting = true;

		// Cleanup effect stuff - we clear out any GrowingBalls immediately so the fever bonus shot occurs as if they had
		// never existed. Save in-progress results by calling ExplodeBall once early.
		if(_currentBall != null)
		{
			ExplodeBall(true);
		}

		_shooter.ballGraphicsScale = _originalGraphicSize;
		_shooter.ballColliderSize = _originalColliderSize;
		_shooter.ballPrefab = _originalBallPrefab;
		_shooter.SetGuideHitSprite(null, null);

		// Removes its own subscription so it runs once per registration.
		Managers.feverManager.preAutoBonusShotEvent -= OnPreBonusShot;
	}

	private void Update()
	{
		// Timers advance only while a shot is in flight. Growth below max resets the explosion
		// timer; growth at the cap does not, so the explosion comes explosionDelay after first
		// reaching max.
		if(IsActive() && Managers.boardManager.state == BoardManager.State.ShotInProgress)
		{
			_currentExplosionTimer += Time.deltaTime;
			_currentCollisionDelay += Time.deltaTime;
			if(_currentBallScale >= maxScaleFactor && _currentExplosionTimer > explosionDelay && _currentBall != null)
			{
				ExplodeBall(true);
			}
		}
	}
	#endregion


	#region Other Public Functions
	public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider)
	{
		// Only register the callbacks for this class if we weren't already active
		if(!_wasActiveAtStartOfShot)
		{
			RegisterCallbacks();
		}
	}

	public override void OnShotSetup()
	{
		// The base call must come first: it computes _activeDuringThisShot, which everything below
		// depends on.
		base.OnShotSetup();
		_currentBall = _shooter.nextBall.GetComponent<Ball>();
		if(_activeDuringThisShot && !_feverStarting)
		{
			if(_shooter.ballPrefab != growBallPrefab)
			{
				_shooter.ballPrefab = growBallPrefab;
				_shooter.SpawnNextBall();
				_currentBall = _shooter.nextBall.GetComponent<Ball>();
				RegisterCallbacks();
			}

			_explodeOnNextCollision = false;
			_currentCollisionDelay = 0f;

			// These are per-ball subscriptions; ExplodeBall and OnBallBurned remove them.
			_currentBall.OnBallCollision += OnBallCollision;
			_currentBall.OnBallStuckTimeout += OnBallStuckTimeout;
			if(launchFromBucketWhenGoingOffscreen)
			{
				_currentBall.OnBallLeftScreen += OnBallLeftScreen;
			}
			_shooter.SetGuideHitSprite(_newGuideHitSpriteName, _newGuideHitSpriteCollection);
			_shooter.SetGuideHitScale(customGuideHitScale);
		}
	}

	public override void OnBallShot(bool fromPrimaryShooter)
	{
		base.OnBallShot(fromPrimaryShooter);
		if(_activeDuringThisShot && !_feverStarting)
		{
			// Restored right after firing so balls spawned later this shot use the normal prefab;
			// OnShotEnd puts growBallPrefab back if the power continues.
			_shooter.ballPrefab = _originalBallPrefab;
			_shooter.SetGuideHitSprite(null, null);
		}
	}

	public override void OnShotEnd()
	{
		base.OnShotEnd();
		// Per-shot reset. If the power continues, the growing prefab is queued for the next shot;
		// otherwise board and fever callbacks are released.
		if(_activeDuringThisShot || _wasNewlyActivatedDuringThisShot)
		{
			_currentBallScale = 1f;
			_currentExplosionTimer = 0f;
			_currentCollisionDelay = 0f;
			_currentBall = null;
			_pegsHitThisShot.Clear();

			_shooter.ballGraphicsScale = _originalGraphicSize;
			_shooter.ballColliderSize = _originalColliderSize;
			if(WillBeActiveDuringNextShot() && !_feverStarting)
			{
				_shooter.ballPrefab = growBallPrefab;
			}
			else
			{
				BoardManager boardManager = Managers.boardManager;
				boardManager.OnBallBurned -= OnBallBurned;
				boardManager.OnBucketFreeBall -= OnBucketFreeBall;
				Managers.feverManager.preAutoBonusShotEvent -= OnPreBonusShot;
			}
		}
	}
	#endregion


	#region Private Functions
	private void RegisterCallbacks()
	{
		BoardManager boardManager = Managers.boardManager;
		boardManager.OnBallBurned += OnBallBurned;
		boardManager.OnBucketFreeBall += OnBucketFreeBall;
		Managers.feverManager.preAutoBonusShotEvent += OnPreBonusShot;
	}

	/// <summary>
	/// Relaunches the ball from the bucket, keeping its x velocity and replacing y. The bucket
	/// stays non-collidable for disableBucketCollisionOnRelaunchTime, then the ball is armed to
	/// explode on its next qualifying collision. Unsubscribing limits this to one relaunch per
	/// ball.
	/// </summary>
	private void OnBallLeftScreen()
	{
		Bucket bucket = Managers.objectRegistry.bucket;
		var bucketPos = bucket.transform.position;

		PhysShape ballShape = _currentBall.GetPhysShape();
		var velocity = ballShape.GetVelocity();
		velocity.y = yVelocityWhenLaunchedFromBucket;
		ballShape.SetVelocity(velocity);
		ballShape.SetPos(bucketPos.x, bucketPos.y);
		_currentBall.PushPhysicsStateToGameObject();
		
		_explodeOnNextCollision = true;
		bucket.SetCollidable(false);
		this.InvokeAsync(disableBucketCollisionOnRelaunchTime, () =>
		{
			bucket.SetCollidable(true);
			Managers.boardManager.disableBallFinishInBucket = false;
		});
		_currentBall.OnBallLeftScreen -= OnBallLeftScreen;
	}

	private void OnBucketFreeBall()
	{
		// Only do this if the power was active at the start of the ball shot
		if(_wasActiveAtStartOfShot && !_explodeOnNextCollision && launchFromBucketWhenGoingOffscreen)
		{
			var boardManager = Managers.boardManager;
			boardManager.disableBallFinishInBucket = true;
			boardManager.PreventCoinFlip();
			OnBallLeftScreen();
		}
	}

	private void OnBallStuckTimeout()
	{
		if(_lastShape == null)
		{
			return;
		}

		// If the peg hit is gone, can't grow, abort
		var peg = _lastShape.GetUserData() as Peg;
		if(peg != null && peg.IsRemoved)
		{
			return;
		}

		// A stuck ball counts as hitting its last grown-on shape again, bypassing the collision
		// delay and speed thresholds.
		var velocity = _currentBall.GetPhysShape().GetVelocity();
		HandleBallCollision(_lastShape, velocity);
	}

	private void OnBallCollision(PhysShape shape)
	{
		if(shape == null)
		{
			return;
		}

		var velocity = _currentBall.GetPhysShape().GetVelocity();
		// _currentCollisionDelay resets only on growth, so both delays are measured from the last
		// growth, not from the last contact.
		if(_currentCollisionDelay >= minimumCollisionDelay && velocity.Magnitude() > minimumVelocityThreshold)
		{
			// Grow the ball when it hits a new surface and after an appropriate delay is hit running into the same surface
			if(_lastShape != shape || _currentCollisionDelay >= minimumSameObjectCollisionDelay)
			{
				HandleBallCollision(shape, velocity);
			}
		}

		// Setup peg crumbles on collision to work with ball characteristics
		var peg = shape.GetUserData() as Peg;
		if(peg != null && !peg.crumbleOnTouch && !peg.isIndestructible)
		{
			int sizeIndex = CalculateParameterIndex();
			BallParameters sizeParams = ballParametersPerSize[sizeIndex];
			peg.crumbleOnTouch = true;
			peg.crumbleOnTouchDelay = sizeParams.pegCrumbleDelay;
			peg.SetCrumbleDelayTimeRemaining(sizeParams.pegCrumbleDelay);

			// Extra collisions are simulated to deal with multiple hits in a single peg hit. Use null for the physics shape since
			// we don't want any additional calculations happening there for this; just damage to the peg.
			for(int i = 0; i < numberOfHitsByBall - 1; i++)
			{
				peg.OnCollision(null);
			}
		}
	}

	private void HandleBallCollision(PhysShape shape, SexyVector2 oldVelocity)
	{
		var linePhysics = shape.GetUserData() as LinePhysics;
		// This returns before the _explodeOnNextCollision check, so walls and the ceiling never
		// set off the armed explosion.
		if(linePhysics != null && (linePhysics.isWall || linePhysics.gameObject == Managers.objectRegistry.ceiling))
		{
			// Don't grow on walls/ceiling
			return;
		}

		var peg = shape.GetUserData() as Peg;
		// With litPegsGrowBall off, each peg grows the ball at most once per shot; a repeat hit on
		// such a peg also cannot set off the armed explosion.
		if(!litPegsGrowBall && peg != null)
		{
			if(_pegsHitThisShot.Contains(peg))
			{
				// Hit a peg we've already grown on this shot; no growing on this hit.
				return;
			}
			_pegsHitThisShot.Add(peg);
		}

		if(_explodeOnNextCollision)
		{
			ExplodeBall(true);
			return;
		}

		_lastShape = shape;
		_currentCollisionDelay = 0f;
		// With the defaults of 1 to 2 in steps of 0.1, roughly ten growing hits reach the cap.
		_currentBallScale += scaleIncreasePerHit;
		if(_currentBallScale > maxScaleFactor)
		{
			_currentBallScale = maxScaleFactor;
		}
		else
		{
			_currentExplosionTimer = 0f;	
		}
		
		if(!_currentBall.WillBeDestroyed())
		{
			// Spawn a new ball at current ball location with increased size & velocity for this shot; 
			// destroy the current ball quietly so it will no longer impact the flow of the game
			var oldBallTransform = _currentBall.transform;
			Vector3 oldScale = oldBallTransform.localScale;
			// Throws InvalidCastException if the ball's collider is not a SphereCollider.
			var oldSphereCollider = (SphereCollider)_currentBall.collider;
			float oldRadius = oldSphereCollider.radius;

			int sizeIndex = CalculateParameterIndex();
			BallParameters sizeParams = ballParametersPerSize[sizeIndex];
			
			// Set before SpawnBall so the spawn uses the grown size; they stay scaled until
			// OnShotEnd or OnPreBonusShot restores them.
			_shooter.ballGraphicsScale = _originalGraphicSize * _currentBallScale;
			_shooter.ballColliderSize = _originalColliderSize * _currentBallScale;
			var ballObject = _shooter.SpawnBall(oldBallTransform.position, Managers.objectRegistry.levelObjects.transform, _currentBall.gameObject);
			ballObject.transform.rotation = oldBallTransform.rotation;
			var currentPhysBall = (PhysShapeCircle)_currentBall.GetPhysShape();

			DoBallScaleTween(oldScale);

			if(adjustPositionWithGrowth && _currentBallScale < maxScaleFactor)
			{
				// Don't adjust positions when we're at max scale to prevent the ball from "getting out of the tunnel" with a forced position inside a peg
				float newRadius = oldSphereCollider.radius;
				var peggleComponent = shape.GetUserData() as PegglePhysicsComponent;
				if(peggleComponent != null)
				{
					var currentPosition = ballObject.transform.position;
					var otherPosition = peggleComponent.transform.position;
					currentPosition.z = otherPosition.z;
					// A negative distance moves away from the hit object by the radius gained,
					// pushing the grown ball back out of it.
					currentPosition = Vector3.MoveTowards(currentPosition, otherPosition, -(newRadius - oldRadius));
					currentPhysBall.SetPos(currentPosition.x, currentPosition.y);
					_currentBall.PushPhysicsStateToGameObject();
				}
			}

			// Update the ball's restitution so it bounces realistically off the newly grown ball.
			_currentBall.restitution = sizeParams.restitution;
			_currentBall.MarkDirty();

			// Adjust velocity based on ball parameters. Without this adjustment, ball might bounce "off" a peg instead of "into" it, for example,
			// as the new larger ball is colliding with the peg later.
			SexyVector2 newVelocity = new SexyVector2(oldVelocity.x * sizeParams.ballVelocityFactor, oldVelocity.y * sizeParams.ballVelocityFactor);
			currentPhysBall.SetVelocity(newVelocity);

			// Adjust surrounding pegs to take collision into account with new ball size parameters
			var ballPosition = _currentBall.transform.position;
			float pegCrumbleRadius = currentPhysBall.GetRadius();
			var nearbyPegs = Managers.pegManager.FindPegsInRadius(ballPosition, pegCrumbleRadius);
			for(int i = 0, length = nearbyPegs.Count; i < length; i++)
			{
				Peg targetPeg = nearbyPegs[i];
				// Pegs already set to crumble keep their existing delay.
				if(!targetPeg.crumbleOnTouch)
				{
					targetPeg.ForceTouchedState(true);
					targetPeg.crumbleOnTouch = true;
					targetPeg.crumbleOnTouchDelay = sizeParams.pegCrumbleDelay;
					targetPeg.SetCrumbleDelayTimeRemaining(sizeParams.pegCrumbleDelay);
				}
			}

			// Adjust ball graphics if a custom sprite is specified on the size parameters. By default, the growing ball should have a nearly identical
			// graphic to the peggle ball, so we can just adjust size & leave it be.
			if(!string.IsNullOrEmpty(sizeParams.overrideSpriteName))
			{
				var ballSprite = _currentBall.GetComponent<tk2dSprite>();
				ballSprite.SetSprite(sizeParams.overrideSpriteName);
				// Vector3.zero here means keep the sprite's current scale.
				if(sizeParams.overrideSpriteScale != Vector3.zero)
				{
					ballSprite.scale = sizeParams.overrideSpriteScale;
				}
			}
		}
	}

	// Ensure that "old" size is noticeable on growth
	private void DoBallScaleTween(Vector3 oldScale)
	{
		var param = new Hashtable();
		// Stopping running tweens first keeps back-to-back growths from stacking scale tweens on
		// the same object.
		iTween.Stop(_currentBall.gameObject);
		param.Add("scale", oldScale);
		param.Add("time", growAnimationTime);
		param.Add("easetype", growAnimationEaseType);
		iTween.ScaleFrom(_currentBall.gameObject, param);
	}

	/// <summary>
	/// Maps scale linearly onto the list. The step size cancels out: the ratio is (scale - 1) /
	/// (max - 1). With max 2 and 5 entries, scale 1.5 gives 0.5 * 4 = index 2. The list must be
	/// non-empty and maxScaleFactor above 1, or the index is out of range.
	/// </summary>
	private int CalculateParameterIndex()
	{
		float maxScaleInFactors = (maxScaleFactor - 1f) / scaleIncreasePerHit;
		float currentScaleInFactors = (_currentBallScale - 1f) / scaleIncreasePerHit;

		int sizesMinusOne = ballParametersPerSize.Count - 1; 
		float ratio = currentScaleInFactors / maxScaleInFactors;
		
		return Mathf.RoundToInt(ratio * sizesMinusOne);
	}

	/// <summary>
	/// Explodes without finalizing because the burned ball finishes through the board's normal
	/// path; _currentBall is cleared in OnShotEnd.
	/// </summary>
	private void OnBallBurned(Ball ball)
	{
		if(ball == _currentBall)
		{
			_currentBall.OnBallCollision -= OnBallCollision;
			_currentBall.OnBallStuckTimeout -= OnBallStuckTimeout;

			ExplodeBall(false);
		}
	}

	private void ExplodeBall(bool finalizeBall)
	{
		// Do explosion corresponding to ball's current size. If the ball is still in play, this is pretty much an early stop -- the
		// ball will just resume bouncing like normal in place from the caller's perspective.
		int sizeIndex = CalculateParameterIndex();
		BallParameters sizeParams = ballParametersPerSize[sizeIndex];
		int numberOfHits = sizeParams.explosionHits;
		// Reads _currentBall before the null check below, so callers must only call this while a
		// ball is current.
		var explosionPosition = _currentBall.transform.position;
		var actorsInRange = Managers.pegManager.FindPegsInRadius(explosionPosition, sizeParams.explosionRadius);
		Managers.effectManager.ExplodePegs(actorsInRange, explosionActivationDelay, null, null, numberOfHits);
		var passiveObjectsInRange = Managers.physLibManager.GetPhysicsComponentsInRadius(sizeParams.explosionRadius, PegglePhysicsComponent.UnityToSexyVec(explosionPosition));
		Managers.effectManager.ExplodePhysicsObjects(passiveObjectsInRange, explosionActivationDelay);
		Managers.effectManager.PlayParticleEffect(sizeParams.explosionFX, explosionPosition, null, Managers.objectRegistry.levelObjectsTransform);

		if(debugExplosionPrefab != null)
		{
			var explosionObj = (GameObject)Instantiate(debugExplosionPrefab);
			explosionObj.transform.position = explosionPosition;

			var debugExplosion = explosionObj.GetComponent<DebugExplosion>();
			debugExplosion.StartExplosion(sizeParams.explosionRadius, debugExplosionTime, 0f, debugExplosionDestructionDelay);
		}
		
		// Only FirePit, EggHatcher and ExplodingBarrel get explosionHits calls here; other
		// components get none.
		HitPhysicsObjects(passiveObjectsInRange, numberOfHits);

		if(finalizeBall && _currentBall != null)
		{
			_currentBall.OnBallCollision -= OnBallCollision;
			_currentBall.OnBallStuckTimeout -= OnBallStuckTimeout;
			_currentBall.OnBallLeftScreen -= OnBallLeftScreen;
			// Finish the ball's lifetime in a clean way. Since we caught it early, the normal ball finish
			// procedure won't be triggered in the onBallBurned callback.
			Managers.boardManager.BallFinished(_currentBall);
			// Cleared so Update and OnPreBonusShot cannot explode or finish the same ball again.
			_currentBall = null;
		}
	}

	private void HitPhysicsObjects(List<PegglePhysicsComponent> objectList, int numberOfHits)
	{
		for(int i = 0, length = objectList.Count; i < length; i++)
		{
			var peggleComponent = objectList[i];
			var firePit = peggleComponent as FirePit;
			if(firePit != null)
			{
				for(int j = 0; j < numberOfHits; j++)
				{
					firePit.RegisterHit();
				}
			}
			else
			{
				var eggHatcher = peggleComponent as EggHatcher;
				if(eggHatcher != null)
				{
					for(int j = 0; j < numberOfHits; j++)
					{
						eggHatcher.RegisterHit();
					}
				}
				else
				{
					var explodingBarrel = peggleComponent as ExplodingBarrel;
					if(explodingBarrel != null)
					{
						for(int j = 0; j < numberOfHits; j++)
						{
							explodingBarrel.RegisterHit();
						}
					}
				}
			}
		}
	}
	#endregion
}
