/*
 * Builds a flock on the first Update by placing boids evenly on a circle around this object, then
 * on each later frame emits particles at every boid's location and steps the flock three times
 * with the frame's delta time. The first Update only initializes, so drawing and stepping begin on
 * the next frame.
 */
using UnityEngine;

public class SwarmingEmitter : MonoBehaviour
{
    public int flockSize;
    public float startRadius;
    public float velocityScale;
    public GameObject particlePrefab;

    private ParticleSystem particles;
    private float flockTime;
    private bool _initialized = false;

    public Flock flock = new Flock();

    public void Init()
    {
        _initialized = true;

        if (flock.followTarget == null)
        {
            flock.followTarget = this.gameObject;
        }

        for (int i = 0; i < flockSize; i++)
        {
            // With flockSize 4 the fractions are 0, 0.25, 0.5 and 0.75, giving 0, 90, 180 and 270
            // degrees, so the full 360 is never reached and no two boids start at the same point.
            float angle = Mathf.Lerp(0, 360*Mathf.Deg2Rad, i*(1.0f/(flockSize)));
            float x = startRadius * Mathf.Cos(angle);
            float y = startRadius * Mathf.Sin(angle);
            Vector3 randomStartVec = new Vector3(x, y, flock.zCoordinate);
            // The start velocity points outward from the centre and has length velocityScale when
            // zCoordinate is zero.
            flock.AddBoid(this.gameObject.transform.position + randomStartVec,
                          velocityScale * randomStartVec / startRadius);
        }

        // Stops the previous particle system if Init runs again.
        if (particles != null)
        {
            particles.Stop();
        }

        particles = ((GameObject) Instantiate(particlePrefab)).particleSystem;
        flockTime = 0;
    }

    public void Update()
    {
        if (!_initialized)
        {
            Init();
        }
        else
        {

            foreach (Boid boid in flock.boids)
            {
                particles.transform.position = boid.location;
                particles.Emit(2);
            }

            //runs at 3x speed
            for (int i = 0; i < 3; ++i)
            {
                flock.Run(Time.deltaTime);
            }

            flockTime += Time.deltaTime;
        }
    }
}
