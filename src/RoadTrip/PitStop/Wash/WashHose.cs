using System.Collections.Generic;
using UnityEngine;
using TalveLio;

namespace RoadTrip.PitStop.Wash {
  /// <summary>
  /// A flexible hose that connects the washing nozzle to the back of the vehicle
  /// </summary>
  public class WashHose : MonoBehaviour {
    /// <summary>
    /// Object to attach the Nozzle to
    /// </summary>
    [SerializeField] protected GameObject m_nozzleAttach;

    /// <summary>
    /// Object to attach the end of the hose to
    /// </summary>
    [SerializeField] protected GameObject m_endAttach;


    /// <summary>
    /// Path resolution in pixels
    /// </summary>
    [SerializeField] protected float m_curveResolution;

    /// <summary>
    /// Hose thickness in world units
    /// </summary>
    [SerializeField] protected float m_thickness;


    /// <summary>
    /// Hose segment object to use
    /// </summary>
    [SerializeField] protected GameObject m_sampleHoseSegment;

    /// <summary>
    /// Hose joint object to use
    /// </summary>
    [SerializeField] protected GameObject m_sampleHoseJoint;


    /// <summary>
    /// Transform component
    /// </summary>
    Transform m_transform;

    /// <summary>
    /// Transform of the nozzle attachment
    /// </summary>
    Transform m_nozzleAttachTransform;

    /// <summary>
    /// Transform of the hose attachment
    /// </summary>
    Transform m_endAttachTransform;


    /// <summary>
    /// Mesh of the sample hose segment
    /// </summary>
    Mesh m_meshSegment;

    /// <summary>
    /// Mesh of the sample hose joint
    /// </summary>
    Mesh m_meshJoint;

    /// <summary>
    /// Material of the sample hose segment
    /// </summary>
    Material m_materialSegment;

    /// <summary>
    /// Material of the sample hose joint
    /// </summary>
    Material m_materialJoint;


    /// <summary>
    /// Nozzle attachment property
    /// </summary>
    protected Transform AttachNozzle {
      // Unity's null check also treats a destroyed object as null, so the cache is refetched then;
      // stays null while m_nozzleAttach is unassigned.
      get {
        if (!m_nozzleAttachTransform && m_nozzleAttach) {
          m_nozzleAttachTransform = m_nozzleAttach.GetComponent<Transform>();
        }
        return m_nozzleAttachTransform;
      }
    }

    /// <summary>
    /// Hose end attachment property
    /// </summary>
    protected Transform AttachEnd {
      get {
        if (!m_endAttachTransform && m_endAttach) {
          m_endAttachTransform = m_endAttach.GetComponent<Transform>();
        }
        return m_endAttachTransform;
      }
    }

    /// <summary>
    /// Curve resolution in pixels per adaptive segment
    /// </summary>
    protected float CurveResolution {
      get { return m_curveResolution; }
    }

    /// <summary>
    /// Hose tube thickness in world units
    /// </summary>
    protected float Thickness {
      get { return m_thickness; }
    }


    /// <summary>
    /// Internal bezier path object
    /// </summary>
    protected BezierPath HosePath { get; set; }

    /// <summary>
    /// Pool object handling hose segments
    /// </summary>
    protected GameObjectPool SegmentPool { get; set; }

    /// <summary>
    /// Pool object handling hose joints
    /// </summary>
    protected GameObjectPool JointPool { get; set; }


    /// <summary>
    /// Mesh shared by the hose segments
    /// </summary>
    protected Mesh MeshSegment {
      get {
        // Mesh and material come from the first MeshFilter and MeshRenderer in the sample and are
        // shared assets, not copies.
        if (!m_meshSegment && m_sampleHoseSegment) {
          m_meshSegment = m_sampleHoseSegment
              .GetComponentInChildren<MeshFilter>().sharedMesh;
        }
        return m_meshSegment;
      }
    }

    /// <summary>
    /// Material shared by the hose segments
    /// </summary>
    protected Material MaterialSegment {
      get {
        if (!m_materialSegment && m_sampleHoseSegment) {
          m_materialSegment = m_sampleHoseSegment
              .GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }
        return m_materialSegment;
      }
    }

