// Stand-in for UnityEngine.Physics: ray and line queries against the enabled box colliders of
// active objects. A query that starts inside a box does not hit that box.
using System;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction.normalized, out hitInfo, maxDistance, layerMask);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            Vector3 line = end - start;
            return Cast(start, line.normalized, out hitInfo, line.magnitude, layerMask);
        }

        private static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            if (direction.sqrMagnitude == 0f)
            {
                return false;
            }
            float nearest = maxDistance;
            bool found = false;
            foreach (Collider collider in EngineLoop.ActiveColliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                // Only the axis-aligned bounds are tested, so a rotated box or any other shape is
                // hit wherever its bounds lie; Unity tests the collider's own shape.
                Bounds box = collider.bounds;
                if (box.Contains(origin))
                {
                    continue;
                }
                if (Enter(box, origin, direction, out float distance, out Vector3 normal) && distance <= nearest)
                {
                    nearest = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = collider, distance = distance, point = origin + direction * distance, normal = normal };
                }
            }
            return found;
        }

        // Slab test: the distance at which the ray enters the box.
        private static bool Enter(Bounds box, Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 low = box.min;
            Vector3 high = box.max;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < low[axis] || origin[axis] > high[axis])
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (low[axis] - origin[axis]) / direction[axis];
                float t2 = (high[axis] - origin[axis]) / direction[axis];
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }
                if (t1 > near)
                {
                    near = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                far = Math.Min(far, t2);
            }
            distance = near;
            return near <= far && near >= 0f;
        }
    }
}
