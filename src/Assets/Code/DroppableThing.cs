/*
 * A board object simulated as a custom-physics circle. It registers with the drop objective on
 * Awake and copies physics state to its transform every frame. Landing in the bucket or falling
 * below floorY calls YouDroppedTheThingYouGenius once. That method either flags the bucket style
 * goal as impossible, or awards points, raises OnDropped and holds the shot-complete lock until a
 * short delayed destroy. OnDestroy releases the lock and unregisters. Serialize and Deserialize
 * append the dropped and dynamic flags after the base data, in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DroppableThing : PegglePhysicsComponent
{
	public event Action OnDropped;
	
	public bool isDynamicPhysicsObject = true;
	
	public float restitution = 0.2f;
	public float rolly = 1f;
	public float slidingDrag = 0.5f;
	public float mass = 1f;

	public int pointsForDrop = 5000;
	public int pointsForBucketCatch = 10000;

	public override PeggleSerializable.SerializableType serializableType
	{
		get { return PeggleSerializable.SerializableType.DroppableThing; }
	}

	protected override void Awake()
	{
		base.Awake();
		locker = GetComponent<LockShotWhileMoving>();
		Managers.dropTheThingObjective.AddThing(this);
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		// The first call builds the shape. Later calls re-add the existing shape to the world and
		// mark it dirty so its state is pushed again.
		if (_physShape == null)
		{
			PhysShapeCircle newShape = world.CreateShape_Circle(isDynamicPhysicsObject);
			newShape.SetUserData(this);
			// Collider x extent times board scale: extent 0.5 with scale 2 gives radius 1.
			newShape.SetRadius(GetRadius() * Managers.boardManager.boardScale);
			newShape.SetRestitution(restitution);
			newShape.SetRolly(rolly);
			newShape.SetMass(mass);
			newShape.SetActive(isDynamicPhysicsObject);
			newShape.SetSlidingDrag(slidingDrag);

			SphereCollider thisCollider = GetComponent<SphereCollider>();
			thisCollider.enabled = false;

			_physShape = newShape;

			Vector3 pos = _transform.position;
			_physShape.SetPos(pos.x, pos.y);
		}
		else
		{
			world.AddShape(_physShape);
			_physicsDirty = true;
		}
	}

	#region MonoBehaviour overrides

	protected override void Update()
	{
        // Physics state is synced even while paused or after dropping, so the transform keeps
        // tracking the shape until it is removed.
        if (_physShape != null)
		    PushPhysicsStateToGameObject();

		if (UnityEngine.Time.timeScale == 0.0f)
			return;

		// After a drop, no further checks run, so the delayed destroy cannot trigger a second
		// drop.
		if (_dropped)
			return;

		Bucket bucket = Managers.objectRegistry.bucket;
        // The bucket is checked before the floor, so a catch scores even if the object is also
        // below floorY.
        if (_physShape != null && bucket && bucket.ContainsPhysShape(_physShape))
        {
            bucket.PunchGlow();
            Managers.styleShotsManager.OnEggOrGemInBucket(StyleShotsManager.StyleShot.DropIntoBucket, pointsForBucketCatch);
            Managers.dropTheThingObjective.PlayBucketEffect();
            YouDroppedTheThingYouGenius();
            Managers.soundManager.GemInBucket(gameObject);
        }
		else if (_transform.position.y < Managers.boardManager.floorY)
		{
			YouDroppedTheThingYouGenius();
		}
	}

	#endregion

	public bool IsMotionMovingAverageOverMovementThreshold()
	{
		// With no LockShotWhileMoving attached, the object is always reported as moving.
		return (locker == null) || locker.IsMotionMovingAverageOverMovementThreshold();
	}

	public void YouDroppedTheThingYouGenius()
	{
		_dropped = true;
		bool cancelStyle = false;
		StyleShotObjective styleShotObjective = Managers.styleShotObjective;
		if (styleShotObjective.IsTrackingStyleShot(StyleShotsManager.StyleShot.DropIntoBucket))
		{
			// Subtracts this object, which leaves the objective's list only in OnDestroy.
			int remainingThingsCount = Managers.dropTheThingObjective.GetRemainingThingsCount() - 1;

			int reliableShotCount = styleShotObjective.GetGoalValue() - styleShotObjective.GetCurrentValue();
			// Example: goal 3 and current 1 need 2 more. With 1 thing left after this one, 1 < 2,
			// so the goal can no longer be met.
			if (remainingThingsCount < reliableShotCount)
			{
				cancelStyle = true;
				Managers.boardManager.DroppedThingImpossibleObjective();
			}
		}

		// When the goal is impossible, no points or event are given and the object is not
		// destroyed; it stays with _dropped set.
		if (!cancelStyle)
		{
			Managers.styleShotsManager.AddStyleShot(StyleShotsManager.StyleShot.DropTheThing, pointsForDrop, Vector3.zero, null, true, true);

			if (OnDropped != null)
				OnDropped();
			// Removal and destroy are deferred by 0.01 s. The lock acquired just below keeps the
			// board in ShotComplete until then.
			this.InvokeAsync(0.01f, () =>
			{
				RemovePhysicsObject();
				Managers.boardManager.shotCompleteLock.Release(gameObject);
				Destroy(gameObject);
			});
			Managers.boardManager.shotCompleteLock.Acquire(this); // Hold BoardManager in ShotComplete state until we die

			// If the board already reached ShotComplete, the board is crumbled now rather than
			// waiting.
			if (Managers.boardManager.state == BoardManager.State.ShotComplete)
			{
				Managers.pegManager.CrumbleBoard();
			}
		}
	}

	protected float GetRadius()
	{
		return GetComponent<SphereCollider>().bounds.extents.x;
	}

	#region Physics stuff

	public override void OnCollision(PhysShape shape)
	{
		if (shape != null)
		{
			Ball ball = shape.GetUserData() as Ball;
			if (ball != null)
			{
				// Only hits from a Ball prevent the coin flip; other shapes are ignored.
				Managers.boardManager.PreventCoinFlip();
			}
		}
	}

	#endregion

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Managers.boardManager.shotCompleteLock.Release(this);
		Managers.dropTheThingObjective.RemoveThing(this);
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

		if (Managers.physLibManager.physicsComponents.Contains(this))
		{
			Managers.physLibManager.physicsComponents.Remove(this);
		}
	}

	#region Serialization

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		// Must be written in the same order that Deserialize reads them.
		writer.Write(_dropped);
		writer.Write(isDynamicPhysicsObject);
	}

	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		_dropped = reader.ReadBoolean();
		isDynamicPhysicsObject = reader.ReadBoolean();
	}

	#endregion

	private bool _dropped = false;
	private List<PegglePhysicsComponent> _physicsComponentsInRadius = new List<PegglePhysicsComponent>();

	private LockShotWhileMoving locker;
}
