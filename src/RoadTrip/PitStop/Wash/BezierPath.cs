namespace RoadTrip.PitStop.Wash {
    using System.Collections.Generic;
    using UnityEngine;

    public class BezierPath {
        public BezierCurve[] CurveCopy { get { return Curves != null ? Curves.ToArray() : new BezierCurve[0]; } }
        protected List<BezierCurve> Curves { get; set; }

        public Vector2[] Points {
            get {
                List<Vector2> points = new List<Vector2>();
                // Shared joint points appear once: two 4-point curves give 7 points.
                for (int i = 0; Curves != null && i < Curves.Count; ++i) {
                    points.AddRange(Curves[i].Points);

                    // Remove last point for middle curves (to avoid duplicates)
                    if (i < Curves.Count - 1) {
                        points.RemoveAt(points.Count - 1);
                    }
                }
                return points.ToArray();
            }
        }

        public int AddCurve(BezierCurve curve) {
            // The first curve keeps its position and starts at path index 0.
            if (Curves == null || Curves.Count == 0) {
                Curves = new List<BezierCurve>();
                Curves.Add(curve);
                return 0;
            }

            BezierCurve lastCurve = Curves[Curves.Count - 1];
            Curves.Add(curve);

            // Move points for G0 continuity

            Vector2 offset = lastCurve.Points[lastCurve.PointCount - 1] - curve.Points[0];
            for (int i = 0; i < curve.PointCount; ++i) {
                curve.Points[i] += offset;
            }

            // The new first tangent repeats the previous curve's end tangent, so the joint is
            // smooth. Example: a previous end (4,0) with handle (3,0) puts the new handle at
            // (5,0).
            Vector2 lastSecondTangent = lastCurve.Points[lastCurve.PointCount - 1] - lastCurve.Points[lastCurve.PointCount - 2];
            curve.Points[1] = curve.Points[0] + lastSecondTangent;

            // Returns the path index of the new curve's first point. Example: adding a 4-point
            // curve after a 4-point curve gives 7 - 4 = 3, the shared joint.
            return this.Points.Length - curve.PointCount;
        }

        public void MovePoint(int pointIdx, Vector2 newPosition) {
            // Find owner curve
            int curveIdx;
            int curvePointIdx = 0;
            int currPointIdx = 0;
            for (curveIdx = 0; curveIdx < Curves.Count; ++curveIdx) {     
                // Later curves add PointCount - 1 points because they share their start with the
                // previous curve's end. An index on a joint resolves to the earlier curve's last
                // point, so the last-point branch below updates the next curve. pointIdx must be
                // below Points.Length, or Curves[curveIdx] goes out of range.
                if(currPointIdx + Curves[curveIdx].PointCount > pointIdx) {
                    curvePointIdx = pointIdx - currPointIdx;
                    break;
                }                                                
                currPointIdx += Curves[curveIdx].PointCount - 1;
            }

            // Move this curve's point
            BezierCurve currCurve = Curves[curveIdx];
            // The delta is taken before the overwrite so the neighbouring tangent points can
            // follow by the same amount.
            Vector2 currCurveMove = newPosition - currCurve.Points[curvePointIdx];
            currCurve.Points[curvePointIdx] = newPosition;

            // If point was first in curve...
            if(curvePointIdx == 0) {
                // Move first tangent point by same vector (continuity)
                currCurve.Points[1] += currCurveMove;
                // If there is a previous curve...
                if(curveIdx > 0) {
                    // Move previous curve point by same vector (continuity)
                    BezierCurve prevCurve = Curves[curveIdx - 1];
                    prevCurve.Points[prevCurve.PointCount - 1] = newPosition;
                    prevCurve.Points[prevCurve.PointCount - 2] += currCurveMove;
                }                
            // Else if it was point 1  (first tangent) in curve
            } else if (curvePointIdx == 1 && curveIdx > 0) {
                // (G1 continuenow! Assume collinear, and use distance from curve start point
                Vector2 tangentPosition = currCurve.Points[0] - newPosition;
                // Set both tangents on previous curve by using that vector
                BezierCurve prevCurve = Curves[curveIdx - 1];
                prevCurve.Points[prevCurve.PointCount - 1] = currCurve.Points[0]; // Set last position - we could be first in curve (so not done!)
                prevCurve.Points[prevCurve.PointCount - 2] = currCurve.Points[0] + tangentPosition;
            }

            // If point was last in curve...
            if (curvePointIdx == currCurve.PointCount - 1) {
                // Move sencond-last tangent point by same vector (continuity)
                currCurve.Points[curvePointIdx - 1] += currCurveMove;
                // If there is a next curve...
                if (curveIdx < Curves.Count - 1) {
                    // Move next curve point by same vector (continuity)
                    BezierCurve nextCurve = Curves[curveIdx + 1];
                    nextCurve.Points[0] = newPosition;
                    nextCurve.Points[1] += currCurveMove;
                }
            // Else if it was second-last point  (last tangent) in curve
            } else if (curvePointIdx == currCurve.PointCount - 2 && curveIdx < Curves.Count -1) {
                // Assume collinear, and use distance from curve end point
                Vector2 tangentPosition = currCurve.Points[currCurve.PointCount - 1] - newPosition;
                // Set both tangents on next curve by using that vector
                BezierCurve nextCurve = Curves[curveIdx + 1];
                nextCurve.Points[0] = currCurve.Points[currCurve.PointCount - 1]; // Set last position - we could be last in curve (so not done!)
                nextCurve.Points[1] = currCurve.Points[currCurve.PointCount - 1] + tangentPosition;
            }
        }
    }
}
