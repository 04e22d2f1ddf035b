// Stand-in for UnityEngine.Collision and ContactPoint, given to OnCollisionStay.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;

        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }
}
