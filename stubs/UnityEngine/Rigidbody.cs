// Stand-in for UnityEngine.Rigidbody: keeps velocity, angular velocity and isKinematic; at each fixed step a body that is
// not kinematic falls under gravity and moves by its velocity (no collisions: the game has its own physics for the
// board; the blueberry minigame's berries are plain Unity bodies).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private static readonly List<Rigidbody> _bodies = new List<Rigidbody>();

        public Rigidbody()
        {
            _bodies.Add(this);
        }

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        internal static void FixedStep(float dt)
        {
            _bodies.RemoveAll(b => b == null);
            foreach (Rigidbody body in _bodies.ToArray())
            {
                if (body.isKinematic || body.gameObject._asset || !body.gameObject.activeInHierarchy) continue;
                body.velocity += new Vector3(0f, -9.81f, 0f) * dt;
                body.transform.position += body.velocity * dt;
            }
        }
    }
}
