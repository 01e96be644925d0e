/*
 * A board hazard that burns balls entering its circular kill area until a kill count runs out,
 * then goes dark and leaves a scorch mark. Start reads the radius from the sphere collider and
 * fills the count, CreatePhysicsObject turns that radius into a circle shape, and OnCollision
 * sends balls to BurnBall while hatching egg hatchers and exploding barrels. BurnBall reports the
 * burn to the board manager and calls RegisterHit, and every count change ends in
 * UpdateStateAndVisuals, which either shows the current stage or removes the shape and places the
 * scorch mark. The collisions flag and remaining count are saved and restored, and an A/B test
 * variable can override hasKillLimit.
 */
using System.IO;
using System.Collections.Generic;

public class FirePit : PegglePhysicsComponent, ABTestable
{
	/// <summary>
	/// Key looked up in ApplyABTestVariables; its value replaces hasKillLimit.
	/// </summary>
	private const string ABTestVariableHasKillLimitAbsolute = "fireball_kill";
	
	public UnityEngine.SphereCollider killSphere;
	public UnityEngine.GameObject burnEffect;
	public float burnEffectTime;
	public UnityEngine.GameObject scorchEffectPrefab;
	public UnityEngine.GameObject particleEmissionPoint;
	/// <summary>
	/// Indexed by ballKillLimit minus the remaining count, so with a limit of 3 the indices 0, 1
	/// and 2 are used at counts 3, 2 and 1; fxPrefabs is indexed the same way.
	/// </summary>
	public string[] spriteIDs;
	public UnityEngine.GameObject[] fxPrefabs;
	public bool hasKillLimit = true;
	public int ballKillLimit = 3;
	public float restitution = 0.2f;
	public float rolly = 1f;
	public float mass = 1f;
	private tk2dSprite _sprite;
	private UnityEngine.Color _spriteColor;
	private int _ballsLeftToKill;
	private float _killRadius = -1F;
	private float _killRadiusSqr = -1F;
	private System.Collections.Generic.List<Ball> _burnBallList = new System.Collections.Generic.List<Ball>();
	private UnityEngine.GameObject _scorchMark;
	private UnityEngine.GameObject _fxObject;
	private UnityEngine.Transform _fxTransform;
	private UnityEngine.Vector3 _fxPosition;
	
