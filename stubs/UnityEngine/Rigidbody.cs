// Stand-in for UnityEngine.Rigidbody: keeps velocity, angular velocity and isKinematic; there is no physics engine (the game has its own).
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
    }
}
