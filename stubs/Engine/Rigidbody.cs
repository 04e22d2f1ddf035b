// Stand-in for UnityEngine.Rigidbody: moves its transform and keeps a spin; no collision response.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool freezeRotation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyInterpolation interpolation;
        public float maxAngularVelocity = 7f;
        public float angularDrag = 0.05f;
        public Vector3 angularVelocity;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void MovePosition(Vector3 target)
        {
            transform.position = target;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            // Only VelocityChange alters the spin here, and the other modes do nothing, whereas
            // Unity applies each mode with its own scaling by inertia and time.
            if (mode == ForceMode.VelocityChange)
            {
                angularVelocity += transform.rotation * torque;
                if (angularVelocity.magnitude > maxAngularVelocity)
                {
                    angularVelocity = angularVelocity.normalized * maxAngularVelocity;
                }
            }
        }

        internal void Step(float dt)
        {
            if (angularVelocity.sqrMagnitude > 0f && !freezeRotation)
            {
                float speed = angularVelocity.magnitude;
                transform.rotation = Quaternion.AngleAxis(speed * dt / Mathf.Deg2Rad, angularVelocity) * transform.rotation;
                angularVelocity *= Mathf.Clamp01(1f - angularDrag * dt);
            }
        }
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }
}
