using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One member of a Flock. Steering forces add into acceleration, then Update integrates that
/// acceleration once and clears it.
/// </summary>
public class Boid
{
    public Vector3 location;
    public Vector3 velocity;
    private Vector3 acceleration;

    private Flock flock;

    public Boid(Flock flock, Vector3 position, Vector3 startVelocity)
    {
        acceleration = new Vector3();
        location = position;
        velocity = startVelocity;
        this.flock = flock;
    }

    public void Run(float deltaT)
    {
        // Flock must run before Update, because Update uses up the acceleration and resets it to
        // zero.
        Flock();
        Update(deltaT);
    }

    public void Flock()
    {
        // Flock.Run moves boids one at a time, so boids later in the list steer against neighbours
        // that have already moved this step.
        List<Boid> boids = flock.boids;

        Vector3 sep = Separate(boids);
        Vector3 ali = Align(boids);
        Vector3 coh = Cohesion(boids);
        Vector3 fol = Follow(flock.followTargetPosition);

        //    // Arbitrarily weight these forces
        //    //these numbers are in steering units
        sep *= flock.separationWeight;
        ali *= flock.alignmentWeight;
        coh *= flock.cohesionWeight;

        //    // Add the force vectors to acceleration
        ApplyForce(sep + ali + coh + fol);
    }

    // Method to update location
    //deltaT is in seconds
    protected void Update(float deltaT)
    {
        // Update velocity
        velocity += deltaT * acceleration;
        // Limit speed
        velocity = Vector3.ClampMagnitude(velocity, flock.maxSpeed);
        location += deltaT * velocity;
        // Reset accelertion to 0 each cycle
        acceleration = new Vector3();
    }

    // Add force to acceleration
    protected void ApplyForce(Vector3 force)
    {
        acceleration += force;
    }

    protected Vector3 Follow(Vector3 vec)
    {
        return Seek(vec);
    }

    // A method that calculates and applies a steering force towards a target
    // STEER = DESIRED MINUS VELOCITY
    protected Vector3 Seek(Vector3 target)
    {
        Vector3 vectorToTarget = target - location;
        // Normalize leaves a zero vector at zero. When the boid sits on the target, desired is
        // zero and steer becomes -velocity, which brakes the boid.
        vectorToTarget.Normalize();
        vectorToTarget *= flock.maxSpeed;

        // Example: maxSpeed 2, target along +x, velocity (0,1,0) gives steer (2,-1,0), magnitude
        // 2.24, which is then clamped to maxForce.
        Vector3 steer = vectorToTarget - velocity;
        steer = Vector3.ClampMagnitude(steer, flock.maxForce);
        return steer;
    }

    // Separation
    // Method checks for nearby boids and steers away
    protected Vector3 Separate(List<Boid> boids)
    {
        float sepDistance = flock.desiredSeparation;

        Vector3 steer = Vector3.zero;

        int count = 0;
        foreach (Boid other in boids)
        {
            float distance = (location - other.location).magnitude;

            // The distance > 0 check skips this boid itself, and any other boid at exactly the
            // same spot.
            if ((distance > 0) && (distance < sepDistance))
            {
                // Calculate vector pointing away from neighbor
                Vector3 diff = (location - other.location).normalized;
                // Nearer neighbours push harder: at distance 0.5 the unit vector becomes length 2,
                // at distance 2 it becomes length 0.5.
                diff /= distance; // Weight by distance
                steer += diff;
                count++;            // Keep track of how many
            }
        }

        if (count > 0)
        {
            steer /= count;
        }

        // As long as the vector is greater than 0
        if (steer.sqrMagnitude > 0)
        {
            // Implement Reynolds: Steering = Desired - Velocity
            steer.Normalize();
            steer *= flock.maxSpeed;
            steer -= velocity;
            steer = Vector3.ClampMagnitude(steer, flock.maxForce);
        }
        return steer;
    }

    // Alignment
    // For every nearby boid in the system, calculate the average velocity
    protected Vector3 Align(List<Boid> boids)
    {
        float neighborDist = flock.neighborDistance;

        Vector3 sum = Vector3.zero;
        int count = 0;

        foreach (Boid other in boids)
        {
            float distance = (location - other.location).magnitude;
            if ((distance > 0) && (distance < neighborDist))
            {
                sum += other.velocity;
                count++;
            }
        }

        if (count > 0)
        {
            sum /= count;

            // Implement Reynolds: Steering = Desired - Velocity
            sum.Normalize();
            sum *= flock.maxSpeed;

            Vector3 steer = sum - velocity;
            steer = Vector3.ClampMagnitude(steer, flock.maxForce);

            return steer;
        }
        return Vector3.zero;
    }

    // Cohesion
    // For the average location (i.e. center) of all nearby boids, calculate steering vector towards that location
    protected Vector3 Cohesion(List<Boid> boids)
    {
        float neighborDist = flock.neighborDistance;

        Vector3 sum = Vector3.zero;   // Start with empty vector to accumulate all locations
        int count = 0;
        foreach (Boid other in boids)
        {
            float distance = (location - other.location).magnitude;
            if ((distance > 0) && (distance < neighborDist))
            {
                sum += other.location; // Add location
                count++;
            }
        }
        if (count > 0)
        {
            sum /= count;
            // The average location of the neighbours within neighborDistance, excluding this boid.
            return Seek(sum);  // Steer towards the location
        }
        return Vector3.zero;
    }
}
