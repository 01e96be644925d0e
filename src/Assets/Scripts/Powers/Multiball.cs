using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Power that spawns extra balls at the position of the peg that activated it, after
/// activationDelay.
/// </summary>
public class Multiball : MasterPower {

	public int spawnBallCount = 2;
	public int superSpawnBallCount = 3;
	public bool randomDirection;
	public float constantVelocity;
	public float activationDelay = 0.2f;
	public string multiballSpriteID;

	private Vector3 _pegPosition;
	private float _pegRadius;
	private int _actualSpawnBallCount;


	public override void ActivationSetup(Peg activatingPeg, PhysShape activatingCollider) {

		base.ActivationSetup(activatingPeg, activatingCollider);

        // A super power spawns superSpawnBallCount balls instead of spawnBallCount.
        ActivatePowerHelper(_isSuperPower ? superSpawnBallCount : spawnBallCount, activatingPeg, activatingCollider);
	}

	private void ActivatePowerHelper(int actualSpawnBallCount, Peg activatingPeg, PhysShape activatingCollider) {

		_actualSpawnBallCount = actualSpawnBallCount;

		_pegPosition = activatingPeg.transform.position;
		PhysShape pegPhys = activatingPeg.GetPhysShape();
		// If the peg is neither a circle nor a polygon, _pegRadius keeps whatever value it had
		// before.
		if (pegPhys is PhysShapeCircle) {
			_pegRadius = (pegPhys as PhysShapeCircle).GetRadius();
		} else if (pegPhys is PhysShapePoly) {
			// slightly smaller than rect, since ball might not exactly bounce against the outer
			// corners
			PhysShapePoly pegPhysPoly = pegPhys as PhysShapePoly;
			// Uses the larger side of the polygon's bounds. For example, a 2 by 1 brick gives a
			// radius of 1.
			float maxDim = Math.Max(System.Math.Abs(pegPhysPoly.mRight - pegPhysPoly.mLeft), Mathf.Abs(pegPhysPoly.mBottom - pegPhysPoly.mTop));
			_pegRadius = maxDim * 0.5f;
		}

		BoardManager boardManager = Managers.boardManager;

		// Add a pending ball count so that the shot isn't ended until the new balls are actually spawned.
		boardManager.IncrementPendingBallCount(_actualSpawnBallCount);

		// Set the state early so that it doesn't get missed (may cause pending ball count to never go to zero since 
		// Goto.BallShot will not have been called).
		if (boardManager.state != BoardManager.State.ShotInProgress) {
			boardManager.SetState(BoardManager.State.ShotInProgress);
		}

		StartCoroutine(SpawnBallsCoroutine(activatingCollider, activationDelay, activatingPeg));
	}


	private IEnumerator SpawnBallsCoroutine(PhysShape activatingCollider, float activationDelay, Peg activatingPeg) {

		yield return new WaitForSeconds(activationDelay);

		// When the delay has finished, remove the peg.
		Managers.pegManager.RemovePeg(activatingPeg);
		yield return null;

		// Mark the ball count that was waiting.
		Managers.boardManager.DecrementPendingBallCount(_actualSpawnBallCount);

		// The pending count was already released above, so every ball in this loop must spawn
		// normally for the shot to end as expected.
		for (int ballIndex = 0; ballIndex < _actualSpawnBallCount; ++ballIndex) {

			GameObject newBall = Managers.objectRegistry.primaryShooter.SpawnBall(_pegPosition, Managers.objectRegistry.levelObjects.transform);
			Ball ball = newBall.GetComponent<Ball>();
			ball.MarkDirty();

			Vector3 direction;
			SexyVector2 activationVelocity;

			// Random direction is also used when there is no colliding shape to copy a velocity
			// from. Only x and y of the random vector are kept, and the result is rescaled to
			// constantVelocity.
			if (randomDirection || activatingCollider == null) {
				direction = UnityEngine.Random.onUnitSphere;
				activationVelocity = new SexyVector2(direction.x, direction.y);
				activationVelocity.Normalize();
				activationVelocity *= constantVelocity;
			} else {
				// Since the ball doesn't move while it's being powered, we simulate that the ball has
				// been moving at ball speed toward the peg.
				activationVelocity = activatingCollider.GetVelocity();
				// Mirrors the incoming velocity horizontally and keeps its vertical part.
				activationVelocity.x *= -1.0f;
			}
			direction = activationVelocity.ToUnityVec();

			// Places the ball on the peg's edge along its direction of travel, so it starts
			// outside the peg.
			Vector3 newBallPos = _pegPosition + direction.normalized * _pegRadius;
			newBall.transform.position = newBallPos;

			PhysShape physShape = ball.GetPhysShape();
			if (physShape != null) {
				// The physics shape is moved as well, so it matches the transform set above.
				physShape.SetVelocity(activationVelocity);
				physShape.SetPos(newBallPos.x, newBallPos.y);
			}

			tk2dSprite sprite = ball.GetComponent<tk2dSprite>();
			sprite.SetSprite(multiballSpriteID);
		}
    }
}
