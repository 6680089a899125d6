using System;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace RoadTrip.Terrain
{
    public class TileCurve : MonoBehaviour
    {

        [SerializeField]
        protected Vector2 m_AnchorA;

        [SerializeField]
        protected Vector2 m_AnchorB;


        [SerializeField]
        protected AnimationCurve m_Curve;

        [SerializeField]
        protected TileCurve m_masterTileCurve;

        public Vector2 AnchorA {
            get { return m_AnchorA; }
            set { m_AnchorA = value; }
        }

        public Vector2 AnchorB {
            get { return m_AnchorB; }
            set { m_AnchorB = value; }
        }

        public float Distance {
            get {
                return (AnchorB - AnchorA).magnitude;
            }
        }

        public AnimationCurve Curve {
            get { return m_Curve; }
            set { m_Curve = value; }
        }

        public TileCurve MasterTileCurve {
            get { return m_masterTileCurve; }
            set { m_masterTileCurve = value; }
        }

        protected Color GizmoColor {
            get { return new Color(0.0f, 0.8f, 1f, 1f); }
        }

        protected void OnDrawGizmosSelected() {
            Transform tileTransform = GetComponent<Transform>();

            UnityEngine.Gizmos.color = new Color(0.25f, 0.25f, 0.1f, 0.25f);
            Vector3 rectSize = tileTransform.TransformPoint(AnchorB) - tileTransform.TransformPoint(AnchorA);
            Vector3 rectCenter = tileTransform.TransformPoint(0.5f * (AnchorB + AnchorA));
            Gizmos.DrawWireCube(rectCenter, rectSize);

            Gizmos.color = GizmoColor;
            Gizmos.DrawWireSphere(tileTransform.TransformPoint(AnchorA), 0.1f);
            Gizmos.color = GizmoColor;
            Gizmos.DrawWireSphere(tileTransform.TransformPoint(AnchorB), 0.1f);


            TileCurvePointsEnumerator enumerator = GetPointsEnumerator(16);
            if (enumerator.MoveNext()) {
                Vector3 lastPoint;
                Vector3 point = tileTransform.TransformPoint((Vector2)enumerator.Current);
                point.z = tileTransform.position.z;

                while (enumerator.MoveNext()) {
                    lastPoint = point;

                    point = tileTransform.TransformPoint((Vector2)enumerator.Current);
                    point.z = tileTransform.position.z;

                    Gizmos.color = GizmoColor;
                    Gizmos.DrawLine(lastPoint, point);
                }
            }
        }

        protected void Reset() {
            if (Curve == null || Curve.length < 2) {
                Curve = AnimationCurve.EaseInOut(0.0f, 0, 1.0f, 1.0f);
            }
            AnchorA = new Vector2(-25.0f, 0f);
            AnchorB = new Vector2(25.0f, 1f);
        }

        public virtual TileCurvePointsEnumerator GetPointsEnumerator(float resolution) {
            return new TileCurvePointsEnumerator(this, resolution);
        }

        public virtual TileCurvePointsEnumerator GetPointsEnumerator(float resolution, Vector2 range) {
            return new TileCurvePointsEnumerator(this, resolution, range);
        }

        public virtual Vector2 BaselineAt(float t) {
            Vector2 result = new Vector2();
            float minC = Curve.keys[0].time;
            float maxC = Curve.keys[Curve.length - 1].time;
            float C = Mathf.Lerp(minC, maxC, t);
            result.x = Mathf.Lerp(AnchorA.x, AnchorB.x, t);
            result.y = AnchorA.y + (AnchorB.y - AnchorA.y) * Curve.Evaluate(C);
            return result;
        }

        public virtual Vector2 BaselineNormalAt(float t) {
            Vector2 prevPoint = BaselineAt(t - 0.01f);
            Vector2 nextPoint = BaselineAt(t + 0.01f);
            Vector2 tangentVec = (nextPoint - prevPoint).normalized;
            return new Vector2(-tangentVec.y, tangentVec.x);
        }


        public virtual Vector2 NormalAt(float t) {
            Vector2 prevPoint = PointAt(t - 0.01f);
            Vector2 nextPoint = PointAt(t + 0.01f);
            Vector2 tangentVec = (nextPoint - prevPoint).normalized;
            return new Vector2(-tangentVec.y, tangentVec.x);
        }

        public virtual Vector2 PointAt(float t) {
            Vector2 result = BaselineAt(t);

            if (MasterTileCurve) {
                Vector2 baselineStart = BaselineAt(0);
                Vector2 baselineEnd = BaselineAt(1);
                float baselineOffset = baselineEnd.y - baselineStart.y;
                result.y -= baselineOffset * t;

                Vector2 masterStart = MasterTileCurve.PointAt(0);
                Vector2 masterEnd = MasterTileCurve.PointAt(1);

                result.y += Mathf.Lerp(masterStart.y, masterEnd.y, t);
            }

            return result;
        }

        public virtual Bounds CalculateBounds(float resolution = 10f) {
            TileCurvePointsEnumerator enumerator = GetPointsEnumerator(resolution);
            Transform tileTransform = GetComponent<Transform>();
            if (enumerator.MoveNext()) {
                Vector3 point = tileTransform.TransformPoint((Vector2)enumerator.Current);
                point.z = tileTransform.position.z;
                Bounds result = new Bounds(point, Vector3.zero);
                while (enumerator.MoveNext()) {
                    point = tileTransform.TransformPoint((Vector2)enumerator.Current);
                    point.z = tileTransform.position.z;
                    result.Encapsulate(point);
                }
                return result;
            } else {
                return new Bounds(tileTransform.position, Vector3.zero);
            }
        }

        public static Mesh MakeMesh(List<Vector3> vertices, List<int> triangles, string name) {
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        public static Mesh[] RegenerateMeshes(IGeneratedMesh iGenMesh, int maxVerts) {
            // Destroy previously generated meshes
            List<GameObject> deletionList = new List<GameObject>();
            foreach (Transform child in iGenMesh.Mono.transform) {
                if (child.name.StartsWith("Generated")) {
                    deletionList.Add(child.gameObject);
                }
            }

            foreach (GameObject toDelete in deletionList) {
                GameObject.DestroyImmediate(toDelete);
            }


            // Actually generate meshes now
            Mesh[] generatedMeshes = iGenMesh.GenerateMeshes(maxVerts);

            // Graft first mesh (if any) on our own renderer
            MeshFilter ourMeshFilter = iGenMesh.Mono.GetComponent<MeshFilter>();
            if (ourMeshFilter) {
                ourMeshFilter.sharedMesh = null;
                if (generatedMeshes != null && generatedMeshes.Length > 0) {
                    ourMeshFilter.sharedMesh = generatedMeshes[0];
                }
            }

            MeshRenderer ourMeshRenderer = iGenMesh.Mono.GetComponent<MeshRenderer>();

            // Graft each other mesh on a child copy of our renderer
            for (int meshIndex = 1; generatedMeshes != null && meshIndex < generatedMeshes.Length; meshIndex++) {
                GameObject meshHolder = new GameObject(string.Format("{0}-{1}", "Generated", generatedMeshes[meshIndex].name));
                Transform meshHolderTransform = meshHolder.GetComponent<Transform>();
                meshHolderTransform.parent = iGenMesh.Mono.transform;
                meshHolderTransform.localPosition = Vector3.zero;
                meshHolderTransform.localRotation = Quaternion.identity;

                MeshFilter meshFilter = meshHolder.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = generatedMeshes[meshIndex];

                if (ourMeshRenderer) {
                    MeshRenderer meshRenderer = meshHolder.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterials = ourMeshRenderer.sharedMaterials;
                    meshRenderer.shadowCastingMode = ourMeshRenderer.shadowCastingMode;
                    meshRenderer.receiveShadows = ourMeshRenderer.receiveShadows;
                    meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                }
            }
            return generatedMeshes;
        }
    }
}
