using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Barrel that cracks one visual state per ball hit and explodes once it would reach its last
/// state. The last entry of stateProgression is the empty texture shown after exploding.
/// </summary>
public class ExplodingBarrel : PegglePhysicsComponent
{
	private const float _explosionAnimationZOffset = 0.01f;

	public GameObject[] stateProgression;
	private int _numberOfStates;
	private int _currentState = 0;
	public float minimumVelocityToCrack;
	public GameObject explosionFX;
	public SphereCollider sphereCollider;
	public bool isDynamicPhysicsObject = true;
	public float timeUntilCollisionAllowed = 0.25f;
	public float restitution = 0.2f;
	public float rolly = 1.0f;
	public float slidingDrag = 0.5f;
	public float movementThreshold = 0.01f;
	public int pointsForExplode = 5000;
	public float blastRadius = 1.75f;
	public float activationDelay = 0.1f;

	private bool _exploded;
	private bool _dropped;
	private bool _triggeredExplosionEffect;
	private GameObject _explosionAnimation;
	private bool _isBlockingNextShot;
	private bool _isBlockingShotComplete;
	private Vector3 _lastPos;
	/// <summary>
	/// Per-frame distance moved, averaged over the last 30 frames, decides whether the barrel still
	/// counts as moving.
	/// </summary>
	private MovingAverage _motionMovingAverage = new MovingAverage(30);

	public override PeggleSerializable.SerializableType serializableType
	{
		get
		{
			return PeggleSerializable.SerializableType.ExplodingBarrel;
		}
	}

	// public methods -----------------------------------------------------------
	public bool Exploded
	{
		get
		{
			return _exploded;
		}
	}

	// overridden methods -------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		// Serialize and Deserialize loop over this cached count, so stateProgression must keep its
		// length after Awake.
		_numberOfStates = stateProgression.Length;
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		if (_physShape == null)
		{
			PhysShapeCircle circle = world.CreateShape_Circle(isDynamicPhysicsObject);
			circle.SetUserData(this);
			circle.SetRadius(GetRadius() * Managers.boardManager.boardScale);
			circle.SetRestitution(restitution);
			circle.SetRolly(rolly);
			circle.SetMass(5.0f);
			circle.SetActive(isDynamicPhysicsObject);
			circle.SetSlidingDrag(slidingDrag);
			// SetRadius above reads this collider's bounds, so it has to run before the collider
			// is disabled, which empties its bounds.
			sphereCollider.enabled = false;
			_physShape = circle;
			Vector3 pos = _transform.position;
			_physShape.SetPos(pos.x, pos.y);
		}
		else
		{
			// re-adding existing shape to world
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
		// Seeds the last position so the first movement sample is not measured from a stale point.
		_lastPos = transform.position;
	}

	protected override void Update()
	{
		// push state to game object
		if (_physShape != null)
		{
			PushPhysicsStateToGameObject();
		}

		// if we've exploded or been removed from play, don't do anything else 
		if (_exploded || _dropped)
		{
			// Lock state is left as it was here; OnDestroy releases it.
			return;
		}

		// decrement time until we're allowed to call OnCollision again
		timeUntilCollisionAllowed -= Time.deltaTime;

		// determine if we should prevent the next shot
		if (_physShape != null && _motionMovingAverage.GetAverage() > movementThreshold)
		{
			Managers.boardManager.shotCompleteLock.Acquire(this);
		}
		else
		{
			Managers.boardManager.shotCompleteLock.Release(this);
		}

		// check if ball is in bucket
		bool ballIsInBucket = false;
		Bucket bucket = Managers.objectRegistry.bucket;
		if (ballIsInBucket || (_physShape != null && bucket && bucket.ContainsPhysShape(_physShape)))
		{
			bucket.PunchGlow();
			Explode();
		}
		// check for barrel dropped
		else if (_transform.position.y < Managers.boardManager.floorY)
		{
			BarrelDropped();
		}

		// update motion average
		Vector3 posDiff = transform.position - _lastPos;
		float movement = posDiff.magnitude;
		_motionMovingAverage.AddSample(movement);
		_lastPos = transform.position;
	}

	// public methods
	public void BarrelDropped()
	{
		_dropped = true;
		GameObject.Destroy(gameObject);
	}

	public void Crack()
	{
		// RegisterHit only calls this while _currentState < count - 2, which keeps _currentState +
		// 1 inside the array. With 4 states, cracks move 0 to 1 and 1 to 2.
		stateProgression[_currentState].SetActive(false);
		_currentState++;
		stateProgression[_currentState].SetActive(true);
		Managers.soundManager.ExplodingBarrelCrack(gameObject);
	}

