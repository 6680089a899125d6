using UnityEngine;
using TalveLio;
using PelneTra;

namespace RoadTrip.PitStop.Wash
{
    /// <summary>
    /// Script to handle user interactions with in-gameplay soap bubbles (i.e. those created in <see cref="WashSponge"/>).
    /// Implements <see cref="IPooledObject"/> for integration with <see cref="WashSponge.SpawnSoapBubble(Vector3)"/>.
    /// </summary>
    public class WashSoapBubble : MonoBehaviour, IPooledObject
    {
        #region Inspector Members

        [Tooltip("Scales the amount of dirt cleaned by a water drop.  Will decay after use.")]
        [SerializeField, Range(1f, 20f)]
        protected float m_cleaningScale;

        [Tooltip("The downward velocity added to this bubble when hit by a water drop")]
        [SerializeField]
        protected float m_waterSpeed;

        [Tooltip("How quickly this slows down when stuck on a car")]
        [SerializeField, Range(0f, 1f)]
        protected float m_damping;

        [Tooltip("The bubble will pop after a random number of seconds in this range")]
        [SerializeField]
        protected Vector2 m_maxDurationRange;

        [Tooltip("A non-alpha material for better performance on older platforms")]
        [SerializeField]
        protected Material m_slowPlatformMaterial;

        #endregion

        #region Non-Inspector Members

        private Transform m_transform;
        private Renderer m_renderer;

        private WashSceneController m_washSceneController;

        private Rigidbody2D m_rigidbody;
        private Rigidbody2D m_parentRigidbody;

        private bool m_stuckToCar;

        private float m_radius;
        private float m_radiusSquared;

        private const int UPDATE_SKIP = 15;

        #endregion

        #region Properties

        /// <summary>
        /// Velocity this soap bubble should fall from contact with a water drop.  An
        /// immutable property which should never be changed at runtime.
        /// </summary>
        public float WaterSpeed { get { return m_waterSpeed; } }

        /// <summary>
        /// Damping rate of this soap bubble's movement while it is stuck to the car.
        /// An immutable property which should never be changed at runtime.
        /// </summary>
        public float Damping { get { return m_damping; } }

        /// <summary>
        /// Scales the amount of dirt cleaned during a <see cref="WashDirtSplat.Clean(float)"/> event.
        /// </summary>
        public float CleaningScale
        {
            get { return m_cleaningScale; }
            protected set { m_cleaningScale = value; }
        }

        protected Vector2 MaxDurationRange { get { return m_maxDurationRange; } }

        protected Material SlowPlatformMaterial { get { return m_slowPlatformMaterial; } }

        public bool StuckToCar
        {
            get { return m_stuckToCar; }
            set
            {
                if( m_stuckToCar != value )
                {
                    m_stuckToCar = value;

                    if ( m_stuckToCar == false )
                    {
                        Transform.parent = Transform.root;
                    }
                }
            }
        }

        public Transform Transform
        {
            get
            {
                if ( !m_transform )
                {
                    m_transform = GetComponent<Transform>();
                }

                return m_transform;
            }
        }

        private WashSceneController WashSceneController
        {
            get
            {
                if ( !m_washSceneController )
                {
                    m_washSceneController = GetComponentInParent<WashSceneController>();
                }

                return m_washSceneController;
            }
        }

        private Renderer Renderer
        {
            get
            {
                if ( !m_renderer )
                {
                    m_renderer = GetComponentInChildren<Renderer>();
                }

                return m_renderer;
            }
        }

        private Rigidbody2D Rigidbody
        {
            get
            {
                if ( !m_rigidbody )
                {
                    m_rigidbody = GetComponentInChildren<Rigidbody2D>();
                }

                return m_rigidbody;
            }
        }

        public Rigidbody2D ParentRigidbody
        {
            get
            {
                if ( !m_parentRigidbody )
                {
                    m_parentRigidbody = Transform.parent.GetComponentInParent<Rigidbody2D>();
                }

                return m_parentRigidbody;
            }
            protected set { m_parentRigidbody = value; }
        }

        /// <summary>
        /// The initial <see cref="CleaningScale"/> of this specific <see cref="WashSoapBubble"/>.
        /// Required for initial instantiation, but also so that we can reset to that value for our
        /// <see cref="GameObjectPool"/> between uses.
        /// </summary>
        private float InitialCleaningScale { get; set; }

