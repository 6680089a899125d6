// Stand-in for the Unity engine: 2D physics. Bodies fall by gravity and move by their velocities each
// fixed step, and spring joints pull them first; colliders keep their shapes for bounds, OverlapPoint and
// raycasts. No contact is solved: the host sends collision and trigger messages through EngineLoop.SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] private Vector2 m_Velocity;
        [SerializeField] private float m_AngularVelocity;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_GravityScale = 1f;
        [SerializeField] private RigidbodyType2D m_BodyType;
        [SerializeField] private RigidbodyConstraints2D m_Constraints;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public RigidbodyType2D bodyType { get { return m_BodyType; } set { m_BodyType = value; } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }

        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { m_BodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        /// <summary>
        /// The transform's position, while Unity places the centre of mass by the attached
        /// colliders' shapes.
        /// </summary>
        public Vector2 worldCenterOfMass { get { return transform.position; } }

        /// <summary>
        /// Mass stands in for rotational inertia, while Unity works inertia out from the attached
        /// colliders' shapes and the mass.
        /// </summary>
        private float Inertia { get { return Mathf.Max(m_Mass, 0.0001f); } }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            m_Velocity += force / Mathf.Max(m_Mass, 0.0001f) * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position)
        {
            AddForce(force);
            Vector2 r = position - worldCenterOfMass;
            AddTorque(r.x * force.y - r.y * force.x);
        }

        public void AddTorque(float torque) { AddTorque(torque, ForceMode2D.Force); }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic || (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0) return;
            m_AngularVelocity += torque / Inertia * Mathf.Rad2Deg * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        internal void Step(float dt)
        {
            if (m_BodyType == RigidbodyType2D.Static) return;
            if (m_BodyType == RigidbodyType2D.Dynamic) m_Velocity += Physics2D.gravity * m_GravityScale * dt;
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0) m_Velocity.x = 0f;
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0) m_Velocity.y = 0f;
            transform.position += (Vector3)(m_Velocity * dt);
            if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && m_AngularVelocity != 0f)
            {
                transform.rotation = Quaternion.AngleAxis(m_AngularVelocity * dt, Vector3.forward) * transform.rotation;
            }
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 m_Offset;
        [SerializeField] private bool m_IsTrigger;

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The shape's outline in the collider's local space.</summary>
        internal virtual IEnumerable<Vector2[]> Outlines() { yield break; }

        internal virtual bool ContainsLocal(Vector2 point) { return false; }

        public Bounds bounds
        {
            get
            {
                Bounds b = new Bounds(transform.TransformPoint(m_Offset), Vector3.zero);
                foreach (Vector2[] outline in Outlines())
                {
                    foreach (Vector2 p in outline) b.Encapsulate(transform.TransformPoint(p));
                }
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            Vector3 local = transform.InverseTransformPoint(new Vector3(point.x, point.y, transform.position.z));
            return ContainsLocal(local);
        }

        /// <summary>The distance along a world ray to the shape's outline, or infinity.</summary>
        internal float Cast(Vector2 origin, Vector2 direction)
        {
            if (OverlapPoint(origin)) return 0f;
            float z = transform.position.z;
            Vector2 o = transform.InverseTransformPoint(new Vector3(origin.x, origin.y, z));
            Vector2 d = (Vector2)transform.InverseTransformPoint(new Vector3(origin.x + direction.x, origin.y + direction.y, z)) - o;
            float best = float.PositiveInfinity;
            foreach (Vector2[] outline in Outlines())
            {
                for (int i = 0; i + 1 < outline.Length; i++)
                {
                    float t = Physics2D.RaySegment(o, d, outline[i], outline[i + 1]);
                    if (t < best) best = t;
                }
            }
            return best;
        }

        internal static bool InsidePolygon(Vector2[] polygon, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i].y > p.y) != (polygon[j].y > p.y)
                    && p.x < (polygon[j].x - polygon[i].x) * (p.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        private Vector2[] Corners()
        {
            Vector2 h = m_Size * 0.5f, c = offset;
            return new[] { c + new Vector2(-h.x, -h.y), c + new Vector2(h.x, -h.y), c + new Vector2(h.x, h.y), c + new Vector2(-h.x, h.y), c + new Vector2(-h.x, -h.y) };
        }

        internal override IEnumerable<Vector2[]> Outlines() { yield return Corners(); }

        internal override bool ContainsLocal(Vector2 p)
        {
            Vector2 d = p - offset;
            return Math.Abs(d.x) <= m_Size.x * 0.5f && Math.Abs(d.y) <= m_Size.y * 0.5f;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override IEnumerable<Vector2[]> Outlines()
        {
            // Raycasts meet this 32-sided outline rather than the true circle as in Unity, so a
            // hit can land up to about half a percent of the radius inside it.
            const int Segments = 32;
            var points = new Vector2[Segments + 1];
            for (int i = 0; i <= Segments; i++)
            {
                float a = 2f * Mathf.PI * i / Segments;
                points[i] = offset + new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * m_Radius;
            }
            yield return points;
        }

        /// <summary>
        /// Tested in local space, so a non-uniform scale makes an ellipse, where Unity keeps a
        /// circle sized by the larger scale axis.
        /// </summary>
        internal override bool ContainsLocal(Vector2 p) { return (p - offset).sqrMagnitude <= m_Radius * m_Radius; }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        [SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = (Vector2[])value.Clone(); } }
        public int pointCount { get { return m_Points.Length; } }

        internal override IEnumerable<Vector2[]> Outlines()
        {
            var shifted = new Vector2[m_Points.Length];
            for (int i = 0; i < shifted.Length; i++) shifted[i] = m_Points[i] + offset;
            yield return shifted;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> m_Paths = new List<Vector2[]>();

        public void SetPath(int index, Vector2[] points)
        {
            while (m_Paths.Count <= index) m_Paths.Add(new Vector2[0]);
            m_Paths[index] = (Vector2[])points.Clone();
        }

        internal override IEnumerable<Vector2[]> Outlines()
        {
            foreach (Vector2[] path in m_Paths)
            {
                if (path.Length == 0) continue;
                var closed = new Vector2[path.Length + 1];
                for (int i = 0; i < path.Length; i++) closed[i] = path[i] + offset;
                closed[path.Length] = closed[0];
                yield return closed;
            }
        }

        internal override bool ContainsLocal(Vector2 p)
        {
            foreach (Vector2[] path in m_Paths)
            {
                var shifted = new Vector2[path.Length];
                for (int i = 0; i < path.Length; i++) shifted[i] = path[i] + offset;
                if (shifted.Length > 2 && InsidePolygon(shifted, p)) return true;
            }
            return false;
        }
    }

    public class Joint2D : Behaviour
    {
        [SerializeField] private Rigidbody2D m_ConnectedBody;

        public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
    }

    public class AnchoredJoint2D : Joint2D
    {
        [SerializeField] private Vector2 m_Anchor;
        [SerializeField] private Vector2 m_ConnectedAnchor;

        public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
    }

    /// <summary>
    /// Nothing holds this joint's distance here, since the step pulls only spring joints, while
    /// Unity keeps the bodies at the set distance.
    /// </summary>
    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        [SerializeField] private float m_Distance = 1f;

        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    /// <summary>A damped spring between the anchors of its own body and the connected body (or a world point).</summary>
    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        [SerializeField] private float m_Distance = 1f;
        [SerializeField] private float m_DampingRatio;
        [SerializeField] private float m_Frequency = 1f;

        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float dampingRatio { get { return m_DampingRatio; } set { m_DampingRatio = value; } }
        /// <summary>Cycles per second of the spring's swing.</summary>
        public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }

        /// <summary>Pulls the bodies at their anchors along the line between them toward the spring's length, damping their relative motion.</summary>
        internal void Pull()
        {
            Rigidbody2D body = GetComponent<Rigidbody2D>();
            Rigidbody2D other = connectedBody;
            Vector2 a = transform.TransformPoint(anchor);
            Vector2 b = other != null ? (Vector2)other.transform.TransformPoint(connectedAnchor) : connectedAnchor;
            Vector2 axis = b - a;
            float length = axis.magnitude;
            if (length > 1e-6f) axis /= length;
            float inverseMass = InverseMass(body) + InverseMass(other);
            if (inverseMass <= 0f) return;
            float mass = 1f / inverseMass;
            float omega = 2f * Mathf.PI * m_Frequency;
            Vector2 pull = axis * (mass * omega * omega * (length - m_Distance)) + (PointVelocity(other, b) - PointVelocity(body, a)) * (2f * mass * m_DampingRatio * omega);
            if (body != null) body.AddForceAtPosition(pull, a);
            if (other != null) other.AddForceAtPosition(-pull, b);
        }

        private static Vector2 PointVelocity(Rigidbody2D body, Vector2 point)
        {
            if (body == null) return Vector2.zero;
            Vector2 r = point - body.worldCenterOfMass;
            float spin = body.angularVelocity * Mathf.Deg2Rad;
            return body.velocity + new Vector2(-spin * r.y, spin * r.x);
        }

        private static float InverseMass(Rigidbody2D body)
        {
            return body != null && body.bodyType == RigidbodyType2D.Dynamic ? 1f / Mathf.Max(body.mass, 0.0001f) : 0f;
        }
    }

    /// <summary>
    /// Has no bool conversion, unlike Unity's, so a miss is told by a null collider.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    /// <summary>A contact as the physics engine reports it; the host makes one to send a collision message.</summary>
    public class Collision2D
    {
        public Collision2D(Collider2D collider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
        }

        public Collider2D collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Rigidbody2D rigidbody { get { return collider.attachedRigidbody; } }
        public Vector2 relativeVelocity { get; private set; }
        public ContactPoint2D[] contacts { get; private set; }
    }

    public class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        internal static void Reset() { gravity = new Vector2(0f, -9.81f); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            RaycastHit2D nearest = new RaycastHit2D();
            float best = distance;
            foreach (Collider2D collider in EngineLoop.ActiveComponents<Collider2D>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                float t = collider.Cast(origin, dir);
                if (t <= best)
                {
                    best = t;
                    nearest = new RaycastHit2D { collider = collider, point = origin + dir * t, distance = t };
                }
            }
            return nearest;
        }

        /// <summary>The parameter along o + t*d where it crosses segment a-b, or infinity.</summary>
        internal static float RaySegment(Vector2 o, Vector2 d, Vector2 a, Vector2 b)
        {
            Vector2 e = b - a;
            float denominator = d.x * e.y - d.y * e.x;
            if (Math.Abs(denominator) < 1e-9f) return float.PositiveInfinity;
            Vector2 w = a - o;
            float t = (w.x * e.y - w.y * e.x) / denominator;
            float s = (w.x * d.y - w.y * d.x) / denominator;
            return t >= 0f && s >= 0f && s <= 1f ? t : float.PositiveInfinity;
        }

        internal static void Step(float dt)
        {
            foreach (SpringJoint2D spring in EngineLoop.ActiveComponents<SpringJoint2D>())
            {
                if (spring.enabled) spring.Pull();
            }
            foreach (Rigidbody2D body in EngineLoop.ActiveComponents<Rigidbody2D>()) body.Step(dt);
        }
    }
}
