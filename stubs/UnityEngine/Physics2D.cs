// Stand-in for the Unity engine's physics (2D, and the few 3D calls): plain. Bodies integrate velocity, gravity and
// forces; colliders give axis-aligned bounds (an edge collider is its line, a solid one ground to stand on); overlapping
// pairs raise trigger and collision messages each fixed step, and a dynamic body stops against a solid one; a wheel
// joint's motor rolls its body. No rotation of shapes, friction or bounce.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics2D.Step runs once per fixed step. It integrates every Rigidbody2D, snaps wheel joints
    /// to their anchors and drives their bodies, and pushes dynamic colliders out of solid ones
    /// along the shallower axis. It then compares this step's overlapping pairs with the last
    /// step's set to send Enter, Stay and Exit messages to enabled MonoBehaviours. The queries test
    /// the live colliders' axis-aligned boxes. Physics.Step pairs 3D colliders in the same way but
    /// moves nothing.
    /// </summary>
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    public enum CollisionDetectionMode2D { Discrete, Continuous }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum SimulationMode2D { FixedUpdate, Update, Script }

    public sealed class Rigidbody2D : Component
    {
        Vector2 force; float torque;
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public bool simulated { get; set; } = true;
        public RigidbodyConstraints2D constraints { get; set; }
        public bool freezeRotation { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        public bool useFullKinematicContacts { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public float rotation { get => transform.eulerAngles.z; set => transform.rotation = Quaternion.Euler(0, 0, value); }
        public bool IsSleeping() => sleeping;
        bool sleeping;
        /// <summary>
        /// Bodies never fall asleep on their own here, and only AddForce or WakeUp wakes them,
        /// while Unity sleeps resting bodies and wakes them on contact.
        /// </summary>
        public void Sleep() { sleeping = true; }
        public void WakeUp() { sleeping = false; }
        public void AddForce(Vector2 f) => AddForce(f, ForceMode2D.Force);
        public void AddForce(Vector2 f, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            sleeping = false;
            if (mode == ForceMode2D.Impulse) linearVelocity += f / mass; else force += f;
        }
        public void AddTorque(float t) => AddTorque(t, ForceMode2D.Force);
        /// <summary>
        /// Torque is divided by mass here, both for impulses and in Integrate, while Unity divides
        /// it by the body's rotational inertia.
        /// </summary>
        public void AddTorque(float t, ForceMode2D mode) { if (bodyType != RigidbodyType2D.Dynamic) return; if (mode == ForceMode2D.Impulse) angularVelocity += t / mass * Mathf.Rad2Deg; else torque += t; }
        /// <summary>
        /// The body jumps to p at once here, while Unity moves it there during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        public void MoveRotation(float angle) => rotation = angle;

        internal void Integrate(float dt)
        {
            if (!simulated || bodyType == RigidbodyType2D.Static || sleeping || !gameObject.activeInHierarchy) { force = Vector2.zero; torque = 0f; return; }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                linearVelocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
                angularVelocity += torque / mass * Mathf.Rad2Deg * dt;
                linearVelocity *= 1f / (1f + dt * linearDamping);
                angularVelocity *= 1f / (1f + dt * angularDamping);
            }
            var v = linearVelocity;
            if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            linearVelocity = v;
            transform.position += (Vector3)(v * dt);
            if (!freezeRotation && angularVelocity != 0f) transform.Rotate(0f, 0f, angularVelocity * dt);
            force = Vector2.zero; torque = 0f;
        }
    }

    public class PhysicsMaterial2D : Object
    {
        public PhysicsMaterial2D() { }
        public PhysicsMaterial2D(string name) { this.name = name; }
        public float friction { get; set; } = 0.4f;
        public float bounciness { get; set; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public bool usedByEffector { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal Vector2 Center => transform.TransformPoint(offset);
        internal virtual Vector2 HalfSize => Vector2.zero;
        public Bounds bounds => new Bounds(Center, (Vector3)(HalfSize * 2f));
        /// <summary>
        /// An edge collider also uses this test on its padded bounds, so points off a diagonal line
        /// count as inside, while Unity tests the line itself.
        /// </summary>
        public virtual bool OverlapPoint(Vector2 p) { var b = bounds; return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y; }
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy && gameObject.sceneHandle != Runtime.PrefabScene;
        /// <summary>
        /// This tests the shapes as they are now and ignores IgnoreCollision and enabled state,
        /// while Unity reports the contacts of the last simulation step.
        /// </summary>
        public bool IsTouching(Collider2D other) => Physics2D.Overlaps(this, other);
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        /// <summary>
        /// edgeRadius is stored but does not grow the box, as it does in Unity.
        /// </summary>
        public float edgeRadius { get; set; }
        /// <summary>
        /// The box stays axis-aligned whatever the rotation, while Unity turns the shape with its
        /// transform.
        /// </summary>
        internal override Vector2 HalfSize { get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f; } }
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        internal override Vector2 HalfSize => new Vector2(WorldRadius, WorldRadius);
        public override bool OverlapPoint(Vector2 p) => (p - Center).sqrMagnitude <= WorldRadius * WorldRadius;
    }
    public class EdgeCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        public int pointCount => points.Length;
        internal override Vector2 HalfSize
        {
            get
            {
                if (points.Length == 0) return Vector2.zero;
                var ws = points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
                var mn = ws.Aggregate(Vector2.Min); var mx = ws.Aggregate(Vector2.Max);
                return (mx - mn) * 0.5f + new Vector2(0.01f, 0.01f);
            }
        }
        internal Vector2[] WorldPoints => points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
        /// <summary>The highest point of the line at world x (the ground under x), or null past its ends.</summary>
        internal float? SurfaceAt(float x)
        {
            float? best = null; var w = WorldPoints;
            for (int i = 0; i + 1 < w.Length; i++)
            {
                Vector2 a = w[i], b = w[i + 1];
                if (x < Mathf.Min(a.x, b.x) || x > Mathf.Max(a.x, b.x)) continue;
                float y = a.x == b.x ? Mathf.Max(a.y, b.y) : Mathf.Lerp(a.y, b.y, (x - a.x) / (b.x - a.x));
                if (best == null || y > best) best = y;
            }
            return best;
        }
        internal Vector2 EdgeCenter
        {
            get
            {
                var ws = points.Select(p => (Vector2)transform.TransformPoint(p + offset)).ToArray();
                return (ws.Aggregate(Vector2.Min) + ws.Aggregate(Vector2.Max)) * 0.5f;
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
    }
    public class Collision2D
    {
        internal ContactPoint2D[] contactList;
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Rigidbody2D otherRigidbody => otherCollider != null ? otherCollider.attachedRigidbody : null;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts => contactList;
        public int contactCount => contactList.Length;
        public ContactPoint2D GetContact(int index) => contactList[index];
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
    public class Joint2D : Behaviour { public Rigidbody2D connectedBody { get; set; } }
    public class AnchoredJoint2D : Joint2D { public Vector2 anchor { get; set; } public Vector2 connectedAnchor { get; set; } }
    /// <summary>Plain: the joint holds its object at its anchor on the connected body; with the motor on and its (solid) circle
    /// on the ground, the connected body rolls at the wheel's rim speed, no slip (negative speed rolls to +x).</summary>
    public sealed class WheelJoint2D : AnchoredJoint2D
    {
        public JointMotor2D motor { get; set; }
        public bool useMotor { get; set; }
        public float jointSpeed => useMotor ? motor.motorSpeed : 0f;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static int velocityIterations { get; set; } = 8;
        public static int positionIterations { get; set; } = 3;
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static SimulationMode2D simulationMode { get; set; }
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        static readonly HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D a, Collider2D b)> touching = new HashSet<(Collider2D, Collider2D)>();
        public static void IgnoreCollision(Collider2D a, Collider2D b) => IgnoreCollision(a, b, true);
        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore) { if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); } }

        static List<Collider2D> All(int mask = AllLayers) => Object.FindObjectsOfType<Collider2D>().Where(c => c.Live && ((1 << c.gameObject.layer) & mask) != 0).ToList();

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a is EdgeCollider2D ea && !(b is EdgeCollider2D)) return Meets(ea, b, 0f);
            if (b is EdgeCollider2D eb && !(a is EdgeCollider2D)) return Meets(eb, a, 0f);
            if (a is CircleCollider2D ca && b is CircleCollider2D cb) { float r = ca.WorldRadius + cb.WorldRadius; return (ca.Center - cb.Center).sqrMagnitude < r * r; }
            if (a is CircleCollider2D c1) return CircleBox(c1, b);
            if (b is CircleCollider2D c2) return CircleBox(c2, a);
            Vector2 pa = CenterOf(a), pb = CenterOf(b), ha = a.HalfSize, hb = b.HalfSize;
            return Mathf.Abs(pa.x - pb.x) < ha.x + hb.x && Mathf.Abs(pa.y - pb.y) < ha.y + hb.y;
        }
        static Vector2 CenterOf(Collider2D c) => c is EdgeCollider2D e ? e.EdgeCenter : c.Center;
        /// <summary>An edge collider is its line: another shape meets it where a segment comes within the shape (grown by pad).</summary>
        static bool Meets(EdgeCollider2D e, Collider2D c, float pad)
        {
            var w = e.WorldPoints; Vector2 p = c.Center, h = c.HalfSize + new Vector2(pad, pad);
            for (int i = 0; i + 1 < w.Length; i++)
                if (c is CircleCollider2D cc ? DistanceToSegment(p, w[i], w[i + 1]) < cc.WorldRadius + pad : SegmentInBox(w[i], w[i + 1], p - h, p + h)) return true;
            return false;
        }
        static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a; float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return (p - (a + ab * t)).magnitude;
        }
        static bool SegmentInBox(Vector2 a, Vector2 b, Vector2 min, Vector2 max)
        {
            float t0 = 0f, t1 = 1f; var d = b - a;
            for (int ax = 0; ax < 2; ax++)
            {
                if (Mathf.Abs(d[ax]) < 1e-8f) { if (a[ax] < min[ax] || a[ax] > max[ax]) return false; continue; }
                float u = (min[ax] - a[ax]) / d[ax], v = (max[ax] - a[ax]) / d[ax];
                t0 = Mathf.Max(t0, Mathf.Min(u, v)); t1 = Mathf.Min(t1, Mathf.Max(u, v));
                if (t0 > t1) return false;
            }
            return true;
        }
        /// <summary>Below a solid edge's line at its centre's x: the ground pushes it up (a body that sank in one step too).</summary>
        static bool Sunk(Collider2D a, Collider2D b) => b is EdgeCollider2D e && e.SurfaceAt(a.Center.x) is float s && a.Center.y - a.HalfSize.y < s;
        static bool CircleBox(CircleCollider2D c, Collider2D box)
        {
            Vector2 bc = CenterOf(box), h = box.HalfSize, p = c.Center;
            var q = new Vector2(Mathf.Clamp(p.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(p.y, bc.y - h.y, bc.y + h.y));
            return (p - q).sqrMagnitude < c.WorldRadius * c.WorldRadius;
        }

        /// <summary>One fixed step: move the bodies, stop dynamic ones against solid colliders, raise the contact messages.</summary>
        internal static void Step(float dt)
        {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>()) rb.Integrate(dt);
            // Every layer collides with every other here, because the layer collision matrix that
            // Unity applies is not consulted.
            var cols = All();
            foreach (var j in Object.FindObjectsOfType<WheelJoint2D>().Where(j => j.enabled && j.connectedBody != null && j.connectedBody.simulated))
            {
                var body = j.connectedBody;
                j.transform.position += (Vector3)((Vector2)body.transform.TransformPoint(j.connectedAnchor) - (Vector2)j.transform.TransformPoint(j.anchor));
                var wheel = j.GetComponents<CircleCollider2D>().FirstOrDefault(c => !c.isTrigger && c.Live);
                if (j.useMotor && j.motor.maxMotorTorque > 0f && wheel != null && cols.Any(b => !b.isTrigger && b.attachedRigidbody != body && Touching(wheel, b)))
                    body.linearVelocity = new Vector2(-j.motor.motorSpeed * Mathf.Deg2Rad * wheel.WorldRadius, body.linearVelocity.y);
            }
            // push dynamic bodies out of solid colliders
            foreach (var a in cols.Where(c => !c.isTrigger && c.attachedRigidbody is Rigidbody2D r && r.bodyType == RigidbodyType2D.Dynamic && r.simulated))
                foreach (var b in cols)
                {
                    if (b == a || b.isTrigger || b.attachedRigidbody == a.attachedRigidbody || ignored.Contains((a, b)) || !Overlaps(a, b) && !Sunk(a, b)) continue;
                    Separate(a, b);
                }
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    var ra = a.attachedRigidbody; var rbb = b.attachedRigidbody;
                    if (ra == null && rbb == null || ra != null && ra == rbb || ignored.Contains((a, b))) continue;
                    if ((ra == null || !ra.simulated) && (rbb == null || !rbb.simulated)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(ra) && !Dynamic(rbb) && !(ra != null && ra.useFullKinematicContacts) && !(rbb != null && rbb.useFullKinematicContacts)) continue;
                    if (Overlaps(a, b) || !trigger && Touching(a, b)) now.Add((a, b));
                }
            foreach (var p in now) Raise(p.Item1, p.Item2, touching.Contains(p) ? "Stay" : "Enter");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList()) if (p.a != null && p.b != null) Raise(p.a, p.b, "Exit");
            touching = now;
        }
        static bool Dynamic(Rigidbody2D r) => r != null && r.bodyType == RigidbodyType2D.Dynamic;
        static bool Touching(Collider2D a, Collider2D b)
        {
            if (a is EdgeCollider2D ea && !(b is EdgeCollider2D)) return Meets(ea, b, 0.02f);
            if (b is EdgeCollider2D eb && !(a is EdgeCollider2D)) return Meets(eb, a, 0.02f);
            Vector2 pa = CenterOf(a), pb = CenterOf(b), ha = a.HalfSize + new Vector2(0.02f, 0.02f), hb = b.HalfSize;
            return Mathf.Abs(pa.x - pb.x) < ha.x + hb.x && Mathf.Abs(pa.y - pb.y) < ha.y + hb.y;
        }
        static void Separate(Collider2D a, Collider2D b)
        {
            var rb = a.attachedRigidbody;
            Vector2 pa = CenterOf(a), pb = CenterOf(b), ha = a.HalfSize, hb = b.HalfSize;
            if (b is EdgeCollider2D e)
            {
                // up onto the line at the centre's x; a shape that only crosses the line beside its centre stays
                float lift = (e.SurfaceAt(pa.x) ?? float.MinValue) - (pa.y - ha.y);
                if (lift <= 0f) return;
                rb.transform.position += new Vector3(0f, lift);
                if (rb.linearVelocity.y < 0f) rb.linearVelocity = new Vector2(rb.linearVelocity.x, -rb.linearVelocity.y * Bounce(a, b));
                return;
            }
            float ox = ha.x + hb.x - Mathf.Abs(pa.x - pb.x), oy = ha.y + hb.y - Mathf.Abs(pa.y - pb.y);
            Vector2 d = ox < oy ? new Vector2(pa.x < pb.x ? -ox : ox, 0f) : new Vector2(0f, pa.y < pb.y ? -oy : oy);
            // two dynamic bodies share the push and both stop closing in, so a stack rests on the ground
            var other = Dynamic(b.attachedRigidbody) && b.attachedRigidbody.simulated ? b.attachedRigidbody : null;
            if (other != null) { d *= 0.5f; Push(other, b, a, -d); }
            Push(rb, a, b, d);
        }
        static void Push(Rigidbody2D rb, Collider2D a, Collider2D b, Vector2 d)
        {
            rb.transform.position += (Vector3)d;
            var v = rb.linearVelocity;
            if (d.x != 0f && v.x * d.x < 0f) v.x = -v.x * Bounce(a, b);
            if (d.y != 0f && v.y * d.y < 0f) v.y = -v.y * Bounce(a, b);
            rb.linearVelocity = v;
        }
        static float Bounce(Collider2D a, Collider2D b) => Mathf.Max(a.sharedMaterial?.bounciness ?? 0f, b.sharedMaterial?.bounciness ?? 0f);
        static void Raise(Collider2D a, Collider2D b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                Send(a, "OnTrigger" + phase + "2D", b);
                Send(b, "OnTrigger" + phase + "2D", a);
                return;
            }
            Vector2 n = (CenterOf(a) - CenterOf(b)).normalized, mid = (CenterOf(a) + CenterOf(b)) * 0.5f;
            Vector2 va = a.attachedRigidbody?.linearVelocity ?? Vector2.zero, vb = b.attachedRigidbody?.linearVelocity ?? Vector2.zero;
            Send(a, "OnCollision" + phase + "2D", new Collision2D { collider = b, otherCollider = a, relativeVelocity = vb - va, contactList = new[] { new ContactPoint2D { point = mid, normal = n, collider = b, otherCollider = a } } });
            Send(b, "OnCollision" + phase + "2D", new Collision2D { collider = a, otherCollider = b, relativeVelocity = va - vb, contactList = new[] { new ContactPoint2D { point = mid, normal = -n, collider = a, otherCollider = b } } });
        }
        /// <summary>
        /// Only scripts on the collider's own object receive the message here, while Unity also
        /// sends it to the object that holds the attached Rigidbody2D.
        /// </summary>
        static void Send(Collider2D target, string message, object arg)
        {
            if (target.destroyed || !target.gameObject.activeInHierarchy) return;
            foreach (var c in target.gameObject.components.ToList())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Runtime.Call(mb, message, arg);
        }

        // ---------- queries ----------
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => Raycast(origin, direction, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => Raycast(origin, direction, distance, DefaultRaycastLayers);
        /// <summary>
        /// Circles and edges are hit here as their axis-aligned boxes, not as their true shapes as
        /// in Unity.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            direction = direction.normalized;
            RaycastHit2D best = default; float bestT = float.MaxValue;
            foreach (var c in All(layerMask))
            {
                Vector2 cc = CenterOf(c), h = c.HalfSize;
                float tmin = 0f, tmax = Mathf.Min(distance, 1e6f); Vector2 n = Vector2.zero; bool hit = true;
                for (int ax = 0; ax < 2 && hit; ax++)
                {
                    float o = origin[ax], d = direction[ax], lo = cc[ax] - h[ax], hi = cc[ax] + h[ax];
                    if (Mathf.Abs(d) < 1e-8f) { if (o < lo || o > hi) hit = false; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d; float s = -1f;
                    if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                    if (t1 > tmin) { tmin = t1; n = ax == 0 ? new Vector2(s, 0f) : new Vector2(0f, s); }
                    tmax = Mathf.Min(tmax, t2);
                    if (tmin > tmax) hit = false;
                }
                if (hit && tmin < bestT) { bestT = tmin; best = new RaycastHit2D { collider = c, point = origin + direction * tmin, normal = n, distance = tmin, fraction = distance > 0 && !float.IsInfinity(distance) ? tmin / distance : 0f }; }
            }
            return best;
        }
        public static Collider2D OverlapCircle(Vector2 point, float radius) => OverlapCircle(point, radius, DefaultRaycastLayers);
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => All(layerMask).FirstOrDefault(c => CircleHits(c, point, radius));
        /// <summary>
        /// This uses all layers, while Unity's default mask for this call is DefaultRaycastLayers,
        /// and OverlapPoint(point) and OverlapPointAll below do the same.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => All().Where(c => CircleHits(c, point, radius)).ToArray();
        static bool CircleHits(Collider2D c, Vector2 p, float r)
        {
            Vector2 bc = CenterOf(c), h = c.HalfSize;
            if (c is CircleCollider2D cc) { float s = cc.WorldRadius + r; return (p - bc).sqrMagnitude <= s * s; }
            var q = new Vector2(Mathf.Clamp(p.x, bc.x - h.x, bc.x + h.x), Mathf.Clamp(p.y, bc.y - h.y, bc.y + h.y));
            return (p - q).sqrMagnitude <= r * r;
        }
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) => OverlapBoxAll(point, size, angle, DefaultRaycastLayers);
        /// <summary>
        /// angle is ignored, so the box is always axis-aligned, unlike Unity.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
            => All(layerMask).Where(c => { Vector2 bc = CenterOf(c), h = c.HalfSize; return Mathf.Abs(bc.x - point.x) <= h.x + size.x / 2f && Mathf.Abs(bc.y - point.y) <= h.y + size.y / 2f; }).ToArray();
        public static Collider2D OverlapPoint(Vector2 point) => All().FirstOrDefault(c => c.OverlapPoint(point));
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => All(layerMask).FirstOrDefault(c => c.OverlapPoint(point));
        public static Collider2D[] OverlapPointAll(Vector2 point) => All().Where(c => c.OverlapPoint(point)).ToArray();

        internal static void Reset() { ignored.Clear(); touching.Clear(); }
    }

    // ---------- 3D: the calls that src/ makes ----------
    public class Collider : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        public Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(transform.lossyScale, Size));
        internal virtual Vector3 Size => Vector3.one;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; internal override Vector3 Size => size; }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; internal override Vector3 Size => Vector3.one * radius * 2f; }
    /// <summary>
    /// Nothing integrates this body here, so velocity and gravity never move it, unlike Unity.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public void Sleep() { }
    }
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
    }
    public sealed class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; private set; }
        internal override Vector3 Size => new Vector3(radius * 2f, height, radius * 2f);
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            // The full motion is applied here without stopping or sliding at colliders, and Sides
            // and Above are never set, unlike Unity's controller.
            transform.position += motion;
            var flags = CollisionFlags.None;
            foreach (var other in Object.FindObjectsOfType<Collider>().Where(c => c != this && c.enabled && c.bounds.Intersects(bounds)))
            {
                if (other.isTrigger) continue;
                if (other.bounds.max.y <= bounds.min.y + 0.05f) flags |= CollisionFlags.Below;
                foreach (var mb in gameObject.GetComponents<MonoBehaviour>().ToList()) Runtime.Call(mb, "OnControllerColliderHit", new ControllerColliderHit { collider = other, controller = this });
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public CharacterController controller { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }
    public static class Physics
    {
        public static bool autoSimulation { get; set; } = true;

        static HashSet<(Collider a, Collider b)> touching = new HashSet<(Collider, Collider)>();
        /// <summary>One fixed step: overlapping pairs where one has a body (a Rigidbody, or a CharacterController) raise
        /// OnTriggerEnter/Exit, or OnCollisionEnter/Exit where neither is a trigger and one body is not kinematic. A collider
        /// that is turned off or destroyed leaves without an Exit, as in Unity.</summary>
        internal static void Step()
        {
            var cols = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (!Body(a) && !Body(b) || a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody) continue;
                    if (!a.isTrigger && !b.isTrigger && !Moving(a) && !Moving(b)) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            // No Stay messages are sent here, while Unity raises OnTriggerStay and OnCollisionStay
            // for each step that a pair overlaps.
            foreach (var p in now) if (!touching.Contains(p)) Raise(p.Item1, p.Item2, "Enter");
            foreach (var p in touching) if (!now.Contains(p) && cols.Contains(p.a) && cols.Contains(p.b)) Raise(p.a, p.b, "Exit");
            touching = now;
        }
        static bool Body(Collider c) => c is CharacterController || c.attachedRigidbody != null;
        static bool Moving(Collider c) => c.attachedRigidbody is Rigidbody r && !r.isKinematic;
        static void Raise(Collider a, Collider b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            Send(a, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)b : new Collision { collider = b });
            Send(b, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? (object)a : new Collision { collider = a });
        }
        static void Send(Collider target, string message, object arg)
        {
            if (target.destroyed || !target.gameObject.activeInHierarchy) return;
            foreach (var c in target.gameObject.components.ToList())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Runtime.Call(mb, message, arg);
        }
        internal static void Reset() => touching.Clear();
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, Mathf.Infinity);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default; float best = float.MaxValue;
            foreach (var c in Object.FindObjectsOfType<Collider>().Where(c => c.enabled))
            {
                // A ray that starts inside a box hits it at distance 0 here, while Unity's 3D
                // raycast skips colliders that contain the origin.
                var b = c.bounds; float tmin = 0f, tmax = maxDistance; bool ok = true;
                for (int ax = 0; ax < 3 && ok; ax++)
                {
                    float o = ray.origin[ax], d = ray.direction[ax];
                    if (Mathf.Abs(d) < 1e-8f) { if (o < b.min[ax] || o > b.max[ax]) ok = false; continue; }
                    float t1 = (b.min[ax] - o) / d, t2 = (b.max[ax] - o) / d;
                    tmin = Mathf.Max(tmin, Mathf.Min(t1, t2)); tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
                    if (tmin > tmax) ok = false;
                }
                if (ok && tmin < best) { best = tmin; hit = new RaycastHit { collider = c, point = ray.GetPoint(tmin), distance = tmin }; }
            }
            return hit.collider != null;
        }
    }
}
