/*
 * Fits a 2D edge collider to a span of the parent TileCurve. The curve is sampled between the two
 * Range parameters at the Resolution step, and the samples become the collider's points. Start
 * adds an EdgeCollider2D if one is missing and fills it when it has at most two points, which is a
 * bare collider's default. The editor gizmo marks the span's two ends. The mesh-generation members
 * return null because only collider points are produced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Terrain
{
    public class TileCollider : MonoBehaviour, IGeneratedMesh
    {
        [SerializeField]
        protected float m_Resolution;

        [SerializeField]
        protected Vector2 m_range = new Vector2(0, 1);

        public float Resolution {
            get { return m_Resolution; }
            set { m_Resolution = value; }
        }

        public Vector2 Range {
            get { return m_range; }
            set { m_range = value; }
        }

        void Start() {
            EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();

            if (!edgeCollider) {
                edgeCollider = gameObject.AddComponent<EdgeCollider2D>();
            }

            if (edgeCollider && edgeCollider.pointCount <= 2) {
                Debug.LogWarning("Run-time creation of colliders in " + gameObject.name, this);
                RegenerateMeshes(0);
            }
        }

        void Reset() {
            Resolution = 1;
            Range = new Vector2(0, 1);
        }

        void OnValidate() {
            // A zero range would put both ends at the same curve position, so it falls back to the
            // whole span 0 to 1.
            if (Range == Vector2.zero) {
                Range = new Vector2(0, 1);
            }
        }

        private void OnDrawGizmosSelected() {
            TileCurve curve = GetComponentInParent<TileCurve>();
            if (curve != null) {
                UnityEngine.Gizmos.color = new Color(0.25f, 0.75f, 0.25f, 0.75f);
                Transform colliderTransform = GetComponent<Transform>();

                // The curve returns positions in this object's local space; TransformPoint turns
                // them into world space so the one-unit upward markers line up with the scene.
                Vector3 p0 = colliderTransform.TransformPoint(curve.PointAt(Range[0]));
                Vector3 p1 = colliderTransform.TransformPoint(curve.PointAt(Range[1]));
                Gizmos.DrawLine(p0, p0 + Vector3.up);
                Gizmos.DrawLine(p1, p1 + Vector3.up);
            }
        }

        public Mesh[] RegenerateMeshes(int maxVerts) {
            TileCurve curve = GetComponentInParent<TileCurve>();
            EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();

            if (curve != null && edgeCollider != null) {
                List<Vector2> points = new List<Vector2>();
                TileCurvePointsEnumerator enumerator = curve.GetPointsEnumerator(Resolution, Range);
                while (enumerator.MoveNext()) {
                    // The cast drops z, since EdgeCollider2D takes only 2D points.
                    Vector2 point = (Vector2)enumerator.Current;
                    points.Add(point);
                }
                // This replaces the old points outright, and it happens only when both the curve
                // and the collider are found.
                edgeCollider.points = points.ToArray();
            }

            return null;
        }

        public Mesh[] GenerateMeshes(int maxVerts) {
            return null;
        }

        public MonoBehaviour Mono {
            get { return this; }
        }

        public bool MakeReadableMeshes {
            get { return false; }
        }
    }
}
