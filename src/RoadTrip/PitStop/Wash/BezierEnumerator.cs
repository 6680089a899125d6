namespace RoadTrip.PitStop.Wash {
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Walks a curve from its start to its end in evenly spaced steps of t, resolution points for each
    /// unit of the curve's control polygon, and never fewer than its two ends.
    /// </summary>
    public class BezierEnumerator : IEnumerator {
        public BezierEnumerator(BezierCurve curve, float resolution) {
            Curve = curve;
            Count = Mathf.Max(2, Mathf.CeilToInt(resolution * curve.Distance));
            Index = -1;
        }

        public int Count { get; protected set; }
        public int Index { get; protected set; }

        protected BezierCurve Curve { get; set; }

        public Vector2 Current {
            get { return Curve.PointAt(Mathf.Clamp01((float)Index / (Count - 1))); }
        }

        object IEnumerator.Current {
            get { return Current; }
        }

        public bool MoveNext() {
            Index++;
            return Index < Count;
        }

        public void Reset() {
            Index = -1;
        }
    }
}
