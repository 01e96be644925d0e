using UnityEngine;

/// <summary>
/// Base of the components that move a group of board objects along a cycle (PathMover). Each frame the subclass
/// moves the transform in ApplyMover and sets _isDirty; the base then carries the new positions of the physics
/// objects under it into their physics shapes. Time runs at the physics speed, so fast-forward and slow motion
/// move the group with the ball.
/// </summary>
public abstract class Mover : MonoBehaviour
{
	public float time = 1.0f;	// seconds for one cycle
	public float phase;			// fraction of a cycle at which the group starts

	protected float _timeReciprocal;
	protected bool _isDirty;

	private PegglePhysicsComponent[] _physicsComponents;

	protected abstract void Init();

	protected abstract void ApplyMover(float dt);

	private void Start()
	{
		_timeReciprocal = 1.0f / time;
		Init();

		// Moving objects pass their speed on to the ball (PegglePhysicsComponent.Update).
		_physicsComponents = GetComponentsInChildren<PegglePhysicsComponent>();
		for (int i = 0; i < _physicsComponents.Length; i++)
		{
			_physicsComponents[i].SetMoving(true);
		}

		ApplyMover(phase * time);
		PushPositionsToPhysics();
	}

	private void Update()
	{
		ApplyMover(Time.deltaTime * Managers.physLibManager.timeStepModifier);
		PushPositionsToPhysics();
	}

	private void PushPositionsToPhysics()
	{
		if (!_isDirty)
		{
			return;
		}
		_isDirty = false;

		for (int i = 0; i < _physicsComponents.Length; i++)
		{
			PegglePhysicsComponent physicsComponent = _physicsComponents[i];
			if (physicsComponent == null)
			{
				continue;
			}
			PhysShape shape = physicsComponent.GetPhysShape();
			if (shape != null)
			{
				Vector3 position = physicsComponent.transform.position;
				shape.SetPos(position.x, position.y);
			}
		}
	}
}
