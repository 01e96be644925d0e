/*
 * Keeps a particle emitter aimed at a wall target. Each frame it compares its own position and the
 * target's with cached copies. Only when either has moved does it rotate about z by the angle from
 * up to the target direction, on top of the starting rotation. It also sets each system's start
 * lifetime to distance divided by start speed, so particles reach the target.
 */
using UnityEngine;

/// <summary>
/// Points the particle effect at the wall target and stretches the particles' lifetime to reach it
/// </summary>
public class OffTheWallEffect : MonoBehaviour
{
    public GameObject wallTarget;
    public ParticleSystem[] particleSystems;

    public Quaternion _initialRotation;
    public Vector3 _wallTargetPosition;
    public Vector3 _lastPosition;

    void Start()
    {
        _wallTargetPosition = wallTarget.transform.position;
        _lastPosition = transform.position;
        _initialRotation = transform.rotation;
    }

    void Update()
    {
        Vector3 position = transform.position;
        Vector3 wallPosition = wallTarget.transform.position;
        // Start caches both positions, so nothing is aimed until one of them moves.
        if (_lastPosition != position || _wallTargetPosition != wallPosition)
        {
            _wallTargetPosition = wallPosition;
            _lastPosition = position;

            Vector3 particlesToLTDest = wallPosition - position;
            float particlesDistance = particlesToLTDest.magnitude;
            Vector3 particlesUnitDest = particlesToLTDest / particlesDistance;

            float rotation = MeshUtil.GetAngle(Vector3.up, particlesUnitDest) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward) * _initialRotation;

            for (int i = 0, end = particleSystems.Length; i < end; ++i)
            {
                var particleSystem = particleSystems[i];
                // For example, a distance of 6 with a start speed of 3 gives a lifetime of 2
                // seconds.
                particleSystem.startLifetime = particlesDistance / particleSystem.startSpeed;
            }
        }
    }
}
