namespace RoadTrip.PitStop.Wash {
    using UnityEngine;

    /// <summary>
    /// A curve from its first point to its last, drawn toward the two control points between them.
    /// </summary>
    public class CubicBezierCurve : BezierCurve {
        public CubicBezierCurve() {
            Points = new Vector2[] { new Vector2(0.0f, 0.0f), new Vector2(1.0f / 3.0f, 0.0f), new Vector2(2.0f / 3.0f, 0.0f), new Vector2(1.0f, 0.0f) };
        }

        public override Vector2[] Points { get; protected set; }

        public override Vector2 PointAt(float t) {
            float u = 1.0f - t;
            return u * u * u * Points[0] + 3.0f * u * u * t * Points[1] + 3.0f * u * t * t * Points[2] + t * t * t * Points[3];
        }
    }
}
