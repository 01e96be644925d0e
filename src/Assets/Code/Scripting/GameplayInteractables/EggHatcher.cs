/*
 * Egg physics object on the board. Ball hits move it through whole, cracked and very cracked
 * states, and the next hit makes it hatch. Reaching the bucket also hatches it, and a ball with
 * killsMultiHitPhysicsObjects hatches it in one hit. Hatching sends a phoenix along an iTween
 * path. On each update of that path, nearby eggs hatch, barrels explode and other physics
 * components receive collisions. The egg holds the board's shotCompleteLock until the flight ends
 * and then destroys itself. An egg that falls below the floor is either rescued by the EggNet
 * boost or reported as dropped and deactivated. Serialize and Deserialize keep its state in one
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class EggHatcher : PegglePhysicsComponent
{
	public GameObject state_whole;
	public GameObject state_cracked;
	public GameObject state_very_cracked;
	public GameObject state_hatched;
	public GameObject twinkleEffect;
	public GameObject phoenix;
	public GameObject phoenixTarget;
	public float phoenixFlightTime;
	public float minimumVelocityToCrack;
	public float phoenixCollisionRadius;

	public bool isDynamicPhysicsObject = true;
	public float restitution = 0.2f;
	public float rolly = 1.0f;
	public float slidingDrag = 0.5f;
	public int pointsForHatch = 5000;
	public float ballSpawnVelocity = 1.0f;
	
	public GameObject tailLocationPlaceholder;
	
	public override PeggleSerializable.SerializableType serializableType
	{
		get { return PeggleSerializable.SerializableType.Egg; }
	}
	
	public GameObject phoenixFlightFX;
	public GameObject hatchFX;
	public GameObject crackFX;
	public GameObject bucketEffectPrefab;

	// Events
	public event Action OnHatched;

	/// <summary>
	/// A cooldown set to 0.25 after each ball hit and counted down in Update, so one contact cannot
	/// register several hits.
	/// </summary>
	private float _timeUntilCollisionAllowed;
    private bool _hatched;
    public bool Hatched { get { return _hatched; } }

	/// <summary>
	/// Set when the egg falls without a rescue. Like _hatched, it stops the bucket and floor checks
	/// in Update.
	/// </summary>
	private bool _dropped; 

	/// <summary>
	/// When the object has no LockShotWhileMoving component,
	/// IsMotionMovingAverageOverMovementThreshold returns true.
	/// </summary>
	private LockShotWhileMoving locker;
   
    // this is used by PhoenixMoveUpdate
    List<PegglePhysicsComponent> _physicsComponentsInRadius = new List<PegglePhysicsComponent>();

	protected override void Awake()
	{
		base.Awake();
		locker = GetComponent<LockShotWhileMoving>();
		// Registers with the objective here and unregisters in OnDestroy.
		Managers.eggHatcherObjective.AddHatcher(this);
		twinkleEffect.SetActive(true);
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		if (_physShape == null)
		{
			// The shape is created only once. Later calls re-add the same shape to the world.
			PhysShapeCircle circle = world.CreateShape_Circle(isDynamicPhysicsObject);
			circle.SetUserData(this);
			// The radius is read while the SphereCollider is still enabled, because Unity reports
			// empty bounds for a disabled collider. It is then scaled by the board scale.
			circle.SetRadius(GetRadius() * Managers.boardManager.boardScale);
			circle.SetRestitution(restitution);
			circle.SetRolly(rolly);
			circle.SetMass(5.0f);
			circle.SetActive(isDynamicPhysicsObject);
			circle.SetSlidingDrag(slidingDrag);

			// No unity representation of the shape to worry about
			SphereCollider sc = GetComponent<SphereCollider>();
			// From here on, the physics shape stands in for the collider.
			sc.enabled = false;

			_physShape = circle;

			// we need to update the physicsObject's position to match the gameobject's position
			Vector3 position = _transform.position;
			_physShape.SetPos(position.x, position.y);
		}
		else
		{
			world.AddShape(_physShape);
			// Marks the physics state as stale after the shape is re-added.
			_physicsDirty = true;
		}
	}

	public void ResetPosition(Vector3 newPosition)
	{
		transform.position = newPosition;
		if (_physShape != null)
		{
			// Update physics state
			_physShape.SetPos(newPosition.x, newPosition.y);
			// The velocity is zeroed so the egg does not keep the speed it had before the reset.
			_physShape.SetVelocity(new SexyVector2(0, 0));
		}
		Managers.boardManager.shotCompleteLock.Release(gameObject);
	}

	public bool IsMotionMovingAverageOverMovementThreshold()
	{
		return locker == null || locker.IsMotionMovingAverageOverMovementThreshold();
	}

	protected override void Update()
	{
		// The physics state is copied to the object before the pause check, so the object stays in
		// sync even while the game is paused.
		if (_physShape != null)
		{
			PushPhysicsStateToGameObject();
		}

		if (Time.timeScale == 0.0f)
		{
			return;
		}
		
		if (_hatched || _dropped)
		{
			return;
		}
		
		_timeUntilCollisionAllowed -= Time.deltaTime;
		
		Bucket bucket = Managers.objectRegistry.bucket;
		// The bucket is checked before the floor, so an egg that reaches the bucket hatches and is
		// not counted as dropped.
		if (_physShape != null && bucket && bucket.ContainsPhysShape(_physShape))
		{
			Managers.effectManager.PlayParticleEffect(bucketEffectPrefab, bucket.transform.position, null, bucket.transform);
			Managers.styleShotsManager.OnEggOrGemInBucket(StyleShotsManager.StyleShot.EggBasket, 10000);

			Hatch();
			Managers.soundManager.EggDroppedInBucket(gameObject);
		}
		else if (_transform.position.y < Managers.boardManager.floorY)
		{
            YouDroppedTheEggYouIdiot();
		}
	}

    public void YouDroppedTheEggYouIdiot()
    {
        // The EggNet boost is looked up by indexing the boost list with its enum value.
        EggNet eggNet = (EggNet)SharedManagers.boostManager.boosts[(int)Boost.BoostType.EggNet];
        if (eggNet.IsActivated())
        {
            // While the net is active, the egg is handed to it and stays active.
            eggNet.RescueEgg(this);
            return;
        }
        else
        {
            Managers.eggHatcherObjective.DroppedEgg(this);
            _dropped = true;
            // Deactivating both the shape and the object removes the egg from the simulation
            // without destroying it. RestoreDroppedEgg reverses all three changes.
            _physShape.SetActive(false);  // disable the egg
            gameObject.SetActive(false);
        }
    }

    public void RestoreDroppedEgg()
    {
        gameObject.SetActive(true);
        _physShape.SetActive(true);
        _dropped = false;
    }

	public void Crack()
	{
        if (crackFX != null)
        {
            Managers.effectManager.PlayParticleEffect(crackFX, transform.position, null, transform);
        }
     
		// Only one state advances per call: whole goes to cracked, and cracked goes to very
		// cracked. A very cracked egg does not change here, although the crack effect above still
		// plays.
		if (state_whole.activeSelf)
		{
			state_whole.SetActive(false);
			state_cracked.SetActive(true);
			state_very_cracked.SetActive(false);
			if (state_hatched != null)
			{
				state_hatched.SetActive(false);
			}
			Managers.soundManager.EggCrack(false);
		}
		else if (state_cracked.activeSelf)
		{
			state_whole.SetActive(false);
			state_cracked.SetActive(false);
			state_very_cracked.SetActive(true);
			if (state_hatched != null)
			{
				state_hatched.SetActive(false);
			}
			Managers.soundManager.EggCrack(true);
		}
	}

	public void Hatch()
	{
		// Set first, so Update stops and the phoenix's chain check skips this egg.
		_hatched = true;
		twinkleEffect.SetActive(false);
		state_whole.SetActive(false);
		state_cracked.SetActive(false);
		state_very_cracked.SetActive(false);
		if (state_hatched != null)
		{
			state_hatched.SetActive(true);
		}

		phoenix.SetActive(true);
		// iTween calls PhoenixMoveUpdate and PhoenixMoveComplete by name on this object.
		iTween.MoveTo(phoenix, iTween.Hash("position", phoenixTarget.transform.position, 
		                                   "easetype", iTween.EaseType.easeOutSine, 
		                                   "time", phoenixFlightTime, 
		                                   "onupdate", "PhoenixMoveUpdate", 
		                                   "onupdatetarget", gameObject,
		                                   "oncomplete", "PhoenixMoveComplete",
		                                   "oncompletetarget", gameObject));
		if (state_hatched != null)
		{
			EffectManager.FadeSprite(state_hatched.GetComponent<tk2dSprite>(), phoenixFlightTime * 0.5f);
		}
		iTween.ScaleFrom(phoenix, new Vector3(0.1f, 0.1f, 0.1f), phoenixFlightTime / 3.0f);

		// Add score for getting phoenix.
		Managers.styleShotsManager.AddStyleShot(StyleShotsManager.StyleShot.PhoenixHatch, pointsForHatch, transform.position + Vector3.back * 0.1f);
		
        if (phoenixFlightFX != null)
        {
			// The trail is forced to last the flight time plus the effect's own length, so it
			// outlives the flight.
			float duration = EffectManager.GetComplexParticleEffectDuration(phoenixFlightFX);
            Managers.effectManager.PlayParticleEffect(phoenixFlightFX, tailLocationPlaceholder.transform.position, null, tailLocationPlaceholder.transform, null,  phoenixFlightTime + duration);
        }
        if (hatchFX != null)
        {
        	Managers.effectManager.PlayParticleEffect(hatchFX, transform.position, null, transform);
        }
        
		// Removing the physics object is deferred slightly instead of being done during the
		// current call.
		this.InvokeAsync(0.01f, () => { RemovePhysicsObject(); });
		// Released in PhoenixMoveComplete, and also in OnDestroy.
		Managers.boardManager.shotCompleteLock.Acquire(this);
		
		if (OnHatched != null)
		{
			OnHatched();
		}
	}
	
    //==============================================================================================
    // Iterates over physics components rather than pegs, because the phoenix also affects objects
    // that aren't pegs, such as other eggs and exploding barrels.
    
	private void PhoenixMoveUpdate()
	{
        if (Managers.physLibManager.GetWorld() == null)
        {
            return;
        }

        // Fills the reused list with the components within phoenixCollisionRadius of the phoenix.
        // The list is cleared at the end of each pass.
        Managers.physLibManager.GetPhysicsComponentsInRadiusByUnityPosition(phoenixCollisionRadius, phoenix.transform.position, _physicsComponentsInRadius);

        int count = _physicsComponentsInRadius.Count;
       
        for (int i = 0; i < count; i++)
        {
            PegglePhysicsComponent pp = _physicsComponentsInRadius[i];
            EggHatcher eh = pp as EggHatcher;
            if (eh != null)
            {
                // The Hatched check stops eggs from hatching again on later updates, and also
                // covers chains that lead back to an egg.
                if (eh != this && !eh.Hatched)
                {
                    // Chain other eggs too.
					eh.Hatch();
                }
                continue;
            }
            // We can get blind spots with the physics engine. Chances are the objects in the radius
            // here will be far away, similar to the bouced off aspect with fairys. Even if sometimes
            // you see a physics object tum then in the radius list its almost guaranteed to have its
            // radius updated by the time the phoenix is close enough...
            ExplodingBarrel eb = pp as ExplodingBarrel;
            if (eb != null)
            {
                if (!eb.Exploded)
                {
                    eb.Explode();
                }
                continue;
            }
            // Pegs get two OnCollision calls per update, one here and one below. Other components
            // that are neither eggs nor barrels get one.
            if (pp as Peg != null)
            {
                pp.OnCollision(null);
            }
            // This is a port of some weirdness from round 3's start bucket...
            pp.OnCollision(null);
        }

        _physicsComponentsInRadius.Clear();

	}
	
	private void PhoenixMoveComplete()
	{
		// The board is crumbled only when the board is in the ShotComplete state at the moment the
		// flight ends.
		if (Managers.boardManager.state == BoardManager.State.ShotComplete)
		{
			Managers.pegManager.CrumbleBoard();
		}
	    Managers.boardManager.shotCompleteLock.Release(this);

		Destroy(gameObject);
	}

	protected float GetRadius()
	{
		return GetComponent<SphereCollider>().bounds.extents.x;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Managers.boardManager.shotCompleteLock.Release(this);
		Managers.eggHatcherObjective.RemoveHatcher(this);
	}

	private void RemovePhysicsObject()
	{
		if (_physShape != null)
		{
			PhysWorld world = Managers.physLibManager.GetWorld();
			if (world != null)
			{
				world.RemoveShape(_physShape);
			}
			_physShape = null;
		}
		
		// Remove from physManager
		if (Managers.physLibManager.physicsComponents.Contains(this))
		{
			Managers.physLibManager.physicsComponents.Remove(this);
		}
	}

	public override void OnCollision(PhysShape shape)
	{
		// A null shape is ignored, so the OnCollision(null) calls used by explosions do not crack
		// eggs.
		if (_timeUntilCollisionAllowed > 0.0f || shape == null)
		{
			return;
		}

	 	Ball ball = shape.GetUserData() as Ball;

        if (ball == null)
        {
            return;
        }
            
		Managers.boardManager.PreventCoinFlip();
		// Example: three normal hits take the egg from whole to cracked, cracked to very cracked,
		// and very cracked to hatched. The cooldown keeps those hits at least 0.25 seconds apart.
		_timeUntilCollisionAllowed = 0.25f;
		RegisterHit();
		// A killing ball counts the hit through RegisterHit and then forces a hatch, so even a
		// whole egg hatches in one hit.
		if (ball.killsMultiHitPhysicsObjects && !_hatched)
		{
			Hatch();
		}
	}

	// Used by lightning balls to ensure the cracked stage is visible and does not skip on the first frame of the board
	public void RegisterHit() 
	{
		if (state_whole.activeSelf || state_cracked.activeSelf)
		{
			Crack();
		}
		else if (state_very_cracked.activeSelf)
		{
			Hatch();
		}
	}	
	
	// Used by lightning balls so that the lightning can check if the egg will break that frame or not
	public bool CanHatchNextHit() 
	{
		// True only when the cooldown has run out and the next hit would move the egg from very
		// cracked to hatched.
		return _timeUntilCollisionAllowed <= 0.0f && state_very_cracked.activeSelf;
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);

		// This order is read back by Deserialize and must stay the same in both methods.
		writer.Write(_hatched);
		writer.Write(_dropped);

		writer.Write(state_whole.activeSelf);
		writer.Write(state_cracked.activeSelf);
		writer.Write(state_very_cracked.activeSelf);
		// A missing hatched state is written as false, so the data keeps the same layout.
		writer.Write(state_hatched == null ? false : state_hatched.activeSelf);
		writer.Write(isDynamicPhysicsObject);

		writer.Write(phoenix.activeSelf);
		writer.Write(phoenix.transform.localPosition);
	}
	
	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);

		_hatched = reader.ReadBoolean();
		_dropped = reader.ReadBoolean();

		state_whole.SetActive(reader.ReadBoolean());
		state_cracked.SetActive(reader.ReadBoolean());
		state_very_cracked.SetActive(reader.ReadBoolean());
		
		// The value is always read, even when there is no hatched state to apply it to, so later
		// reads stay aligned.
		bool hatchedActive = reader.ReadBoolean();
		if (state_hatched != null)
		{
			state_hatched.SetActive(hatchedActive);
		}
		
		isDynamicPhysicsObject = reader.ReadBoolean();
		phoenix.SetActive(reader.ReadBoolean());
		phoenix.transform.localPosition = reader.ReadVector3();
	}
}
