using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This is the manager/proxy that allows communication between PegglePhysicsComponents and the PhysWorld
/// backend.
/// 
/// Basically any interaction with the physics library should go through this manager
/// </summary>
public class PhysLibManager : MonoBehaviour
{
	// --------- CONSTANTS -------------
	// Some balance:
	public float maxVelocity = 100f;
	public float gravityStrength = 2;
	
	// -------- MEMBERS -------------
	// Debug
	public bool debugDraw;
	
	public float defaultTimeStepMultiplier;
	public float fastForwardTimeStepModifier;
	public float fastForwardTweenTime;
	
	//============== PHYSICS WORLD
	protected PhysWorld world;
	/// <summary>
	/// Holds a world kept by TeardownWorld(true). SetupWorld(false) reuses it once and then clears
	/// it.
	/// </summary>
	protected PhysWorld _savedWorld;

	//============== COMPONENTS
	List<PegglePhysicsComponent> _physicsComponents = new List<PegglePhysicsComponent>();
	
	// an array of shapes that we use for GetShapesInRadius and GetPhysicsComponentsInRadius, it's a cache so that we
	// don't hammer the garbage collector thus avoiding lag spikes.
	private List<PhysShape> _tempShapesInRadius = new List<PhysShape>();
	
	private float _timeStepModifier = 1f;
	private float _timeStepModifierReciprocal = 1f;

	//--------------- PROPERTIES ------------
	public float timeStepMultiplier
	{
		// Effective step scale. A default of 0.5 with a modifier of 2 gives 1.0, so the simulation
		// runs at the default rate.
		get { return defaultTimeStepMultiplier * _timeStepModifier; }
	}

	public float timeStepModifier
	{
		get { return _timeStepModifier; }
	}

	public float timeStepModifierReciprocal
	{
		get { return _timeStepModifierReciprocal; }
	}

	public List<PegglePhysicsComponent> physicsComponents
	{
		get { return _physicsComponents; }
	}

	public bool paused
	{
		// A modifier below 0.001, including the 0 or negative values ApplyTimeStepModifier
		// accepts, counts as paused. The world stops stepping, but FixedUpdate still syncs balls
		// and updates the bucket.
		get { return _timeStepModifier < 0.001f; }
	}

    public PhysWorld GetWorld()
    {
        return world;
    }

    // ------------ INIT ---------------

	public void SetupWorld(bool newWorld)
	{
		// Create a transposed world
		if (newWorld || _savedWorld == null)
		{
            world = new PhysWorld();
		}
		else
		{
            world = _savedWorld;
			world.Reset();
		}
		
		// Cleared here, so a later SetupWorld(false) with no new save builds a fresh world.
		_savedWorld = null;
		
		// Setup the world
        world.SetForce("gravity", new SexyVector2(0f, -gravityStrength));

		// Runs after gravity is set. It also copies maxVelocity into the shared PhysCommon cap, so
		// changes to maxVelocity take effect only on the next setup.
		AddPhysicsToScene();
	}
	
	public void TeardownWorld(bool saveWorld)
	{
		if (saveWorld)
		{
			_savedWorld = world;
		}
		world = null;
	}
	
	// ------- HIGH LEVEL API ---------
    // This uses the distance from the center of each shape
    // Also, the the radius argument needs to correspond to the radius of the circle
    // so you don't need this for things like PhysShapePoly because there is no concept of radius (yet)
	public List<PhysShape> GetShapesInRadius(float radius, SexyVector2 center, List<PhysShape> shapesInRadius = null)
	{
		if (shapesInRadius == null)
		{
			shapesInRadius = new List<PhysShape>();
		}

		List<PhysShape> shapes = world.GetActiveShapes();
		
		for (int i = 0, len = shapes.Count; i < len; i++)
		{
			PhysShape shape = shapes[i];
			object userData = shape.GetUserData();
			float sqrMag = (shape.GetPos() - center).MagnitudeSquared();
			float checkRadius = radius;
			
			// if it's a physics component factor in radius reductions (which are now only active for orbs that are dissolving)
			PhysShapeCircle shapeCircle = shape as PhysShapeCircle;
			PegglePhysicsComponent physicsComponent = userData as PegglePhysicsComponent;
			if (shapeCircle != null && physicsComponent != null && !(userData is Peg))
			{
				// Only non-peg circles that carry a physics component get their own radius added,
				// less their reduction. For example, radius 10 with circle radius 6 and reduction
				// 2 checks against 14, so 196 squared.
				checkRadius += shapeCircle.GetRadius() - physicsComponent.radiusReductionForAreaEffects;
			}
			
			if (sqrMag <= checkRadius * checkRadius)
			{
				shapesInRadius.Add(shape);
			}
		}
		
		return shapesInRadius;
	}
	
	public List<PegglePhysicsComponent> GetPhysicsComponentsInRadius(float radius, SexyVector2 center, List<PegglePhysicsComponent> physicsComponentsInRadius = null)
	{
        // GetShapesInRadius appends without clearing. The shared list is emptied below so each
        // call starts empty.
        GetShapesInRadius(radius, center, _tempShapesInRadius);

		if (physicsComponentsInRadius == null)
		{
			physicsComponentsInRadius = new List<PegglePhysicsComponent>(_tempShapesInRadius.Count);
		}
			
	    for (int i = 0, len = _tempShapesInRadius.Count; i < len; i++)
	    {
			PhysShape shape = _tempShapesInRadius[i];
	        object userData = shape.GetUserData();
	        if (userData is PegglePhysicsComponent)
	        {
				physicsComponentsInRadius.Add((PegglePhysicsComponent)userData);
	        }
	    }
		
		// Must stay after the copy loop. Skipping it would leak this call's shapes into the next
		// query.
		_tempShapesInRadius.Clear();
		
		return physicsComponentsInRadius;
	}