    /// <summary>
    /// Mesh shared by the hose joints
    /// </summary>
    protected Mesh MeshJoint {
      get {
        if (!m_meshJoint && m_sampleHoseJoint) {
          m_meshJoint = m_sampleHoseJoint
              .GetComponentInChildren<MeshFilter>().sharedMesh;
        }
        return m_meshJoint;
      }
    }

    /// <summary>
    /// Material shared by the hose joints
    /// </summary>
    protected Material MaterialJoint {
      get {
        if (!m_materialJoint && m_sampleHoseJoint) {
          m_materialJoint = m_sampleHoseJoint
              .GetComponentInChildren<MeshRenderer>().sharedMaterial;
        }
        return m_materialJoint;
      }
    }


    /// <summary>
    /// Transform property
    /// </summary>
    public Transform Transform {
      get {
        if (!m_transform) {
          m_transform = GetComponent<Transform>();
        }
        return m_transform;
      }
    }

    /// <summary>
    /// Constructed mesh for the whole hose
    /// </summary>
    private Mesh ConstructedMesh { get; set; }


    /// <summary>
    /// Late update used to update the hose
    /// </summary>
    void LateUpdate() {
      // Path first: UpdateMesh reads HosePath, which stays null until UpdatePathPositions has run
      // once.
      UpdatePathPositions();
      UpdateMesh();
    }


    /// <summary>
    /// Draw gizmos visible in editor
    /// </summary>
    protected void OnDrawGizmos() {
      // Draw hose path curves
      Gizmos.color = new Color(0.5f, 0.5f, 0.1f, 0.5f);
      // Also creates HosePath in the editor, where LateUpdate has not run; needs both attachments
      // assigned.
      UpdatePathPositions();
      foreach (var curve in HosePath.CurveCopy) {
        // Fixed resolution of 10 for the gizmo, independent of CurveResolution.
        var enumerator = new BezierEnumerator(curve, 10.0f);
        if (enumerator.MoveNext()) {
          // Samples are flattened to the hose's z so the gizmo lines lie in its plane.
          Vector3 start, end = enumerator.Current;
          end.z = Transform.position.z;
          while (enumerator.MoveNext()) {
            start = end;
            end = enumerator.Current;
            end.z = Transform.position.z;
            Gizmos.DrawLine(start, end);
          }
        }
      }

      // Draw bezier control points
      Gizmos.color = new Color(0.1f, 0.1f, 0.1f, 0.25f);
      var points = HosePath.Points;
      foreach (var point in points) {
        var position = new Vector3(point.x, point.y, Transform.position.z);
        Gizmos.DrawWireSphere(position, 0.05f);
      }
    }


