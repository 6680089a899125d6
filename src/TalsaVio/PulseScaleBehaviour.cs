using UnityEngine;

namespace TalsaVio
{
    /// <summary>
    /// A pulse of the transform's scale for as long as the behaviour is enabled: each period it swells smoothly
    /// by AmplitudeInPercent of InitialScale and comes back to it. Disabling stops it where it is; whoever
    /// disables it puts InitialScale back.
    /// </summary>
    public class PulseScaleBehaviour : MonoBehaviour
    {
        #region Properties
        public float AmplitudeInPercent
        {
            get { return m_AmplitudeInPercent; }
            set { m_AmplitudeInPercent = value; }
        }

        public int PeriodInFrames
        {
            get { return m_PeriodInFrames; }
            set { m_PeriodInFrames = value; }
        }

        /// <summary>
        /// The scale at rest, taken on Awake and on Init.
        /// </summary>
        public Vector3 InitialScale { get; private set; }

        public Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }
        #endregion

        #region Member Variables
        [SerializeField]
        private float m_AmplitudeInPercent = 15f;
        [SerializeField]
        private int m_PeriodInFrames = 45;

        private Transform m_Transform;
        private int m_Frame;
        #endregion

        #region Class Methods
        public void Init()
        {
            InitialScale = Transform.localScale;
        }
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            Init();
        }

        private void OnEnable()
        {
            m_Frame = 0;
        }

        private void Update()
        {
            int period = Mathf.Max(1, PeriodInFrames);
            m_Frame = (m_Frame + 1) % period;
            float swell = (1f - Mathf.Cos(2f * Mathf.PI * m_Frame / period)) / 2f;
            Transform.localScale = InitialScale * (1f + swell * AmplitudeInPercent / 100f);
        }
        #endregion
    }
}