        /// <summary>
        /// Used to emulate gravity and track Y-axis velocity for the vertical slide of
        /// this particular <see cref="WashSoapBubble"/>.  Impacted upon by our immutable
        /// <see cref="Damping"/> property.
        /// </summary>
        private Vector2 Velocity { get; set; }

        /// <summary>
        /// The time after which this bubble pops.
        /// </summary>
        private float LifeEndTime { get; set; }

        public float Radius
        {
            get
            {
                if ( m_radius <= 0f )
                {
                    m_radius = Renderer.bounds.extents.x;
                }

                return m_radius;
            }
            protected set
            {
                m_radius = value;
                m_radiusSquared = value * value;
            }
        }

        /// <summary>
        /// Magnitude of <see cref="Radius"/> when squared for minor efficiency wins.
        /// </summary>
        public float RadiusSquared
        {
            get
            {
                if ( m_radiusSquared <= 0f )
                {
                    m_radiusSquared = Radius * Radius;
                }

                return m_radiusSquared;
            }
        }

        private int UpdateCounter { get; set; }

        #endregion

        #region from Unity Developers

        private void Awake()
        {
            InitialCleaningScale = CleaningScale;
            UpdateCounter = Random.Range( 0, UPDATE_SKIP );
        }

        private void Start()
        {
            if ( DeviceUtil.IsSlowDevice && SlowPlatformMaterial )
            {
                MeshRenderer renderer = GetComponentInChildren<MeshRenderer>();
                renderer.sharedMaterial = SlowPlatformMaterial;
            }
        }

        /// <summary>
        /// Automates re-initialization of members affected by <see cref="OnDisable"/>,
        /// allowing the soap bubble to present seamlessly as it is re-enabled post-
        /// <see cref="OnDisable"/> (caching or otherwise).
        /// </summary>
        private void OnEnable()
        {
            Velocity = Vector2.zero;

            CleaningScale = InitialCleaningScale;

            LifeEndTime = Time.time + Random.Range(
                MaxDurationRange[0], MaxDurationRange[1] );

            StuckToCar = true;
            ParentRigidbody = null;

            Radius = 0f;
        }

        private void FixedUpdate()
        {
            // Decay or fall, depending on whether we're stuck to the car
            if ( StuckToCar )
            {
                Velocity *= 1f - Damping * Time.fixedDeltaTime;
            }
            else
            {
                Velocity += Physics2D.gravity * Time.fixedDeltaTime;
            }

            Transform.position += (Vector3)Velocity * Time.fixedDeltaTime;

            if ( StuckToCar == true )
            {
                if ( ( UpdateCounter++ & UPDATE_SKIP ) == UPDATE_SKIP  )
                {
                    // Detect collisions with outside of car or exits
                    if ( Velocity.y < 0f )
                    {
                        Ray ray = new Ray(Transform.position, Vector3.forward);
                        RaycastHit hit;
                        if ( WashSceneController.CurrentWashingVehicle
                            .MaskCollider.Raycast( ray, out hit, 100 ) == true )
                        {
                            Vector2 testPos = Transform.position;
                            foreach ( CircleCollider2D wheelColl in
                                WashSceneController.CurrentWashingVehicle.WheelColliders )
                            {
                                if ( wheelColl.OverlapPoint( testPos ) == true )
                                {
                                    StuckToCar = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            StuckToCar = false;
                        }
                    }
                }
            }

            // Remove from the game if it's too old or no longer visible
            if ( Time.time > LifeEndTime || !Renderer.isVisible )
            {
                Destroy();
            }

            // Remove from the game when we reach the bottom of the screen
            if ( Transform.position.y <= WashSceneController.FloorY )
            {
                Destroy();
            }
        }

        #endregion

        public void OnWaterDropHit()
        {
            UsedSoapBubble();

            Velocity -= new Vector2( 0f, WaterSpeed );
        }

        public void UsedSoapBubble()
        {
            if ( CleaningScale > 1f )
            {
                CleaningScale = 1f + (CleaningScale - 1f) * 0.8f;
            }
        }

        public void RandomInitialSpeed()
        {
            Velocity = new Vector2( 0f, Random.Range( -0.25f * WaterSpeed, 0f ) );
        }

        #region GameObjectPool

        public GameObjectPool GameObjectPool { get; set; }

        /// <summary>
        /// Such behavior connects IPooledObject to its pool owner.
        /// Reset whatever variables you need on <see cref="OnEnable"/>,
        /// which is called after Destroy.
        /// </summary>
        public void Destroy()
        {
            WashSceneController.Sponge.DestroySoapBubble(this);
        }

        #endregion
    }
}