    /// <summary>
    /// Update the positions in the hose path
    /// </summary>
    private void UpdatePathPositions() {
      // Initialize path on first run
      if (HosePath == null) {
        // Seven PathPoint IDs fit two cubic curves of four points each when Mid is shared.
        HosePath = new BezierPath();
        HosePath.AddCurve(new CubicBezierCurve());
        HosePath.AddCurve(new CubicBezierCurve());
      }

      // Nozzle -> Mid / Mid -> End line
      Vector3 relPos = (Vector2)AttachEnd.position - (Vector2)AttachNozzle.position;
      var lenPos = relPos.magnitude;
      var dirPos = relPos / lenPos;

      MovePoint(PathPoint.Nozzle, AttachNozzle.position);
      MovePoint(PathPoint.End, AttachEnd.position);

      // Mid - center between nozzle and end
      var mid = (AttachNozzle.position + AttachEnd.position) * 0.5f;
      MovePoint(PathPoint.Mid, mid);

      // Lift of EndAngle below End: the smallest of 0.25, an eighth of the XY span, and End's
      // height above Mid. With Nozzle (0,0) and End (3,4) the span is 5, so dy = min(0.25, 0.625,
      // 2) = 0.25 and EndAngle is (3, 3.75). When End lies below Mid, dy is negative and EndAngle
      // sits above End.
      var dy = Mathf.Min(0.25f, 0.125f * lenPos, AttachEnd.position.y - mid.y);
      var endAngle = AttachEnd.position - new Vector3(0.0f, dy, 0.0f);
      MovePoint(PathPoint.EndAngle, endAngle);

      var dx = AttachEnd.position.x - AttachNozzle.position.x;
      // Start 0.375 of the way along the Nozzle-to-End line, then step sideways along its left
      // normal by dx/lenPos, the line's x direction (between -1 and 1). For (0,0) to (3,4):
      // (1.125, 1.5) + 0.6 * (-0.8, 0.6) = (0.645, 1.86).
      var midAngleLower = AttachNozzle.position + 0.375f * lenPos * dirPos +
          dx / lenPos * new Vector3(-dirPos.y, dirPos.x, 0.0f);
      // Keeps MidAngleLower no higher than EndAngle.
      midAngleLower.y = Mathf.Min(endAngle.y, midAngleLower.y);
      MovePoint(PathPoint.MidAngleLower, midAngleLower);

      // Offset along the nozzle's own up axis, so the hose leaves the nozzle in the direction the
      // nozzle points. The offset is in nozzle local units, so the nozzle's scale applies; a span
      // of 5 gives 0.625 local units.
      var nozzleAngle = AttachNozzle.TransformPoint(
          new Vector3(0.0f, 0.125f * lenPos, 0.0f));
      MovePoint(PathPoint.NozzleAngle, nozzleAngle);
    }

    /// <summary>
    /// Internal path point IDs
    /// </summary>
    private enum PathPoint { Nozzle, NozzleAngle, MidAngleLower, Mid,
        MidAngleUpper, EndAngle, End }

    /// <summary>
    /// Move the hose path point to a position
    /// </summary>
    /// <param name="pointId"> The ID of the point to move </param>
    /// <param name="position"> 2D position to move the point to </param>
    private void MovePoint(PathPoint pointId, Vector3 position) {
      // The enum value is used as the point index, so PathPoint's order must match the point order
      // in HosePath.
      HosePath.MovePoint((int)pointId, position);
    }


    /// <summary>
    /// Update the mesh used by the hose curve
    /// </summary>
    private void UpdateMesh() {
      // Initialize mesh on first run
      if (!ConstructedMesh) {
        // Built once; later frames only rewrite the vertices and triangles of this mesh.
        ConstructedMesh = new Mesh();
        var hoseGo = new GameObject("Hose Mesh");
        // Vertices are world positions, so the mesh object is put at the world origin; they line
        // up only while the root has no rotation or scale.
        hoseGo.transform.parent = Transform.root;
        hoseGo.transform.position = Vector3.zero;
        var renderer = hoseGo.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = MaterialJoint;
        renderer.shadowCastingMode =
            UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // Attach mesh to object
        var filter = hoseGo.AddComponent<MeshFilter>();
        filter.sharedMesh = ConstructedMesh;
      }

      // Get enumerators for curves
      int total = 0;
      List<BezierEnumerator> enumerators = new List<BezierEnumerator>();
      foreach (var curve in HosePath.CurveCopy) {
        var enumerator = new BezierEnumerator(curve, CurveResolution);
        total += enumerator.Count;
        enumerators.Add(enumerator);
      }

      // Pre-calculate array sizes
      var vertices = new List<Vector3>(total * 2);
      var triangles = new List<int>(3 * (total * 2 - 2));

      // Set up hose tube mesh
      float curveZ = Transform.position.z;

      // For each curve, generate settled points into the vertex array
      foreach (var curve in HosePath.CurveCopy) {
        var enumerator = new BezierEnumerator(curve, CurveResolution);
        if (enumerator.MoveNext()) {
          // perp starts as up so a curve whose samples never move still gets a vertical
          // cross-section at its end.
          Vector3 start, perp = Vector3.up, end = enumerator.Current;
          end.z = curveZ;
          while (enumerator.MoveNext()) {
            start = end;
            end = enumerator.Current;
            end.z = curveZ;

            Vector3 relPos = end - start;
            float len = relPos.magnitude;
            // Zero-length steps add nothing and keep the previous perp, avoiding a divide by zero.
            if (len > 0.0f) {
              Vector3 dir = relPos / len;

              // Add to perpendicular to vertices
              perp = new Vector3(-dir.y, dir.x, 0.0f);
              // Each kept sample adds a pair across the hose, half the thickness either side of
              // the centre line.
              vertices.Add(start + (0.5f * Thickness) * perp);
              vertices.Add(start - (0.5f * Thickness) * perp);

              // Add to triangles
              if (vertices.Count > 2) {
                triangles.Add(vertices.Count - 4);
                triangles.Add(vertices.Count - 3);
                triangles.Add(vertices.Count - 2);
                triangles.Add(vertices.Count - 2);
                triangles.Add(vertices.Count - 3);
                triangles.Add(vertices.Count - 1);
              }
            }
          }
          // Add last vertex
          vertices.Add(end + (0.5f * Thickness) * perp);
          vertices.Add(end - (0.5f * Thickness) * perp);
          triangles.Add(vertices.Count - 4);
          triangles.Add(vertices.Count - 3);
          triangles.Add(vertices.Count - 2);
          triangles.Add(vertices.Count - 2);
          triangles.Add(vertices.Count - 3);
          triangles.Add(vertices.Count - 1);
        }
      }

      // Recalculated updated mesh
      ConstructedMesh.Clear();
      ConstructedMesh.vertices = vertices.ToArray();
      ConstructedMesh.triangles = triangles.ToArray();
    }


