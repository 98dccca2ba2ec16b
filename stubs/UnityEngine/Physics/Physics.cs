// Stands in for UnityEngine.Physics, Ray and RaycastHit.
// Plain stand-in: there is no physics simulation, so a raycast never hits.
namespace UnityEngine
{
    /// <summary>Scene queries against colliders; nothing is simulated, so nothing is hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    /// <summary>A half-line from an origin along a direction.</summary>
    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get { return _direction; }
            set { _direction = value.normalized; }
        }
    }

    /// <summary>What a raycast hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }

        public Vector3 point { get; set; }

        public Transform transform => collider != null ? collider.transform : null;
    }
}
