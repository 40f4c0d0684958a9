// Stand-in for UnityEngine's physics queries (BoxCollider, Physics.Raycast, RaycastAll,
// OverlapSphere), written from the project's own calls: axis-aligned boxes on layers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal bool registered;
        /// <summary>
        /// This stub gives a zero-size box at the transform's position, whereas Unity gives the
        /// world bounds of the collider's actual shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        /// <summary>World-space box; the rotation is left out, the scale is applied.</summary>
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var world = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z));
                return new Bounds(transform.TransformPoint(center), world);
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        static IEnumerable<BoxCollider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            foreach (var c in Engine.colliders)
            {
                if (c.destroyed || !c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal is treated like Collide here, so triggers are always hit; Unity
                // decides UseGlobal by Physics.queriesHitTriggers, which defaults to true but can
                // be turned off.
                if (c.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                if (!c.gameObject.activeInHierarchy) continue;
                yield return c;
            }
        }

        /// <summary>Slab test; a ray that starts inside a box does not hit it, as in Unity.</summary>
        static bool Intersect(Ray ray, Bounds b, float maxDistance, out float distance)
        {
            distance = 0;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            if (!Slab(ray.origin.x, ray.direction.x, lo.x, hi.x, ref tmin, ref tmax)
                || !Slab(ray.origin.y, ray.direction.y, lo.y, hi.y, ref tmin, ref tmax)
                || !Slab(ray.origin.z, ray.direction.z, lo.z, hi.z, ref tmin, ref tmax)) return false;
            if (tmin < 0 || tmin > maxDistance) return false;
            distance = tmin;
            return true;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float tmin, ref float tmax)
        {
            if (Mathf.Abs(d) < 1e-8f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; }
            tmin = Mathf.Max(tmin, t1);
            tmax = Mathf.Min(tmax, t2);
            return tmin <= tmax;
        }

        static List<RaycastHit> Hits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, query))
                if (Intersect(ray, c.bounds, maxDistance, out var dist))
                    hits.Add(new RaycastHit { collider = c, distance = dist, point = ray.GetPoint(dist) });
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
            => Hits(origin, direction, maxDistance, layerMask, query).Count > 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, query);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Hits(origin, direction, maxDistance, layerMask, query);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
            => Hits(origin, direction, maxDistance, layerMask, query).ToArray();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var c in Candidates(layerMask, query))
            {
                var b = c.bounds;
                var closest = new Vector3(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y), Mathf.Clamp(position.z, b.min.z, b.max.z));
                if ((closest - position).sqrMagnitude <= radius * radius) result.Add(c);
            }
            return result.ToArray();
        }
    }
}
