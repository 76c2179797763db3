// Stand-in for the Unity engine's physics (UnityEngine): colliders are spheres at their transform's position (radius from
// SphereCollider.radius, CapsuleCollider, BoxCollider size, MeshCollider mesh bounds); overlap, ray, sphere, capsule and box
// casts test those spheres and a flat ground (layer "terrain") at height 0; Rigidbody integrates its velocity each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// Always gives the transform of the collider that was hit, even when a Rigidbody sits on a
        /// parent object; Unity gives the Rigidbody's transform in that case.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public partial class Collider : Component
    {
        private bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        /// <summary>Centre of the sphere in world space.</summary>
        public Vector3 SphereCenter => transform.TransformPoint(LocalCenter);

        /// <summary>Radius of the sphere in world space.</summary>
        public float SphereRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return LocalRadius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual float LocalRadius => 0.5f;

        /// <summary>
        /// A cube around the collider's sphere, whatever the collider's shape; in Unity, bounds
        /// enclose the real box, capsule or mesh.
        /// </summary>
        public Bounds bounds => new Bounds(SphereCenter, Vector3.one * (SphereRadius * 2f));

        /// <summary>The point of the sphere nearest to position (position itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = SphereCenter;
            Vector3 d = position - c;
            float r = SphereRadius;
            return d.magnitude <= r ? position : c + d.normalized * r;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        internal override void StandInAwake() => Physics.Register(this);
        internal override void StandInDestroyed() => Physics.Unregister(this);
    }

    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        internal override Vector3 LocalCenter => center;
        internal override float LocalRadius => radius;
    }

    public partial class CapsuleCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// The capsule becomes one sphere whose radius is the larger of radius and half the height,
        /// whatever its direction; Unity keeps the capsule shape. With the defaults 0.5 and 2, the
        /// sphere's radius is 1.
        /// </summary>
        internal override float LocalRadius => Math.Max(radius, height * 0.5f);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// A box becomes a sphere of half its largest side, so a unit cube gives 0.5 and its
        /// corners lie outside the sphere; Unity tests the box itself.
        /// </summary>
        internal override float LocalRadius => Math.Max(size.x, Math.Max(size.y, size.z)) * 0.5f;
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
        /// <summary>
        /// A mesh becomes a sphere about its bounds centre, with its largest bounds extent as
        /// radius, and convex is ignored; Unity tests the mesh shape.
        /// </summary>
        internal override float LocalRadius => sharedMesh != null ? Math.Max(sharedMesh.bounds.extents.x, Math.Max(sharedMesh.bounds.extents.y, sharedMesh.bounds.extents.z)) : 0.5f;
    }

    /// <summary>The flat ground at height 0 (layer "terrain"); hits on it report this collider.</summary>
    public sealed class GroundCollider : Collider
    {
        internal override float LocalRadius => 0f;
        internal override void StandInAwake() { }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float drag { get => linearDamping; set => linearDamping = value; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

        /// <summary>
        /// Changes linearVelocity at once, while Unity applies the force during the next physics
        /// step. For example, Force 10 on mass 2 with a fixedDeltaTime of 0.02 adds 10 * 0.02 / 2 =
        /// 0.1 here immediately.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: linearVelocity += force * (dt / Math.Max(mass, 1E-06f)); break;
                case ForceMode.Acceleration: linearVelocity += force * dt; break;
                case ForceMode.Impulse: linearVelocity += force / Math.Max(mass, 1E-06f); break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
            }
        }

        /// <summary>
        /// Sets the transform at once; Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
        /// <summary>
        /// Does nothing, since no body sleeps in this stub; Unity wakes a sleeping body.
        /// </summary>
        public void WakeUp() { }

        internal override void StandInAwake() => Physics.Register(this);
        internal override void StandInDestroyed() => Physics.Unregister(this);

        /// <summary>One fixed step: gravity, damping, then the move; the ground at 0 stops a fall.</summary>
        internal void Integrate(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            Vector3 v = linearVelocity;
            if (useGravity) v += Physics.gravity * dt;
            if (linearDamping > 0f) v *= 1f / (1f + linearDamping * dt);
            Vector3 p = transform.position + v * dt;
            // The ground stops only a body that starts the step at or above 0 (with a tolerance of
            // 1E-4); a body already below 0 keeps falling.
            if (p.y < 0f && transform.position.y >= -1E-04f)
            {
                p.y = 0f;
                if (v.y < 0f) v.y = 0f;
            }
            linearVelocity = v;
            if (v.sqrMagnitude > 0f) transform.position = p;
        }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        private static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        private static GroundCollider s_Ground;

        internal static void Register(Collider c) { if (!s_Colliders.Contains(c)) s_Colliders.Add(c); }
        internal static void Unregister(Collider c) => s_Colliders.Remove(c);
        internal static void Register(Rigidbody b) { if (!s_Bodies.Contains(b)) s_Bodies.Add(b); }
        internal static void Unregister(Rigidbody b) => s_Bodies.Remove(b);

        /// <summary>The ground's object (layer "terrain", at the origin).</summary>
        public static GameObject Ground
        {
            get
            {
                if (s_Ground == null)
                {
                    GameObject go = new GameObject("Ground");
                    go.layer = LayerMask.NameToLayer("terrain");
                    s_Ground = go.AddComponent<GroundCollider>();
                }
                return s_Ground.gameObject;
            }
        }

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody b in s_Bodies.ToArray())
            {
                if (Object.IsAlive(b)) b.Integrate(dt);
            }
        }

        private static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (!Object.IsAlive(c) || !c.enabled || c is GroundCollider || !c.gameObject.activeInHierarchy) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        private static bool GroundIn(int layerMask) => (layerMask & (1 << LayerMask.NameToLayer("terrain"))) != 0;

        private static List<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in s_Colliders.ToArray())
            {
                if (Accepts(c, layerMask, q)) result.Add(c);
            }
            return result;
        }

        // ------------------------------------------------------------ overlaps

        /// <summary>Colliders whose sphere reaches within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
            {
                if (Vector3.Distance(c.SphereCenter, position) <= radius + c.SphereRadius) result.Add(c);
            }
            return result.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        /// <summary>Colliders whose sphere touches the oriented box.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            Quaternion inverse = Quaternion.Inverse(orientation);
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
            {
                Vector3 local = inverse * (c.SphereCenter - center);
                Vector3 nearest = new Vector3(Mathf.Clamp(local.x, -halfExtents.x, halfExtents.x), Mathf.Clamp(local.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(local.z, -halfExtents.z, halfExtents.z));
                if (Vector3.Distance(local, nearest) <= c.SphereRadius) result.Add(c);
            }
            return result.ToArray();
        }

        /// <summary>Colliders whose sphere comes within radius of the segment point0-point1.</summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
            {
                Vector3 center = c.SphereCenter;
                if (Vector3.Distance(center, NearestOnSegment(point0, point1, center)) <= radius + c.SphereRadius) result.Add(c);
            }
            return result.ToArray();
        }

        private static Vector3 NearestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1E-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        // ------------------------------------------------------------ casts

        /// <summary>All hits of a sphere of castRadius moving from origin along direction (0 radius = a ray), nearest first.
        /// Colliders that already hold the origin are not hit, as in Unity; the *CastAll sweeps (startOverlaps) report them at distance 0.</summary>
        private static List<RaycastHit> Cast(Vector3 origin, float castRadius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool startOverlaps = false)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            foreach (Collider c in Live(layerMask, q))
            {
                Vector3 center = c.SphereCenter;
                float r = c.SphereRadius + castRadius;
                Vector3 m = origin - center;
                float cc = Vector3.Dot(m, m) - r * r;
                if (cc <= 0f)
                {
                    if (startOverlaps) hits.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c });
                    continue;
                }
                float bb = Vector3.Dot(m, dir);
                float disc = bb * bb - cc;
                if (bb > 0f || disc < 0f) continue;
                float t = -bb - (float)Math.Sqrt(disc);
                if (t < 0f || t > maxDistance) continue;
                Vector3 castCenter = origin + dir * t;
                Vector3 normal = (castCenter - center).normalized;
                hits.Add(new RaycastHit { point = center + normal * c.SphereRadius, normal = normal, distance = t, collider = c });
            }
            // The ground is hit only by a downward cast whose sphere starts wholly above 0; a
            // horizontal or upward cast, or one starting lower, never reaches it, and Accepts
            // keeps the ground out of every overlap.
            if (GroundIn(layerMask) && dir.y < -1E-06f && origin.y - castRadius > 0f)
            {
                float t = (origin.y - castRadius) / -dir.y;
                if (t <= maxDistance)
                {
                    Vector3 at = origin + dir * t;
                    hits.Add(new RaycastHit { point = new Vector3(at.x, 0f, at.z), normal = Vector3.up, distance = t, collider = Ground.GetComponent<GroundCollider>() });
                }
            }
            // Hits are sorted nearest first; Unity does not promise any order for RaycastAll or
            // the other *All casts.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>A capsule sweep, done as sphere sweeps from both ends and the middle; the nearest hit of each collider counts.</summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Dictionary<Collider, RaycastHit> nearest = new Dictionary<Collider, RaycastHit>();
            foreach (Vector3 origin in new[] { point1, (point1 + point2) * 0.5f, point2 })
            {
                foreach (RaycastHit hit in Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true))
                {
                    if (!nearest.TryGetValue(hit.collider, out RaycastHit known) || hit.distance < known.distance) nearest[hit.collider] = hit;
                }
            }
            List<RaycastHit> result = new List<RaycastHit>(nearest.Values);
            result.Sort((a, b) => a.distance.CompareTo(b.distance));
            return result.ToArray();
        }

        /// <summary>A box sweep: the box (half extents, turned by orientation) moves from center along direction and hits the nearest
        /// sphere it meets (stepping each sphere's gap off: the gap shrinks no faster than the box moves) or the ground (its lowest point).
        /// Colliders the box already touches at the start are not hit, as in Unity.</summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized, localDir = Quaternion.Inverse(orientation) * dir;
            float best = maxDistance;
            foreach (Collider c in Live(layerMask, queryTriggerInteraction))
            {
                Vector3 local = Quaternion.Inverse(orientation) * (c.SphereCenter - center);
                float t = 0f, gap = BoxGap(local, halfExtents, out Vector3 nearest) - c.SphereRadius;
                if (gap <= 0f || dir == Vector3.zero) continue;
                for (int i = 0; i < 200 && gap > 1E-04f && t <= best; i++) gap = BoxGap(local - localDir * (t += gap), halfExtents, out nearest) - c.SphereRadius;
                if (gap > 1E-04f || t > best) continue;
                Vector3 point = center + dir * t + orientation * nearest;
                hitInfo = new RaycastHit { point = point, normal = (point - c.SphereCenter).normalized, distance = best = t, collider = c };
            }
            float lowest = center.y - Math.Abs((orientation * new Vector3(halfExtents.x, 0f, 0f)).y) - Math.Abs((orientation * new Vector3(0f, halfExtents.y, 0f)).y) - Math.Abs((orientation * new Vector3(0f, 0f, halfExtents.z)).y);
            if (GroundIn(layerMask) && dir.y < -1E-06f && lowest > 0f && lowest / -dir.y <= best)
            {
                Vector3 at = center + dir * (lowest / -dir.y);
                hitInfo = new RaycastHit { point = new Vector3(at.x, 0f, at.z), normal = Vector3.up, distance = lowest / -dir.y, collider = Ground.GetComponent<GroundCollider>() };
            }
            return hitInfo.collider != null;
        }

        /// <summary>How far p lies outside the box of half extents h about the origin; nearest is the box's point nearest to p.</summary>
        private static float BoxGap(Vector3 p, Vector3 h, out Vector3 nearest)
        {
            nearest = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
            return Vector3.Distance(p, nearest);
        }
    }
}
