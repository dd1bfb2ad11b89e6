// Stand-in for Unity's 2D physics queries: box colliders in world space (turned and scaled with their
// transform), overlap tests between them, and ray and circle casts against the layers of a mask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal virtual Vector2[] Corners() { return new Vector2[0]; }

        public Bounds bounds
        {
            get
            {
                Vector2[] c = Corners();
                if (c.Length == 0) return new Bounds(transform.position, Vector3.zero);
                float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
                foreach (Vector2 p in c)
                {
                    minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                    minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
                }
                return new Bounds(new Vector3((minX + maxX) / 2, (minY + maxY) / 2, transform.position.z), new Vector3(maxX - minX, maxY - minY, 0));
            }
        }

        internal bool Live { get { return enabled && !m_destroyed && gameObject.activeInHierarchy; } }

        /// <summary>True when the two colliders overlap (separating-axis test on their world boxes).</summary>
        public bool IsTouching(Collider2D collider)
        {
            // This tests the boxes where they are at the moment of the call, and boxes whose edges
            // only meet count as apart. Unity answers from the contacts of its last physics step.
            if (collider == null || !Live || !collider.Live) return false;
            Vector2[] a = Corners(), b = collider.Corners();
            return !Separated(a, b) && !Separated(b, a);
        }

        static bool Separated(Vector2[] a, Vector2[] b)
        {
            for (int i = 0; i < a.Length; i++)
            {
                Vector2 edge = a[(i + 1) % a.Length] - a[i];
                Vector2 axis = new Vector2(-edge.y, edge.x);
                if (axis.magnitude < 1e-6f) continue;
                float aMin = float.MaxValue, aMax = float.MinValue, bMin = float.MaxValue, bMax = float.MinValue;
                foreach (Vector2 p in a) { float d = Vector2.Dot(p, axis); aMin = Math.Min(aMin, d); aMax = Math.Max(aMax, d); }
                foreach (Vector2 p in b) { float d = Vector2.Dot(p, axis); bMin = Math.Min(bMin, d); bMax = Math.Max(bMax, d); }
                if (aMax <= bMin || bMax <= aMin) return true;
            }
            return false;
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!Live) return false;
            return DistanceTo(point) <= 0;
        }

        /// <summary>Distance from a point to the box (0 inside).</summary>
        internal float DistanceTo(Vector2 point)
        {
            Vector2[] c = Corners();
            if (c.Length < 4) return float.MaxValue;
            Vector2 ex = c[1] - c[0], ey = c[3] - c[0];
            float lx = ex.magnitude, ly = ey.magnitude;
            if (lx < 1e-6f || ly < 1e-6f) return float.MaxValue;
            Vector2 d = point - c[0];
            float u = Vector2.Dot(d, ex) / lx, v = Vector2.Dot(d, ey) / ly;
            float du = u < 0 ? -u : (u > lx ? u - lx : 0);
            float dv = v < 0 ? -v : (v > ly ? v - ly : 0);
            return (float)Math.Sqrt(du * du + dv * dv);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override Vector2[] Corners()
        {
            Transform t = transform;
            Vector2 h = size / 2;
            Vector2 o = offset;
            return new Vector2[]
            {
                t.TransformPoint(new Vector3(o.x - h.x, o.y - h.y)),
                t.TransformPoint(new Vector3(o.x + h.x, o.y - h.y)),
                t.TransformPoint(new Vector3(o.x + h.x, o.y + h.y)),
                t.TransformPoint(new Vector3(o.x - h.x, o.y + h.y)),
            };
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }

    public static class Physics2D
    {
        /// <summary>Colliders on the mask's layers that the ray meets, nearest first; among equals, the one drawn
        /// last (later in the hierarchy) first.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            return CircleCastAll(origin, 0, direction, distance, layerMask);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            List<(RaycastHit2D hit, int order)> hits = new List<(RaycastHit2D, int)>();
            Vector2 dir = direction.normalized;
            float step = Math.Max(0.5f, radius / 2);
            int order = 0;
            foreach (GameObject go in Engine.AllObjects(true))
            {
                order++;
                if ((layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider2D c in go.GetComponents<Collider2D>())
                {
                    if (!c.Live) continue;
                    // The cast takes sample points along the path every step (half the radius, but
                    // at least 0.5) and reports the first sample that falls within radius of the
                    // box. A box thinner than the gap between samples can be missed. The distance
                    // is that sample's offset, not the exact contact: with distance 1.2 and step
                    // 0.5, the samples are 0, 0.5, 1.0 and 1.2. Unity casts continuously and gives
                    // the exact distance.
                    for (float s = 0; s <= distance + 1e-4f; s += step)
                    {
                        if (c.DistanceTo(origin + dir * s) <= radius)
                        {
                            hits.Add((new RaycastHit2D { collider = c, distance = s }, order));
                            break;
                        }
                        if (s >= distance) break;
                        if (s + step > distance) s = distance - step;
                    }
                }
            }
            hits.Sort((x, y) => x.hit.distance != y.hit.distance ? x.hit.distance.CompareTo(y.hit.distance) : y.order.CompareTo(x.order));
            return hits.ConvertAll(h => h.hit).ToArray();
        }
    }
}
