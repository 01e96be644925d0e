/// <summary>
/// Sets only the ball's velocity after it hits a peg; the peg is only read. The standard strategy
/// pushes along the normal by a mass-weighted share of the impact force, and the bumper one swaps
/// the ball's normal motion for a restitution-scaled push.
/// </summary>
public interface IPhysCollisionForceStrategy {
	void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal);
}

public class StandardCollisionForceStrategy : IPhysCollisionForceStrategy {
	public void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal){
		float ballMass = io_Ball.GetMass();
		float pegMass = io_Peg.GetMass();
		float ballAccel = (ballMass * in_impactForce) / (ballMass + pegMass);
		// Works out to -force*pegMass/(ballMass+pegMass): equal masses with force 4 give -2, and a
		// peg of PHYS_INFINITE_MASS gives nearly -force.
		float pegAccel = -ballAccel * pegMass / ballMass;
		
		SexyVector2 ballVelocity = io_Ball.GetVelocity();
		
		SexyVector2 newBallVelocity = ballVelocity + (in_collisionNormal * pegAccel);
		
		io_Ball.SetVelocity(newBallVelocity);
	}
}

public class BumperCollisionForceStrategy : IPhysCollisionForceStrategy {
	public void ApplyForce(PhysShape io_Ball, PhysShape io_Peg, float in_impactForce, SexyVector2 in_collisionNormal) {
		var bounceVec = in_collisionNormal * -1f * io_Peg.GetRestitution();

		var velocity = io_Ball.GetVelocity();
		var reflectVelocity = velocity - in_collisionNormal.Normalize() * velocity.Dot(in_collisionNormal);
		
		var totalVelocity = reflectVelocity + bounceVec;
		
		io_Ball.SetVelocity(totalVelocity);
	}
}