    /// <summary>
    /// Use OpenGL to render the path
    /// </summary>
    private void RenderPath() {
      // Set up immediate draw
      MaterialJoint.SetPass(0);

      // Draw stuff
      GL.PushMatrix();
      // LoadOrtho maps 0..1 on each axis to the viewport, so vertices are read in that space.
      GL.LoadOrtho();
      // Successive vertex pairs extend one strip across all curves; zero-length steps emit
      // nothing.
      GL.Begin(GL.TRIANGLE_STRIP);
      GL.Color(new Color(1.0f, 1.0f, 1.0f, 1.0f));

      float curveZ = Transform.position.z;

      foreach (var curve in HosePath.CurveCopy) {
        var enumerator = new BezierEnumerator(curve, CurveResolution);
        if (enumerator.MoveNext()) {
          Vector3 start, perp = Vector3.up, end = enumerator.Current;
          end.z = curveZ;
          while (enumerator.MoveNext()) {
            start = end;
            end = enumerator.Current;
            end.z = curveZ;

            Vector3 relPos = end - start;
            float len = relPos.magnitude;
            if (len > 0.0f) {
              Vector3 dir = relPos / len;

              // Add to perpendicular to vertices
              perp = new Vector3(-dir.y, dir.x, 0.0f);
              GL.Vertex(start + (0.5f * Thickness) * perp);
              GL.Vertex(start - (0.5f * Thickness) * perp);
            }
          }
          // Add last vertex
          GL.Vertex(end + (0.5f * Thickness) * perp);
          GL.Vertex(end - (0.5f * Thickness) * perp);
        }
      }

      GL.End();
      GL.PopMatrix();
    }


