/*
 * A slime drop that clings below an anchor peg, then falls as a physics circle after two delays.
 * When it hits anything other than a ball or another drop, it applies its hits to the target and
 * destroys itself. From Start until OnDestroy it holds the board's shot-complete lock, so the shot
 * does not finish while the drop exists. StartDrip needs anchorPeg set beforehand. The drop is
 * also destroyed once it falls below the board floor.
 */
using UnityEngine;
using System.Collections;

public class SlimeDrop : PegglePhysicsComponent 
{
	public float restitution;
	public float slidingDrag;
	public float mass;
	[System.NonSerialized]
	public Peg anchorPeg;
	public int numberOfHits;

	public GameObject dropResiduePrefab;
	public float dropDelay;
	public float physicsDelay;
	public bool useFX;
	public GameObject destructionFXPrefab;
	public tk2dSpriteAnimator dripAnimation;

	private Vector3 _lastPegPosition;
	private SphereCollider _collider;
	/// <summary>
	/// Places the drop's centre one collider radius plus half the peg height below the peg. A
	/// radius of 0.2 under a peg 0.6 tall gives -0.5.
	/// </summary>
	private float _yAdjustment;
	private bool _destroyPending;
	private bool _waitingToDrip;
	
	public override PeggleSerializable.SerializableType serializableType{get{return PeggleSerializable.SerializableType.NotSerializable;}}
	
	void Start()
	{
		// Paired with the Release in OnDestroy.
		Managers.boardManager.shotCompleteLock.Acquire(this);
	}
	
	public void StartDrip()
	{
		// _collider is assigned only here, and CreatePhysicsObject reads it, so StartDrip must run
		// before physics is added.
		_collider = GetComponent<SphereCollider>();
		float pegSizeY = anchorPeg.size.y;
		_lastPegPosition = anchorPeg.transform.position;
		_yAdjustment = -_collider.radius - pegSizeY/2;
		_waitingToDrip = true;
		StartCoroutine("StartDripCoroutine");
	}
	
	/// <summary>
	/// Total wait before falling is dropDelay plus physicsDelay. The animation starts after the
	/// first delay only.
	/// </summary>
	private IEnumerator StartDripCoroutine()
	{
		yield return new WaitForSeconds(dropDelay);
		dripAnimation.Play();
		yield return new WaitForSeconds(physicsDelay);
		_waitingToDrip = false;
		ActivateDripPhysics();
	}
	
	/// <summary>
	/// The shape is added to the world on first use. The drop is snapped under the peg's last known
	/// position before activation, so it falls from there.
	/// </summary>
	private void ActivateDripPhysics()
	{
		if (_physShape == null)
		{
			AddPhysicsToWorld(Managers.physLibManager.GetWorld());
		}
		Vector3 newPosition = UpdatePosition();
		_physShape.SetPos(UnityToSexyVec(newPosition));
		_physShape.SetActive(true);
	}
	
	protected override void OnDestroy()
	{
		Managers.boardManager.shotCompleteLock.Release(this);
		
		base.OnDestroy();
	}
	
	protected override void Update() 
	{
		base.Update();
		
		// Set by a collision or the floor check, then carried out on the following Update.
		if (_destroyPending)
		{
			Destroy(gameObject);
			return;
		}
		
		if (_waitingToDrip)
		{
			// If our anchor has been destroyed, make ourself disappear quickly.
			if (anchorPeg == null)
			{
				if (dripAnimation.IsPlaying("drop"))
					dripAnimation.SetFrame(dripAnimation.CurrentClip.frames.Length-1);
			}
			else
			{
				// Keeps the drop following a moving peg until physics takes over.
				_lastPegPosition = anchorPeg.transform.position;
				UpdatePosition();
			}
		}
		// Once the shape is active, the physics simulation drives the transform instead of
		// UpdatePosition.
		if (_physShape != null && _physShape.GetActive())
			PushPhysicsStateToGameObject();
		
		if (_transform.position.y < Managers.boardManager.floorY)
			_destroyPending = true;
	}
	
	/// <summary>
	/// Only x and y are overwritten. z keeps its current value.
	/// </summary>
	private Vector3 UpdatePosition()
	{
		Vector3 constrainedPosition = transform.position;
		Vector3 pegPosition = _lastPegPosition;
		constrainedPosition.x = pegPosition.x;
		constrainedPosition.y = pegPosition.y + _yAdjustment;
		transform.position = constrainedPosition;
		return constrainedPosition;
	}
	
	/// <summary>
	/// The first call disables the Unity SphereCollider and builds an inactive circle with the same
	/// radius, which ActivateDripPhysics later switches on. Later calls re-add the existing shape
	/// and mark it dirty.
	/// </summary>
	protected override void CreatePhysicsObject(PhysWorld world)
	{
		// If this is the first time we're adding to a world, create the gravity shape
		if (_physShape == null)
		{
			_collider.enabled = false;
			PhysShapeCircle circle = world.CreateShape_Circle(true);
			circle.SetUserData(this);
			circle.SetActive(false);
			circle.SetRadius(_collider.radius);
	        circle.SetRestitution(restitution);
			circle.SetMass(mass);
			circle.SetSlidingDrag(slidingDrag);
			
			
			_physShape = circle;
		}
		// otherwise just add the existing shape to the new world
		else
		{
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
		
		Vector3 pos = _transform.position;
		_physShape.SetPos(pos.x, pos.y);
	}

	public override void OnCollision(PhysShape shape) 
	{
		// Contacts are ignored while the shape is still inactive during the drip delays.
		if (shape != null && _physShape.GetActive())
		{
			PegglePhysicsComponent physicsObject = shape.GetUserData() as PegglePhysicsComponent;
			if (physicsObject is Ball || physicsObject is SlimeDrop)
			{
				return;
			}
			
			_destroyPending = true;

			// create the FX object.
			if (useFX)
				Managers.effectManager.PlayParticleEffect(destructionFXPrefab, transform.position, null, Managers.objectRegistry.levelObjectsTransform, new Vector3(1.0f, 0.1f, 1.0f), -1.0f);

			Peg peg = physicsObject as Peg;
			if (peg != null)
			{
				// Hit the peg as many extra times as we need, to "cost" more points.
				for (int i = 1; i < numberOfHits; i++)
				{
					peg.OnCollision(null);
				}

				GameObject dropResidueGameObject = Instantiate(dropResiduePrefab) as GameObject;
				dropResidueGameObject.transform.parent = peg.transform;
				dropResidueGameObject.transform.localPosition = Vector3.zero;
			}
			
			EggHatcher eggHatcher = physicsObject as EggHatcher;
			if (eggHatcher != null)
			{
				// These targets get the full count, since the loop starts at 0. numberOfHits 3
				// gives 3 RegisterHit calls, while a toggle button gets one.
				for (int i = 0; i < numberOfHits; i++)
				{
					eggHatcher.RegisterHit();	
				}
				return;
			}
			
			ExplodingBarrel barrel = physicsObject as ExplodingBarrel;
			if (barrel != null)
			{
				for (int i = 0; i < numberOfHits; i++)
				{
					barrel.RegisterHit();
				}
				return;
			}
			
			FirePit firePit = physicsObject as FirePit;
			if (firePit != null)
			{
				for (int i = 0; i < numberOfHits; i++)
				{
					firePit.RegisterHit();
				}
				return;
			}
			
			ToggleButton toggleButton = physicsObject as ToggleButton;
			if (toggleButton != null)
			{
				toggleButton.RegisterHit();
				return;
			}
		}
	}
}
