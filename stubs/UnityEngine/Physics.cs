// Stand-in for Unity's 3D physics queries: colliders with box shapes, and Physics.Raycast
// against the enabled box colliders of active objects, in world space and by layer.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        /// <summary>Distance along the ray to where it enters this collider, or -1 when it misses.</summary>
        internal virtual float Intersect(Ray _ray)
        {
            return -1f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override float Intersect(Ray _ray)
        {
            // The box is axis-aligned in the collider's local space; the ray is brought there.
            Vector3 origin = transform.InverseTransformPoint(_ray.origin);
            Vector3 direction = transform.InverseTransformPoint(_ray.origin + _ray.direction) - origin;
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = direction[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            // A ray that starts inside the box does not hit it, as in Unity.
            return enter >= 0f && enter <= exit ? enter : -1f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray _ray, out RaycastHit _hit)
        {
            return Raycast(_ray, out _hit, Mathf.Infinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance)
        {
            return Raycast(_ray, out _hit, _maxDistance, DefaultRaycastLayers);
        }

        /// <summary>Finds the nearest enabled collider of an active object on a layer in the mask.</summary>
        public static bool Raycast(Ray _ray, out RaycastHit _hit, float _maxDistance, int _layerMask)
        {
            _hit = new RaycastHit();
            float nearest = _maxDistance;
            bool found = false;
            foreach (Object o in Engine.FindActive(typeof(Collider)))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (_layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance = c.Intersect(_ray);
                if (distance >= 0f && distance <= nearest)
                {
                    nearest = distance;
                    found = true;
                    _hit = new RaycastHit { point = _ray.GetPoint(distance), distance = distance, collider = c };
                }
            }
            return found;
        }
    }
}
