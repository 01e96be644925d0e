/*
 * Base class for board objects that own a physics shape and keep it in step with their Unity
 * transform. It registers with the physics manager on Awake, turns per-frame transform movement
 * into shape velocity while marked moving, copies shape position back to the transform on request,
 * and rebuilds or re-adds the shape through AddPhysicsToWorld, using a dirty flag and the subclass
 * hook CreatePhysicsObject.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public abstract class PegglePhysicsComponent : PeggleSerializable {
	public bool collideableByDefault = true;
	public float radiusReductionForAreaEffects;
	[HideInInspector]
	public bool canHandleCollisions;

	protected PhysShape _physShape;
	protected Transform _transform;
	/// <summary>
	/// Starts true so the first AddPhysicsToWorld builds the shape.
	/// </summary>
	protected bool _physicsDirty = true;
	protected bool _moving;
	protected Vector3 _lastPosition = Vector3.zero;
	protected bool _collisionsEnabled = true;
	protected Quaternion _defaultRotation = Quaternion.identity;

	public bool IsMoving {
		get { return _moving; }
	}

	public bool areCollisionsEnabled {
		get { return _collisionsEnabled; }
	}

	public void SetMoving(bool moving) {
		_moving = moving;
		// Resetting the last position keeps movement made before this call out of the next
		// velocity.
		_lastPosition = _transform.position;
	}

	protected override void Awake() {
		base.Awake();
		_transform = transform;

		if (Managers.InstanceInitialized() && !Managers.physLibManager.physicsComponents.Contains(this)) {
			Managers.physLibManager.physicsComponents.Add(this);
		}

		_collisionsEnabled = collideableByDefault;
	}

	protected virtual void Update() {
		Vector3 curPos = _transform.position;

		if (_moving && _physShape != null && !Managers.physLibManager.paused) {
			Vector3 delta = curPos - _lastPosition;
			// Per-frame displacement becomes velocity; a move of 0.3 along x with
			// timeStepModifierReciprocal 2 sets velocity (0.6, 0).
			delta *= Managers.physLibManager.timeStepModifierReciprocal;
			_physShape.SetVelocity(delta.x, delta.y);
		}

		// Updated even when not moving or paused, so a later move starts from the current spot
		// instead of jumping.
		_lastPosition = curPos;
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		if (Managers.InstanceInitialized()) {
			if (_physShape != null) {
				var world = Managers.physLibManager.GetWorld();
				if (world != null) {
					world.RemoveShape(_physShape);
				}
			
				_physShape = null;
			}

			if (Managers.physLibManager.physicsComponents.Contains(this)) {
				Managers.physLibManager.physicsComponents.Remove(this);
			}
		}
	}

	public void SetPhysShape(PhysShape shape) {
		_physShape = shape;
	}

	public PhysShape GetPhysShape() {
		return _physShape;
	}

	public void PushPhysicsStateToGameObject() {
		if (_physShape != null) {
			Vector3 oldPosition = _transform.position;
			oldPosition.x = _physShape.GetXPos();
			oldPosition.y = _physShape.GetYPos();
			_transform.position = oldPosition;
		}
	}

	public void AddPhysicsToWorld(PhysWorld world) {
		// A dirty or missing shape is rebuilt only while collisions are enabled; otherwise the
		// existing shape is added again. The flag is cleared either way.
		if (_physicsDirty || _physShape == null) {
			if (_collisionsEnabled) {
				CreatePhysicsObject(world);
			}
		}
		else {
			AddShapeIfCollisionsEnabled(world);
		}

		_physicsDirty = false;
	}

	public virtual void Toggle(PhysWorld world) {
		ToggleCollisionsEnabled(world);
	}

	protected virtual void ToggleCollisionsEnabled(PhysWorld world) {
		_collisionsEnabled = !_collisionsEnabled;

		if (_collisionsEnabled) {
			AddPhysicsToWorld(world);
		}
		else {
			RemoveShape(world);
		}
	}

	protected void AddShapeIfCollisionsEnabled(PhysWorld world) {
		if (_collisionsEnabled && _physShape != null) {
			world.AddShape(_physShape);
		}
	}

	protected void RemoveShape(PhysWorld world) {
		if (_physShape != null) {
			world.RemoveShape(_physShape);
		}
	}

	protected virtual void CreatePhysicsObject(PhysWorld world) {

	}

	// Called when this pegglecomponent is hit by the ball
	public virtual void OnCollision(PhysShape shape) {

	}

	// Called when the level explodes because of a powerup
	public virtual void OnAreaEffect() {
		// Area effects reuse the collision path with a null shape, so OnCollision overrides must
		// accept null.
		OnCollision(null);
	}

	public static Vector3 SexyToUnityVec(SexyVector2 vec) {
		return new Vector3(vec.x, vec.y, 0);
	}

	public static SexyVector2 UnityToSexyVec(Vector3 vec) {
		return new SexyVector2(vec.x, vec.y);
	}

	// Do not call during collision detection.  The second this shape is moved or adjusted,
	//  its data will become invalid and will no longer work during the rest of phys detection
	//  for this board shot.
	public void MarkDirty() {
		_physicsDirty = true;

		// We may be getting modified via a powerup mid-shot, and the physics layer need to accurately simulate that case
		if (Managers.InstanceInitialized() && Managers.boardManager.state == BoardManager.State.ShotInProgress) {
			var world = Managers.physLibManager.GetWorld();
			world.RemoveShape(_physShape);
			
			if (_collisionsEnabled) {
				AddPhysicsToWorld(world);
			}
		}
	}

	public void ResetLastPosition() {
		_lastPosition = _transform.position;
	}

	// PeggleSerializable interface
	protected override void Deserialize(System.IO.BinaryReader reader) {
		base.Deserialize(reader);

		// The shape is moved to the loaded transform position before being marked dirty.
		if (_physShape != null) {
			Vector3 pos = this.transform.position;
			_physShape.SetPos(pos.x, pos.y);
		}
		
		MarkDirty();
	}

	// Helpers
	protected void SetupDefaultRotation() {
		// Handle the negative scale hack
		var scale = _transform.lossyScale;
		// With a negative world y scale the object is turned 180 degrees about z, that rotation is
		// stored, and the local x scale changes sign.
		if (scale.y < 0) {
			// Rotate 180 degrees
			_transform.Rotate(Vector3.forward, 180);
			this._defaultRotation = _transform.rotation;
			
			// Restore positive scale and remember it
			var localScale = _transform.localScale;
			localScale.x = -localScale.x;
			_transform.localScale = localScale;
		}
		
		// Otherwise the rotation is reset to the stored default, which is identity unless an
		// earlier call set it.
		_transform.rotation = this._defaultRotation;
	}
}
