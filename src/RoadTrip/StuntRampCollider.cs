/*
 * Shapes a stunt ramp's PolygonCollider2D as a curved slope. UpdateCollider samples a cubic Bezier
 * from the bottom-left to the top-right corner of a box of the given Size, centred horizontally on
 * the object, then closes the outline at the bottom-right corner. The control points are stored
 * relative to the box, and the selected-object gizmos draw them in world space so they can be
 * tuned.
 */
using UnityEngine;

namespace RoadTrip
{
    /// <summary>
    /// Handles collider deformation for a stunt ramp
    /// </summary>
    public class StuntRampCollider : MonoBehaviour
    {
        /// <summary>
        /// Control points are fractions of the ramp's width and height, measured from the
        /// bottom-left corner; with Size (2, 1), a ControlA of (0.5, 0) lands at local (0, 0).
        /// </summary>
        public Vector2 ControlA;
        public Vector2 ControlB;
        public Vector2 Size;

        public void UpdateCollider()
        {
            // Five samples at t = 0, 0.25, 0.5, 0.75 and 1, so the first and last land exactly on
            // PointA and PointB.
            var points = 5;
            var path = new System.Collections.Generic.List<Vector2>();
                
            for (var i = 0; i < points; i++)
            {
                float t = (float) i / (float) (points - 1);
                path.Add(CalculateBezierPoint(t, PointA, AbsoluteControlA, AbsoluteControlB, PointB));
            }
                
            // Appending the bottom-right corner closes the solid under the curve, since the
            // polygon's last point joins back to PointA.
            path.Add(PointC);
                
            PolygonCollider2D poly = GetComponent<PolygonCollider2D>();
                
            poly.SetPath(0, path.ToArray());
        }

        private Vector2 Offset
        {
            get
            {
                return Vector2.Scale(Size, Vector2.right * -0.5f);
            }
        }
            
        private Vector2 PointA
        {
            get
            {
                return Vector2.zero + Offset;
            }
        }
            
        private Vector2 PointB
        {
            get
            {
                return Size + Offset;
            }
        }
            
        private Vector2 PointC
        {
            get
            {
                return Vector2.Scale(Size, Vector2.right) + Offset;
            }
        }
            
        private Vector2 AbsoluteControlA
        {
            get
            {
                return Vector2.Scale(PointB - PointA, ControlA) + Offset;
            }
        }

        private Vector2 AbsoluteControlB
        {
            get
            {
                return Vector2.Scale(PointB - PointA, ControlB) + Offset;
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.TransformPoint(AbsoluteControlA), 0.02f);
            Gizmos.DrawLine(transform.TransformPoint(PointA), transform.TransformPoint(AbsoluteControlA));

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.TransformPoint(AbsoluteControlB), 0.02f);
            Gizmos.DrawLine(transform.TransformPoint(PointB), transform.TransformPoint(AbsoluteControlB));
        }

        private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0;
            p += 3 * uu * t * p1;
            p += 3 * u * tt * p2;
            p += ttt * p3;

            return p;
        }
    }
}
