/*
 * Base for 2D curves defined by an array of points and sampled through PointAt.
 */
namespace RoadTrip.PitStop.Wash {
    using UnityEngine;

    public abstract class BezierCurve {
        public abstract Vector2[] Points { get; protected set; }

        public virtual float Distance {
            get {
                // Sum Distance to previous point for all points (excluding first)
                float distance = 0.0f;
                // Sums the straight segments between consecutive points. For example, (0,0),
                // (3,4), (3,10) gives 5 + 6 = 11, and fewer than two points give 0.
                for (int i = 1; i < PointCount; ++i) {
                    distance += (Points[i] - Points[i - 1]).magnitude;
                }
                return distance;
            }
        }
        public virtual int PointCount { get { return Points.Length; } }

        public abstract Vector2 PointAt(float t);
    }
}