	public void Explode()
	{
		// set exploded
		_exploded = true;

		// final state is empty texture so show it
		_currentState = _numberOfStates - 1;
		for (int i = 0; i < _numberOfStates; i++)
		{
			stateProgression[i].SetActive(i == _currentState);
		}

		// explode physics objects in radius
		List<PegglePhysicsComponent> components = Managers.physLibManager.GetPhysicsComponentsInRadius(blastRadius, PegglePhysicsComponent.UnityToSexyVec(transform.position), null);
		Managers.effectManager.ExplodePhysicsObjects(components, activationDelay);

		// extinguish all FirePit objects within the radius
		for (int i = 0, length = components.Count; i < length; i++)
		{
			PegglePhysicsComponent component = components[i];
			if (component && component.gameObject)
			{
				// try get firepit
				FirePit firepit = component as FirePit;
				if (firepit == null)
				{
					// A FirePit may sit on the same GameObject as some other physics component.
					firepit = component.gameObject.GetComponent<FirePit>();
				}
				// extinguish firepit
				if (firepit != null) 
				{
					firepit.Extinguish();
				}
			}
		}

		// explode pegs in radius
		List<Peg> pegs = Managers.pegManager.FindPegsInRadius(transform.position, blastRadius);
		Managers.effectManager.ExplodePegs(pegs, activationDelay, null, null, 2);

		// explosion animation and effect
		StartExplosionAnimation();

		// remove physics object and delete
		this.InvokeAsync(_explosionAnimationZOffset, () =>
		{
			RemovePhysicsObjectAndDestroy();
		});
	}
    
	public void StartExplosionAnimation()
	{
		// explosion effects
		if (explosionFX != null && !_triggeredExplosionEffect)
		{
			Managers.effectManager.PlayPooledParticleEffect(ObjectPoolManager.PoolType.ExplodingBarrel, transform.position);
			_triggeredExplosionEffect = true;
			Managers.soundManager.ExplodingBarrelExplode(gameObject);
		}
	}

	protected float GetRadius()
	{
		return sphereCollider.bounds.extents.x;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Managers.boardManager.shotCompleteLock.Release(this);
	}

	// private methods ----------------------
	private void RemovePhysicsObjectAndDestroy()
	{
		// remove physics object from world
		if (_physShape != null)
		{
			PhysWorld world = Managers.physLibManager.GetWorld();
			if (world != null)
			{
				world.RemoveShape(_physShape);
			}
			_physShape = null;
		}

		// explicitly remove from physic component list, rather than wait for destroy
		if (Managers.physLibManager.physicsComponents.Contains(this))
		{
			Managers.physLibManager.physicsComponents.Remove(this);
		}

		// destroy game object
		GameObject.Destroy(gameObject);
	}

	// public virtual methods for PegglePhysicsComponent
	public override void OnCollision(PhysShape shape)
	{
		// After each ball hit, further hits are ignored for 0.25 s. The initial value also ignores
		// hits right after spawning.
		if (timeUntilCollisionAllowed > 0 || shape == null)
		{
			return;
		}

		// make sure collision was with ball
		Ball ball = shape.GetUserData() as Ball;
		if (ball == null)
		{
			return;
		}

		// prevent coin from flipping when we collide with something
		Managers.boardManager.PreventCoinFlip();

		// mark collision
		timeUntilCollisionAllowed = 0.25f;

		// register hit
		RegisterHit();

		// explode if applicable
		if (ball.killsMultiHitPhysicsObjects && !_exploded)
		{
			Explode();
		}
	}

	public void RegisterHit()
	{
		// With 4 states, hits at states 0 and 1 crack, a hit at state 2 explodes, and state 3
		// ignores hits.
		if (_currentState < _numberOfStates - 2)
		{
			Crack();
		}
		else if (_currentState < _numberOfStates - 1)
		{
			Explode();
		}
	}

	/// <summary>
	/// Field order must match Deserialize exactly. One bool is written per state.
	/// </summary>
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(_exploded);
		writer.Write(_dropped);
		for (int i = 0; i < _numberOfStates; i++)
		{
			writer.Write(stateProgression[i].activeSelf);
		}
		writer.Write(isDynamicPhysicsObject);
		writer.Write(_currentState);
	}

	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_exploded = reader.ReadBoolean();
		_dropped = reader.ReadBoolean();
		for (int i = 0; i < _numberOfStates; i++)
		{
			stateProgression[i].SetActive(reader.ReadBoolean());
		}
		isDynamicPhysicsObject = reader.ReadBoolean();
		_currentState = reader.ReadInt32();
	}
}