    /// <summary>
    /// Update the pooled objects for the hose
    /// </summary>
    private void UpdateObjects() {
      // Initialize pools of hose segments and joints if not initialized
      if (SegmentPool == null) {
        // Pools of 100 objects each, parented to the root.
        SegmentPool = GameObjectPool.Create(m_sampleHoseSegment, 100,
            Transform.root);
      }
      if (JointPool == null) {
        JointPool = GameObjectPool.Create(m_sampleHoseJoint, 100,
            transform.root);
      }

      // Joints scale uniformly by thickness.
      var scaleJoint = new Vector3(Thickness, Thickness, Thickness);

      float curveZ = Transform.position.z;

      // Get enumerators for curves
      int total = 0;
      List<BezierEnumerator> enumerators = new List<BezierEnumerator>();
      foreach (var curve in HosePath.CurveCopy) {
        var enumerator = new BezierEnumerator(curve, CurveResolution);
        total += enumerator.Count;
        enumerators.Add(enumerator);
      }

      // Set the number of active pooled objects
      SegmentPool.SetActiveCount(total - enumerators.Count);
      JointPool.SetActiveCount(total);

      int curveIndex = 0;
      int activeIndex = 0;

      // For each curve, place the pooled joints and segments along it
      foreach (var enumerator in enumerators) {
        if (enumerator.MoveNext()) {
          Vector3 start, end = enumerator.Current;
          end.z = curveZ;
          while (enumerator.MoveNext()) {
            start = end;
            end = enumerator.Current;
            end.z = curveZ;

            // Joint object
            var joint = JointPool.GetActiveAt(curveIndex + enumerator.Index - 1);
            joint.position = start;
            joint.localScale = scaleJoint;

            var relativePos = end - start;
            float segmentLen = relativePos.magnitude;
            if (segmentLen > 0.0f) {
              // Segment object
              var scaleSegment =
                  new Vector3(segmentLen, Thickness, 1.0f);

              // Angle of the step in degrees about z, so the segment's x axis runs along the step;
              // x scale is the step length and y the thickness.
              float angle = Mathf.Atan2(
                  end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;
              Quaternion rotSegment = Quaternion.Euler(0.0f, 0.0f, angle);

              var segment = SegmentPool
                  .GetActiveAt(activeIndex + enumerator.Index - 1);
              segment.position = start;
              segment.rotation = rotSegment;
              segment.localScale = scaleSegment;
            }
          }

          // Last joint object
          var lastJoint =
              JointPool.GetActiveAt(curveIndex + enumerator.Count - 1);
          lastJoint.position = end;
          lastJoint.localScale = scaleJoint;
        }

        // Move to next curve
        curveIndex += enumerator.Count;
        activeIndex += enumerator.Count - 1;
      }
    }


    /// <summary>
    /// Use the Graphics module to render the path
    /// </summary>
    private void DrawPath() {
      // Joint draw variables
      var scaleJoint = new Vector3(Thickness, Thickness, Thickness);

      // Segemnt draw variables
      float curveZ = Transform.position.z;

      foreach (var curve in HosePath.CurveCopy) {
        var enumerator = new BezierEnumerator(curve, CurveResolution);
        if (enumerator.MoveNext()) {
          Vector3 start, end = enumerator.Current;
          end.z = curveZ;
          while (enumerator.MoveNext()) {
            // Draw joint
            start = end;
            end = enumerator.Current;
            end.z = curveZ;
            var mtxJoint = Matrix4x4.TRS(
                start, Quaternion.identity, scaleJoint);
            // Graphics.DrawMesh draws for one frame only and only for Camera.main, so it must be
            // called every frame.
            Graphics.DrawMesh(MeshJoint, mtxJoint, MaterialJoint, 0,
                Camera.main);

            var relativePos = end - start;
            float segmentLen = relativePos.magnitude;
            if (segmentLen > 0.0f) {
              var dir = relativePos / segmentLen;

              // Draw segment
              var scaleSegment = new Vector3(segmentLen, Thickness, 1.0f);

              float angle = Mathf.Atan2(
                  end.y - start.y, end.x - start.x) * Mathf.Rad2Deg;
              var rotSegment = Quaternion.Euler(0.0f, 0.0f, angle);
              // Segment is centred on the step midpoint: start (0,0) and end (2,0) give (1,0) with
              // x scale 2.
              var posSegment = start + dir * (0.5f * segmentLen);

              var mtxSegment = Matrix4x4.TRS(
                  posSegment, rotSegment, scaleSegment);
              Graphics.DrawMesh(MeshSegment, mtxSegment, MaterialSegment, 0,
                  Camera.main);
            }
          }

          // Last joint object
          var mtxLastJoint = Matrix4x4.TRS(
              end, Quaternion.identity, scaleJoint);
          Graphics.DrawMesh(MeshJoint, mtxLastJoint, MaterialJoint, 0,
              Camera.main);
        }
      }
    }
  }
}
