// Stands in for UnityEngine.Rigidbody and Collider.
// Plain stand-in: bodies hold their settings; nothing moves them, so a body is always at rest.
namespace UnityEngine
{
    /// <summary>A physics body; without simulation it never moves and is always sleeping.</summary>
    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;

        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>Accepted and dropped: there is no simulation to turn the body.</summary>
        public void AddTorque(Vector3 torque)
        {
        }

        public bool IsSleeping()
        {
            return true;
        }
    }

    /// <summary>A physics shape; OnTriggerEnter never fires without simulation.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
