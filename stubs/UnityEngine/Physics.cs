// Stand-in for Unity's physics (not Unity's code): every collider is a box (a BoxCollider's
// size, else the transform's world scale); a raycast hits the nearest enabled collider on a layer
// in the mask. Rigidbodies hold velocity and mass; they move only when a motor moves them.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual Vector3 Center => Vector3.zero;
        internal virtual Vector3 Size => Vector3.one;

        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p) - Center, h = Size / 2;
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return transform.TransformPoint(l + Center);
        }

        /// <summary>Slab test in the box's own space; the ray parameter is the same in world space.</summary>
        internal bool Raycast(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
        {
            Vector3 o = transform.InverseTransformPoint(origin) - Center;
            Vector3 d = transform.InverseTransformPoint(origin + dir) - Center - o;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float h = (i == 0 ? Size.x : i == 1 ? Size.y : Size.z) / 2;
                if (Math.Abs(di) < 1e-8f)
                {
                    if (Math.Abs(oi) > h) { distance = 0; normal = default; return false; }
                    continue;
                }
                float t1 = (-h - oi) / di, t2 = (h - oi) / di;
                if (Math.Min(t1, t2) > near) { near = Math.Min(t1, t2); axis = i; sign = di > 0 ? -1 : 1; }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray that starts inside a box hits it here at distance 0, while Unity's raycasts do
            // not detect a collider that contains the ray's origin.
            distance = Math.Max(near, 0);
            var local = new Vector3(axis == 0 ? sign : 0, axis == 1 ? sign : 0, axis == 2 ? sign : 0);
            normal = (transform.rotation * local).normalized;
            return near <= far && far >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 Center => center;
        internal override Vector3 Size => size;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        /// <summary>
        /// This moves the transform at once, while Unity applies MovePosition during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public static class Physics
    {
        static readonly int[] ignored = new int[32];
        /// <summary>
        /// This only ever marks the pair as ignored, while Unity's version takes a third argument
        /// that can clear it again.
        /// </summary>
        public static void IgnoreLayerCollision(int a, int b)
        {
            ignored[a] |= 1 << b;
            ignored[b] |= 1 << a;
        }
        public static bool GetIgnoreLayerCollision(int a, int b) => (ignored[a] & (1 << b)) != 0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var dir = direction.normalized;
            float best = maxDistance;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(origin, dir, out float d, out Vector3 n) && d <= best)
                {
                    best = d;
                    hit = new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c };
                }
            }
            return hit.collider != null;
        }
    }
}
