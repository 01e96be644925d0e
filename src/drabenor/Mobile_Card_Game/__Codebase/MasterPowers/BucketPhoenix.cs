using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flies from its spawn point up to the top of the screen (or limitedYDistance), hitting everything
/// within collisionRadius on every tween step, then destroys itself.
/// </summary>
public class BucketPhoenix : MonoBehaviour
{
	public bool limitYDistance;
	public float limitedYDistance;
	public float flightSpeed = 5f; // In units per second
	public float collisionRadius = 0.75f;
	private Transform _transform;

	private List<PegglePhysicsComponent> _physicsComponentsInRadius = new List<PegglePhysicsComponent>();
	
	#region Events
	public event System.Action OnPhoenixMoveComplete;
	#endregion

	// Don't forget unity positioning is Y up and to the left!!!!
	public void Activate(Vector3 spawnPosition, float angle = 0f)
	{
		var objectRegistry = Managers.objectRegistry;
		_transform = transform;
		_transform.parent = objectRegistry.levelObjectsTransform;
		_transform.position = spawnPosition;
		_transform.Rotate(0f, 0f, angle);

		var ceilingPosition = Camera.main.ScreenToWorldPoint(Vector3.up * Screen.height);
		var currentPosition = _transform.position;
		#region Y Setup
		float yDistance = limitYDistance ? limitedYDistance : ceilingPosition.y - currentPosition.y;
		#endregion

		#region X Setup
		// Angle is in degrees; a positive angle moves the goal toward -x: 45 degrees over 4 units
		// up gives an x offset of -4. Near ±90 degrees the tangent grows without bound.
		float xDelta = -1f * Mathf.Tan(angle * Mathf.Deg2Rad) * yDistance;
		var goal = currentPosition;
		goal.x += xDelta;
		goal.y += yDistance;
		#endregion

		// Duration is straight-line distance over speed: x 3, y 4 is 5 units, which takes 1 second
		// at speed 5.
		float timeToMove = Mathf.Sqrt(Mathf.Pow(xDelta, 2f) + Mathf.Pow(yDistance, 2f)) / flightSpeed;

		// Animate
		iTween.MoveTo
		(
			gameObject,
			iTween.Hash
			(
				"position", goal, 
				"easetype", iTween.EaseType.easeOutSine, 
				"time", timeToMove,
				"onupdate", "PhoenixMoveUpdate",
				"onupdatetarget", gameObject,
				"oncomplete", "PhoenixMoveComplete",
				"oncompletetarget", gameObject
			)
		);
		// Grows from a tenth of its size during the first third of the flight.
		iTween.ScaleFrom(gameObject, new Vector3(0.1f, 0.1f, 0.1f), timeToMove / 3f);
	}

	// Called by the tween on every update step of the flight
	private void PhoenixMoveUpdate()
	{
		var physLibManager = Managers.physLibManager;
		if(physLibManager.GetWorld() == null) // Only on Facebook... shouldn't be possible here
		{
			return;
		}

		// The list is reused across steps, filled by this call and cleared at the end.
		physLibManager.GetPhysicsComponentsInRadiusByUnityPosition(collisionRadius, _transform.position, _physicsComponentsInRadius); // Radius based on width about center.

		for(int i = 0, length = _physicsComponentsInRadius.Count; i < length; i++)
		{
			var peggleComponent = _physicsComponentsInRadius[i];

			// If we have special cases break them down here
			var eggHatcher = peggleComponent as EggHatcher;
			if(eggHatcher != null && !eggHatcher.Hatched)
			{
				eggHatcher.Hatch();
				continue;
			}

			var explodingBarrel = peggleComponent as ExplodingBarrel;
			if(explodingBarrel != null && !explodingBarrel.Exploded)
			{
				explodingBarrel.Explode();
				continue;
			}

			var firePit = peggleComponent as FirePit;
			if(firePit != null && firePit.hasKillLimit)
			{
				firePit.Extinguish(); // We shouldn't have to hit 'em n times to put out the fire
				continue;
			}

			// Hit pegs light up... translucent pegs shouldn't. Hit mega pegs a bunch of times. Everything else, once will be plenty.
			// There are no special behaviors when hit more than once, but if there were, this would obviously have to be adjusted.
			if(peggleComponent is Peg)
			{
				peggleComponent.OnCollision(null);
				peggleComponent.OnCollision(null);
			}
			peggleComponent.OnCollision(null);
		}

		_physicsComponentsInRadius.Clear(); // Don't forget to cleanup for next time!
	}

	private void PhoenixMoveComplete()
	{
		// We don't need to start fever here -- destroyed peg count says when we should start fever,
		// so we don't have to explicitly handle that here - this class was created to do just 1-2
		// things, so we basically don't need callback handling either.
		var boardManager = Managers.boardManager;
		// The board crumbles only if the shot has already completed by the time the flight ends.
		if(boardManager.state == BoardManager.State.ShotComplete)
		{
			Managers.pegManager.CrumbleBoard();
		}

		if(OnPhoenixMoveComplete != null)
		{
			OnPhoenixMoveComplete();
		}
		// Destroyed after raising the event, so listeners run while the object still exists.
		Destroy(gameObject);
	}
}