	public override PeggleSerializable.SerializableType serializableType
	{
		get
		{
			return PeggleSerializable.SerializableType.FirePit;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		SharedManagers.abTestManager.RegisterTestable(this);
	}
	
	protected void OnDestroy()
	{
		base.OnDestroy();
		
		SharedManagers.abTestManager.UnregisterTestable(this);
	}
	
	private void Start()
	{
		_sprite = GetComponent<tk2dSprite>();
		_ballsLeftToKill = ballKillLimit;
		_spriteColor = new UnityEngine.Color(1f, 1f, 1f, 1f);
		// Radius is the world-space half width of the collider, e.g. extents.x 0.5 gives radius
		// 0.5 and squared radius 0.25.
		_killRadius = killSphere.bounds.extents.x;
		_killRadiusSqr = _killRadius * _killRadius;
		canHandleCollisions = true;
		
		UpdateStateAndVisuals();
	}	

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		// If fire pit currently has no hits left to kill, or collisions are disabled, then no need to create a physics object
		if (_ballsLeftToKill == 0 || !_collisionsEnabled)
			return;
		
		// The first call builds the shape inactive and disables the Unity sphere collider; later
		// calls only re-add the kept shape and mark physics dirty.
		if (_physShape == null)
		{
			PhysShapeCircle physShape = world.CreateShape_Circle(false);
			physShape.SetUserData(this);
			// Scaled by board scale, e.g. radius 0.5 on a board scale of 2 gives 1.
			physShape.SetRadius(_killRadius * Managers.boardManager.boardScale);
			physShape.SetRestitution(restitution);
			physShape.SetRolly(rolly);
			physShape.SetMass(mass);
			physShape.SetActive(false);
			killSphere.enabled = false;
			_physShape = physShape;
			UnityEngine.Vector3 pos = _transform.position;
			_physShape.SetPos(pos.x, pos.y);
		}
		else
		{
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
	}
	
	protected override void Update()
	{
		base.Update();
		
		if (_physShape != null)
		{
			UnityEngine.Vector3 pos = _transform.position;
			_physShape.SetPos(pos.x, pos.y);
		}

		// The fx object is parented to the level rather than the pit, so it must be moved here;
		// only x and y are copied, keeping the prefab's own z.
		if (_fxObject != null)
		{
			UnityEngine.Vector3 newPosition = _transform.position;
			_fxPosition.x = newPosition.x;
			_fxPosition.y = newPosition.y;
			_fxTransform.position = _fxPosition;
		}
	}
	
	public void Extinguish()
	{
		_ballsLeftToKill = 0;
		
		UpdateStateAndVisuals();
	}
	
	public override void OnCollision(PhysShape shape)
	{
		object userData = shape != null ? shape.GetUserData() as object : null;
		if (userData != null)
		{
			// The remaining-count check applies only to balls; egg hatchers and barrels react on
			// any contact.
			if (userData is Ball && _ballsLeftToKill > 0)
			{
				Ball ball = userData as Ball;
				
				// ignore balls that have ring of fire enabled
				if(ball.ringOfFireEnabled)
				{
					return;
				}
				
				// Balls already marked for destruction are skipped so one ball is not burned
				// twice.
				if (ball.WillBeDestroyed() == false)
				{
					BurnBall(ball);
				}
			}
			else if (userData is EggHatcher)
			{
				EggHatcher eggHatcher = userData as EggHatcher;
				if (!eggHatcher.Hatched)
				{
					eggHatcher.Hatch();
				}
			}
			else if (userData is ExplodingBarrel)
			{
				ExplodingBarrel explodingBarrel = userData as ExplodingBarrel;
				explodingBarrel.Explode();
			}
		}
	}
	
	protected void BurnBall(Ball ball)
	{
		if (burnEffect != null)
		{
			UnityEngine.GameObject particleObject = (UnityEngine.GameObject) UnityEngine.Object.Instantiate(burnEffect);

			// Make particle burst child of fire pit object to give the illusion of multiple layered bursts
			if (_ballsLeftToKill > 1)
			{
				particleObject.transform.parent = particleEmissionPoint.transform.parent;
			}
			
			particleObject.transform.position = particleEmissionPoint.transform.position;
			
			// Each burst is destroyed burnEffectTime seconds after it spawns.
			this.InvokeAsync(burnEffectTime, delegate {
				UnityEngine.Object.Destroy(particleObject);
			});
		}
		
		// telemetry
		BoardManager boardManager = Managers.boardManager;
		boardManager.PreventCoinFlip();
		boardManager.BallBurned(ball);
		boardManager.BallFinished(ball);
		
		MetricsManager.telemetry_bls++;
		RegisterHit();
		
		//Extinguish fire pits
		if (ball.killsMultiHitPhysicsObjects)
		{
			Extinguish();
		}
	}
	
	public void RegisterHit()
	{
		// Without a kill limit the count never drops, yet the visuals still refresh and the burn
		// sound still plays on every hit.
		if (hasKillLimit && _ballsLeftToKill > 0)
		{
			--_ballsLeftToKill;
		}
		
		UpdateStateAndVisuals();
	}
	
	private void UpdateStateAndVisuals()
	{
		if (_ballsLeftToKill > 0)
		{
			// Update visuals
			int spriteIndex = ballKillLimit - _ballsLeftToKill;
			// A disabled pit is drawn at a quarter alpha.
			_spriteColor.a = _collisionsEnabled ? 1f : 0.25f;
			_sprite.color = _spriteColor;
			_sprite.SetSprite(spriteIDs[spriteIndex]);
			
			if (_fxObject != null)
			{
				// The previous stage's fx object is replaced by the prefab for the current stage.
				UnityEngine.Object.Destroy(_fxObject);
			}
			UnityEngine.GameObject newFxPrefab = fxPrefabs[spriteIndex];
			_fxObject = (UnityEngine.GameObject) UnityEngine.Object.Instantiate(newFxPrefab);
			_fxTransform = _fxObject.transform;
			_fxTransform.parent = Managers.objectRegistry.levelObjects.transform;
			_fxPosition = _fxTransform.position;
			
			if (_scorchMark != null)
			{
				// A pit that has balls left again returns its scorch mark to the pool.
				Managers.objectPoolManager.PutObject(ObjectPoolManager.PoolType.ScorchMark, _scorchMark);
				_scorchMark = null;
			}
			
			Managers.soundManager.FirePitBurnBall(gameObject);
			
			GetComponent<UnityEngine.MeshRenderer>().enabled = true;
		}
		else
		{
			// Update physics state
			PhysWorld world = Managers.physLibManager.GetWorld();
			if (world != null && _physShape != null)
			{
				// Nulling the shape plus the zero count stops CreatePhysicsObject from building it
				// again.
				world.RemoveShape(_physShape);
				_physShape = null;
			}
			
			// Destroy any particle effect
			if (_fxObject != null)
			{
				UnityEngine.Object.Destroy(_fxObject);
				_fxObject = null;
				_fxTransform = null;
			}
			
			// Create scorch mark object
			if (_scorchMark == null)
			{
				UnityEngine.Vector3 scorchPosition = transform.position;
				scorchPosition.z = scorchPosition.z + 0.5f;		// put it just a bit in front of the walls
				// Random rotation about the view axis varies how each scorch mark looks.
				UnityEngine.Quaternion scorchOrientation = UnityEngine.Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), UnityEngine.Vector3.forward);
				_scorchMark = Managers.objectPoolManager.GetObject(ObjectPoolManager.PoolType.ScorchMark, scorchPosition, scorchOrientation);
				_scorchMark.transform.localScale = transform.localScale;
			}
			
			// Runs every time this branch does, so toggling an extinguished pit replays the scorch
			// effect and sound.
			Managers.effectManager.PlayParticleEffect(scorchEffectPrefab, transform.position);
			Managers.soundManager.FirePitDestroyed(gameObject);
			GetComponent<UnityEngine.MeshRenderer>().enabled = false;
		}
	}
	
	public override void Toggle(PhysWorld world)
	{
		// The toggle is followed by a refresh so the sprite alpha matches the new collisions flag.
		ToggleCollisionsEnabled(world);
		UpdateStateAndVisuals();
	}
	
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Write order must match the read order in Deserialize.
		writer.Write(_collisionsEnabled);
		writer.Write(_ballsLeftToKill);
	}
	
	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_collisionsEnabled = reader.ReadBoolean();
		_ballsLeftToKill = reader.ReadInt32();
		
		// If ball has been burned previously then update state now
		if (_ballsLeftToKill < ballKillLimit)
		{
			UpdateStateAndVisuals();
		}
	}

	public string GetABTestResourceID()
	{
		return null;
	}

	public void ApplyABTestVariables(Dictionary<string, string> variables)
	{
		string value;
		if (variables.TryGetValue(ABTestVariableHasKillLimitAbsolute, out value))
		{
			// If the key is absent, the inspector value of hasKillLimit stays.
			ABTestManager.TryConvertValueAbsolute(value, ref hasKillLimit);
		}
	}
}