    // This is used by the ball fallthrough now
    // This could also be handy for things like lifespan/distance checks, etc
    public List<PegglePhysicsComponent> GetPhysicsComponentsInRadiusByUnityPosition(float radius, Vector3 center, List<PegglePhysicsComponent> physicsComponentsInRadius = null)
    {
        if (physicsComponentsInRadius == null)
        {
            physicsComponentsInRadius = new List<PegglePhysicsComponent>();
        }

        List<PhysShape> shapes = world.GetActiveShapes();

        for (int i = 0, len = shapes.Count; i < len; i++)
        {
            PhysShape shape = shapes[i];
            PegglePhysicsComponent physicsComponent = shape.GetUserData() as PegglePhysicsComponent;
            if (physicsComponent != null)
            {
                // Measures between Unity transform positions, not physics positions, and ignores
                // shape radius. Both sides are squared, so radius 3 accepts a squared distance up
                // to 9.
                float distance = VectorUtils.Get2DDistanceSquared(physicsComponent.transform.position, center);
                if (distance <= radius * radius)
                {
                    physicsComponentsInRadius.Add(physicsComponent);
                }
            }
        }
        return physicsComponentsInRadius;
    }
	
	// -------- COMPONENT BINDING ------------
	// Binds a gameobject with a physicsObj, the gameObj must have a PegglePhysicsComponent or derivative thereof on it.
	protected static PegglePhysicsComponent ConnectGameObjectToPhysicsObject(GameObject gameObj, PhysShape physicsObj)
	{
		PegglePhysicsComponent physicsComponent = gameObj.GetComponent<PegglePhysicsComponent>();
		
		// make sure that the gameobj has a physics component on it...
		if (physicsComponent == null)
		{
			// Added on demand, so the caller never gets null back.
			physicsComponent = gameObj.AddComponent<PegglePhysicsComponent>();
		}
		
		physicsComponent.SetPhysShape(physicsObj);

		// the userdata will always be a PegglePhysicsComponent
		physicsObj.SetUserData(physicsComponent);

		return physicsComponent;
	}
	
	// ----------- PRIVATE METHODS --------
	
	protected void AddPhysicsToScene()
	{
		PhysCommon.PHYS_MAX_VELOCITY = maxVelocity;
		
		// Add all the physics bodies to the untransposed physics world
		for (int i = 0, len = _physicsComponents.Count; i < len; i++)
		{
			_physicsComponents[i].AddPhysicsToWorld(world);
		}
	}
	
	/// <summary>
	/// Syncs each ball's state with the gameplay world
	/// </summary>
	protected void SyncPhysicsObjectsWithGameObjects()
	{
		// sync the balls
		List<Ball> ballList = Managers.boardManager.GetBallList();
		for (int i = ballList.Count - 1; i >= 0; i--)
		{
			Ball ball = ballList[i];
			if (ball == null)
			{
				PDebug.Log("Warning, found null ball in ball list, did you forget to call BallFinished?");
				// Null entries are removed from the board manager's own list, not from a copy.
				ballList.Remove(ball);
				continue;
			}

            ball.PushPhysicsStateToGameObject();
		}
	}

	
	/// <summary>
	/// Applies the force.
	/// </summary>
	/// <param name='shape'>
	/// Shape.
	/// </param>
	/// <param name='force'>
	/// Force to apply in Nmolevel Force Units (0f) is no movement.
	/// </param>
	public void ApplyForce(PhysShape shape, SexyVector2 force)
	{
		// While paused, forces are dropped rather than queued.
		if (paused)
		{
			return;
		}
		
		// Set Object velocity using the velocity values and the time (invMS) to figure out how much velocity we need to apply to the object.
		shape.ModVelocity(timeStepMultiplier * Time.fixedDeltaTime, force.x, force.y);
	}

	void FixedUpdate()
	{
		// While paused this scaled step is near zero, and it is still passed to the bucket.
		float deltaTime = Time.fixedDeltaTime * timeStepMultiplier;
		
		// Update the physics with the specified interval
		if (world != null)
		{
			if (!paused)
			{
				world.UpdateWorld(deltaTime);
			}
			
			// Sync everything in the game world with the new physics world
			SyncPhysicsObjectsWithGameObjects();
		}
		// The bucket updates even when there is no world.
		Bucket bucket = Managers.objectRegistry.bucket;
		if (bucket != null)
		{
			bucket.PhysicsUpdate(deltaTime);
		}
	}

	public void ApplyTimeStepModifier(float modifier)
	{
		_timeStepModifier = modifier;
		// The reciprocal is only taken for positive values. Zero or negative gives 1 to avoid
		// dividing by zero. A modifier of 4 gives 0.25.
		if (modifier > 0)
		{
			_timeStepModifierReciprocal = 1f / modifier;
		}
		else
		{
			_timeStepModifierReciprocal = 1f;			
		}
	}

	public void UseDefaultTimeStep()
	{
		_timeStepModifier = 1f;
		_timeStepModifierReciprocal = 1f;
	}
}
