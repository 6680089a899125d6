/*
 * Steps through evenly spaced points of a TileCurve over a clamped sub-range of its 0..1
 * parameter; callers call MoveNext before each read of Current, which evaluates the curve on
 * demand.
 */
using System;
using System.Collections;
using UnityEngine;

namespace RoadTrip.Terrain
{
    public class TileCurvePointsEnumerator : IEnumerator
    {
        public TileCurvePointsEnumerator(TileCurve tile, float resolution) : this(tile, resolution, new Vector2(0,1)) {
        }

        public TileCurvePointsEnumerator(TileCurve tile, float resolution, Vector2 range) {
            Range = new Vector2(
                Mathf.Clamp01(range[0]),
                Mathf.Clamp01(range[1])
            );
            // Swapping keeps Range[0] at or below Range[1], so the Count below is never negative.
            if (Range[1] < Range[0]) {
                Range = new Vector2(Range[1], Range[0]);
            }

            // For example, resolution 16, anchors 50 apart and range 0..1 give 800 points; zero
            // distance gives no points.
            Count = Mathf.CeilToInt(resolution * tile.Distance * (Range[1] - Range[0]));
            Index = -1;

            Tile = tile;
        }

        protected int Count {get; set;}
        protected int Index {get; set;}

        protected TileCurve Tile {get; set;}
        protected Vector2 Range { get; set; }

        public virtual object Current {
            get {
                float index = Index;
                // With Count 1, the divisor stays 1, so the single point lands at Range[0];
                // otherwise the last index reaches Range[1] exactly.
                float count = Mathf.Max(1, Count-1);
                float t = Mathf.Lerp(Range[0], Range[1], Mathf.Clamp01(index / count));
                return Tile.PointAt(t);
            }
        }

        public bool MoveNext() {
            Index++;
            if (Index < Count) {
                return true;
            }
            return false;
        }

        public void Reset() {
            Index = -1;
        }
    }
}
