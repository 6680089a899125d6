// Stand-in for the Unity engine: the little 3D physics the game asks of a mesh collider, a ray cast
// against its triangles in the world. Nothing moves by it.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The collider's world box.</summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Whether the ray meets the collider within maxDistance, and where; a disabled collider is never met.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!m_Enabled || !gameObject.activeInHierarchy) return false;
            float distance = Cast(ray);
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, distance = distance };
            return true;
        }

        /// <summary>The distance along the ray to the shape, or infinity.</summary>
        internal virtual float Cast(Ray ray) { return float.PositiveInfinity; }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;

        public Mesh sharedMesh { get { return m_SharedMesh; } set { m_SharedMesh = value; } }

        public override Bounds bounds
        {
            get
            {
                if (m_SharedMesh == null || m_SharedMesh.vertices.Length == 0) return base.bounds;
                Vector3[] vertices = m_SharedMesh.vertices;
                Bounds b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }

        /// <summary>The nearest triangle of the mesh, either face, that the ray crosses.</summary>
        internal override float Cast(Ray ray)
        {
            if (m_SharedMesh == null) return float.PositiveInfinity;
            Vector3[] vertices = m_SharedMesh.vertices;
            int[] triangles = m_SharedMesh.triangles;
            float best = float.PositiveInfinity;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(vertices[triangles[i]]);
                Vector3 e1 = transform.TransformPoint(vertices[triangles[i + 1]]) - a;
                Vector3 e2 = transform.TransformPoint(vertices[triangles[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) / det;
                if (v < 0f || u + v > 1f) continue;
                float t = Vector3.Dot(e2, q) / det;
                if (t >= 0f && t < best) best = t;
            }
            return best;
        }
    }
}
