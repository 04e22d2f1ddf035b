// Stand-in for UnityEngine.Collider.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool isEnabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }
}
