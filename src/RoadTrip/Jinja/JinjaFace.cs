/*
 * Animates a face whose parts drift toward a look target and whose two eyes blink at random frame
 * intervals. Callers drive it each frame through UpdateAnchor, TrackLookTarget and UpdateBlink.
 * After Start, nothing moves unless these are called. Start hides the Anchor child. It is enabled
 * only briefly to read its bounds center, and every offset of the Parts child is measured from
 * that point. The children Anchor, Parts, EyeLeft and EyeRight are looked up by name on first use
 * and then cached.
 */
using TalsaVio;
using MelvoRo;
using UnityEngine;

namespace RoadTrip.Jinja
{
    public class JinjaFace : MonoBehaviour
    {
        /// <summary>
        /// Per-axis limits on how far Parts may move from the anchor, applied in ClampPartsOffset.
        /// </summary>
        public Vector2 MotionRange;

        private MeshAnimator m_AnchorAnimator;

        private System.Collections.Generic.List<int> m_BlinkIntervals;

        private System.Collections.Generic.HashSet<MeshAnimator> m_EyeAnimators;

        private Transform m_Parts;

        private Transform m_Transform;

        #region Properties

        private Vector3 Anchor
        {
            get
            {
                // The anchor is enabled just long enough to read its bounds center, then hidden
                // again so it stays invisible as Start left it.
                this.AnchorAnimator.gameObject.SetActive(true);
                var anchor = this.AnchorAnimator.Bounds.center;
                this.AnchorAnimator.gameObject.SetActive(false);
                return anchor;
            }
        }

        private MeshAnimator AnchorAnimator
        {
            get
            {
                m_AnchorAnimator = m_AnchorAnimator ?? this.Transform.Find("Anchor").GetComponent<MeshAnimator>();
                return m_AnchorAnimator;
            }
        }

        private int BlinkIntervalIndex
        {
            get;
            set;
        }

        private System.Collections.Generic.List<int> BlinkIntervals
        {
            get
            {
                if( m_BlinkIntervals == null )
                {
                    m_BlinkIntervals = new System.Collections.Generic.List<int>();
                    // Intervals are counted in UpdateBlink calls. BlinkIntervalIndex starts at 0,
                    // so Start waits 30 before the first blink.
                    m_BlinkIntervals.Add( 30 );
                    m_BlinkIntervals.Add( 90 );
                    m_BlinkIntervals.Add( 180 );
                    m_BlinkIntervals.Add( 240 );
                }
                return m_BlinkIntervals;
            }
        }

        public Camera Camera
        {
            get;
            set;
        }

        private System.Collections.Generic.HashSet<MeshAnimator> EyeAnimators
        {
            get
            {
                if( m_EyeAnimators == null )
                {
                    m_EyeAnimators = new System.Collections.Generic.HashSet<MeshAnimator>();
                    m_EyeAnimators.Add( this.Parts.Find( "EyeLeft" ).GetComponent<MeshAnimator>() );
                    m_EyeAnimators.Add( this.Parts.Find( "EyeRight" ).GetComponent<MeshAnimator>() );
                }
                return m_EyeAnimators;
            }
        }

        private int FramesBeforeBlink
        {
            get;
            set;
        }

        public Transform LookTarget
        {
            get;
            set;
        }

        private Transform Parts
        {
            get
            {
                m_Parts = m_Parts ?? this.Transform.Find( "Parts" );
                return m_Parts;
            }
        }

        private Vector2 PartsOffset
        {
            get
            {
                // Only x and y are kept, and the setter places Parts at the anchor's z.
                return this.Parts.position - this.Anchor;
            }

            set
            {
                this.Parts.position = this.Anchor + (Vector3) value;
            }
        }

        public Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? base.GetComponent<Transform>();
                return m_Transform;
            }
        }

        #endregion

        public void LookForwardImmediate()
        {
            this.PartsOffset = Vector2.zero;
        }

        public void TrackLookTarget()
        {
            var targetOffset = CalculateTargetPartsOffset();
            var k = 0.3f;
            // Covers 30% of the remaining gap per call. For example, going from 0 toward 1 gives
            // 0.3, then 0.51, approaching the target without overshooting.
            this.PartsOffset += k * (targetOffset - this.PartsOffset);
        }

        public void UpdateAnchor( int frame )
        {
            this.AnchorAnimator.Jump( frame );
        }

        public void UpdateBlink()
        {
            // Counts down once per call and fires when the count drops below 1. With an interval
            // of 30, the blink happens on the 30th call.
            if( --this.FramesBeforeBlink < 1 )
            {
                // The int form of Random.Range excludes its upper bound, so the index advances 0
                // to 3 steps. For example, index 1 plus 3 wraps to 0 and picks 30.
                this.BlinkIntervalIndex += UnityEngine.Random.Range(0, this.BlinkIntervals.Count);
                this.BlinkIntervalIndex %= this.BlinkIntervals.Count;
                this.FramesBeforeBlink = this.BlinkIntervals[this.BlinkIntervalIndex];
                foreach (var animator in this.EyeAnimators)
                {
                    animator.Play(0);
                }
            }
        }

        #region MonoBehaviour Methods

        private void Start()
        {
            this.AnchorAnimator.gameObject.SetActive(false);
            this.FramesBeforeBlink = BlinkIntervals[this.BlinkIntervalIndex];
        }

        #endregion

        #region Implementation

        private Vector2 CalculateTargetPartsOffset()
        {
            // With no look target the offset is zero, so TrackLookTarget eases Parts back to the
            // anchor.
            var targetPosition = this.LookTarget ? this.LookTarget.position : this.Parts.position;
            var positionOffset = (Vector2) (targetPosition - this.Parts.position);
            var k = 0.1f;
            // Only 10% of the x/y distance is used before clamping.
            return ClampPartsOffset( k * positionOffset );
        }

        private Vector2 ClampPartsOffset( Vector2 offset )
        {
            var magnitude = offset.magnitude;
            var x = this.MotionRange.x * offset.x / magnitude;
            var y = this.MotionRange.y * offset.y / magnitude;
            // A zero offset gives 0/0, which is NaN. The limit is then zeroed and the zero offset
            // is returned unchanged.
            if( float.IsNaN( x ) || float.IsNaN( y ) )
            {
                x = y = 0;
            }

            // Scales each axis of the unit direction by MotionRange. With MotionRange (2,1) and
            // offset (3,4), magnitude is 5, x is 1.2 and y is 0.8, so the limit is about 1.44 and
            // the offset shrinks to about (0.87, 1.15). Shorter offsets pass through unchanged.
            var maxMagnitude = Mathf.Sqrt( x * x + y * y );
            offset *= (magnitude > maxMagnitude ? maxMagnitude / magnitude : 1);

            return offset;
        }

        #endregion
    }
}
