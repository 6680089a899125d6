using UnityEngine;

namespace TalsaVio
{
    /// <summary>
    /// A bounce of the transform's scale: Trigger pops it by AmplitudeInPercent of InitialScale, and a damped
    /// spring (Strength, Damping) pulls it back over DurationInFrames frames. The behaviour is enabled while it
    /// bounces; at the end it puts InitialScale back and disables itself.
    /// </summary>
    public class BounceScaleBehaviour : MonoBehaviour
    {
        #region Properties
        public float AmplitudeInPercent
        {
            get { return m_AmplitudeInPercent; }
            set { m_AmplitudeInPercent = value; }
        }

        public int DurationInFrames
        {
            get { return m_DurationInFrames; }
            set { m_DurationInFrames = value; }
        }

        /// <summary>
        /// The share of the spring's speed that is lost each frame.
        /// </summary>
        public float Damping
        {
            get { return m_Damping; }
            set { m_Damping = value; }
        }

        /// <summary>
        /// How hard the spring pulls the scale back towards InitialScale each frame.
        /// </summary>
        public float Strength
        {
            get { return m_Strength; }
            set { m_Strength = value; }
        }

        /// <summary>
        /// The scale at rest, taken on Awake and on Init.
        /// </summary>
        public Vector3 InitialScale { get; private set; }
        #endregion

        #region Member Variables
        [SerializeField]
        private float m_AmplitudeInPercent = 15f;
        [SerializeField]
        private int m_DurationInFrames = 30;
        [SerializeField]
        private float m_Damping = 0.3f;
        [SerializeField]
        private float m_Strength = 0.2f;

        private int m_FramesLeft;
        private float m_Offset;
        private float m_Speed;
        #endregion

        #region Class Methods
        public void Init()
        {
            InitialScale = transform.localScale;
        }

        /// <summary>
        /// Starts the bounce over from its full amplitude, even in the middle of one.
        /// </summary>
        public void Trigger()
        {
            m_FramesLeft = DurationInFrames;
            m_Offset = AmplitudeInPercent / 100f;
            m_Speed = 0f;
            enabled = true;
        }

        /// <summary>
        /// Puts the scale back at rest and stops.
        /// </summary>
        protected void Settle()
        {
            m_FramesLeft = 0;
            ApplyOffset(0f);
            enabled = false;
        }

        /// <summary>
        /// Sets the scale to InitialScale grown by the given share of it.
        /// </summary>
        protected virtual void ApplyOffset(float offset)
        {
            transform.localScale = InitialScale * (1f + offset);
        }
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            Init();
        }

        private void Update()
        {
            if (m_FramesLeft <= 0)
            {
                Settle();
                return;
            }

            m_FramesLeft--;
            ApplyOffset(m_Offset);
            m_Speed = (m_Speed - m_Offset * Strength) * (1f - Damping);
            m_Offset += m_Speed;
        }
        #endregion
    }
}
