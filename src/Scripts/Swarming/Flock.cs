/*
 * Holds the steering limits, force weights and boid list for one swarm, and advances every boid
 * one step per Run call. Each boid reads these values and the follow target's position, so
 * followTarget must be set before the first Run.
 */
using UnityEngine;
using System.Collections.Generic;


[System.Serializable]
public class Flock
{
    public float maxForce;
    public float maxSpeed;
    public float separationWeight;
    public float alignmentWeight;
    public float cohesionWeight;
    public float followWeight;
    public float desiredSeparation;
    public float neighborDistance;

    public float zCoordinate;

    public GameObject followTarget;
    public bool restrictTo2d = true;

    private List<Boid> _boids = new List<Boid>();

    public Vector3 followTargetPosition
    {
        get
        {
            return followTarget.transform.position;
        }
    }

    public List<Boid> boids
    {
        get { return _boids; }
    }

    public void AddBoid(Vector3 position, Vector3 velocity)
    {
        Boid b = new Boid(this, position, velocity);
        _boids.Add(b);
    }

    //deltaT is in seconds
    public void Run(float deltaT)
    {
        foreach (Boid b in _boids)
        {
            b.Run(deltaT);
            // Runs after each boid moves, so the 2D clamp applies before the next boid in the list
            // reads its location.
            if (restrictTo2d)
            {
                b.velocity.z = 0;
                b.location.z = zCoordinate;
            }
        }
    }
}
