/*
 * Animates a bubble that grows to a random size, wobbles its width and height in opposite
 * directions on a sine, and rises with a random lift damped by friction. After a random number of
 * frames it shrinks and reports itself through ExpireAction. Init runs on every OnEnable, so a
 * re-enabled bubble starts fresh. All timing counts frames, not seconds.
 */
using System;
using UnityEngine;


namespace RoadTrip.Driving.Bathtub
{
    public class BathtubBubble : MonoBehaviour
    {
        private Renderer m_Renderer;
        private Transform m_Transform;

        /// <summary>
        /// This must be assigned before the bubble expires, because CheckExpired invokes it
        /// directly.
        /// </summary>
        public Action<BathtubBubble> ExpireAction { get; set; }

        public Renderer Renderer {
            get {
                m_Renderer = m_Renderer ?? GetComponent<Renderer>();
                return m_Renderer;
            }
        }

        public Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        /// <summary>
        /// World units per frame. It can be set from outside to push the bubble, and lift and
        /// friction then act on it each frame.
        /// </summary>
        public Vector3 Velocity { get; set; }

        private int FrameCount { get; set; }

        private float Friction {
            // Lift is added and then the total is multiplied by 0.88, so speed settles at 0.88 ×
            // lift / 0.12. For example, a lift of 0.001 settles at about 0.0073 units per frame.
            get { return 0.88f; }
        }

        private int Lifetime { get; set; }

        private float Lift { get; set; }

        private float BaseScale { get; set; }

        private float BaseScaleResponse {
            get { return 0.1f; }
        }

        private float TargetScale { get; set; }

        private float SquishAmplitude {
            get { return 0.1f; }
        }

        private float SquishFactor { get; set; }

        private int SquishPeriod { get; set; }

        private int SquishPhase { get; set; }

        #region Unity

        protected void OnEnable()
        {
            Init();
        }

        protected void Update()
        {
            FrameCount++;
            UpdatePosition();
            UpdateScale();
            CheckExpired();
        }

        #endregion

        #region Movement

        private void Init()
        {
            this.BaseScale = 0f;
            this.SquishFactor = 1f;
            this.FrameCount = 0;
            this.Lifetime = RandomLifetime();
            this.SquishPeriod = RandomSquishPeriod();
            // This must come after SquishPeriod is set, because the phase is drawn from the range
            // zero to the period.
            this.SquishPhase = RandomSquishPhase();
            this.TargetScale = RandomTargetScale();
            this.Lift = RandomLift();
            this.Velocity = Vector3.zero;
            ApplyScale();
        }

		private void UpdatePosition()
		{
			ApplyLift();
			ApplyFriction();
			ApplyVelocity();
		}

		private void ApplyLift()
		{
			Velocity += Lift * Vector3.up;
		}

		private void ApplyFriction()
		{
			Velocity *= Friction;
		}

		private void ApplyVelocity()
		{
            Transform.position += Velocity;
		}

        private float RandomLift()
        {
            return UnityEngine.Random.Range(0.0003f, 0.0012f);
        }

        #endregion

        #region Scaling

        private void UpdateScale()
        {
            this.UpdateBaseScale();
            this.UpdateSquishFactor();
            this.ApplyScale();
        }

        private void UpdateBaseScale()
        {
            // Once FrameCount reaches Lifetime, the target drops to zero for good. BaseScale
            // closes 10% of the gap each frame, so a scale of 1 falls below 0.01 after 44 frames
            // (0.9^44 ≈ 0.0097).
            this.TargetScale = this.FrameCount < this.Lifetime ? this.TargetScale : 0f;
            this.BaseScale += this.BaseScaleResponse * (this.TargetScale - this.BaseScale);
        }

        private void UpdateSquishFactor()
        {
            // This keeps SquishFactor between 0.9 and 1.1, cycling once every SquishPeriod frames.
            this.SquishFactor = 1f + this.SquishAmplitude * Mathf.Sin(2f * Mathf.PI * (this.FrameCount + this.SquishPhase) / (1f * this.SquishPeriod));
        }

        private void ApplyScale()
        {
            var localScale = this.BaseScale * Vector3.one;
            // Dividing x and multiplying y makes the bubble taller and narrower when the factor is
            // above 1, and the reverse when it is below 1.
            localScale.x /= this.SquishFactor;
            localScale.y *= this.SquishFactor;
            this.Transform.localScale = localScale;
        }

        private int RandomSquishPeriod()
        {
            // The integer Range excludes its upper bound, so the period is 35 to 39 frames.
            return UnityEngine.Random.Range(35, 40);
        }

        private int RandomSquishPhase()
        {
            return UnityEngine.Random.Range(0, this.SquishPeriod);
        }

        private float RandomTargetScale()
        {
            return UnityEngine.Random.Range(0.5f, 1.25f);
        }

        #endregion

        #region Expiry

        private void CheckExpired()
        {
            // On its first frame the bubble has not been drawn yet, so it cannot have been seen.
            if (this.FrameCount == 1 || this.Renderer.isVisible)
            {
                if (this.FrameCount < this.Lifetime)
                {
                    return;
                }
                if (this.BaseScale > 0.01f)
                {
                    return;
                }
            }
            this.ExpireAction.Invoke(this);
        }

        private int RandomLifetime()
        {
            // The lifetime is 80 to 99 frames, because the upper bound is excluded.
            return UnityEngine.Random.Range(80, 100);
        }

        #endregion Expiry
    }
}
