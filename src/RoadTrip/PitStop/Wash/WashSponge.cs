/*
 * Runs the draggable sponge of the wash minigame as a small state machine: Update polls the
 * current State each frame, and SetState performs the entry actions for each transition. A touch
 * picks the sponge up, a drag moves it, and a tap sends it along a generated auto-apply path;
 * after a drag or an auto-apply it eases back to the bucket, which is its parent transform. While
 * dragging or auto-applying, ApplyBubbles raycasts onto the vehicle's mask collider, spawns pooled
 * WashSoapBubble objects along the swept path, cleans dirt splats there and emits falling drips. A
 * bubble that ends calls back into DestroySoapBubble, which spawns a pooled pop effect and returns
 * the bubble to its pool. Both pools are created when the sponge first enters WaitingInBucket,
 * which OnEnable triggers, so every spawn depends on OnEnable having already run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SagoNavigation;
using JalteTra;
using TalveLio;
using PelneTra;
using Touch = PelneTra.Touch;

namespace RoadTrip.PitStop.Wash
{
    /// <summary>
    /// Script to handle all user interactions with the sponge in the Wash minigame.
    /// To configure the interactive bounds of the sponge, attach a <see cref="TouchAreaObserver" />
    /// to the GameObject and set its <see cref="TouchAreaObserver.TouchBounds"/> appropriately.
    /// </summary>
    public class WashSponge : MonoBehaviour
    {
        #region Inspector Members

        /// <summary>
        /// Pooled prefab for bubbles; each instance must carry a WashSoapBubble, because
        /// SpawnSoapBubble and SpawnDrip fetch it with GetComponent and use it straight away.
        /// </summary>
        [SerializeField]
        protected GameObject m_soapBubblePrefab;

        /// <summary>
        /// Bubbles per world unit of sponge travel over the car. Spawn points are spaced 1/rate
        /// apart, and this value also scales the side jitter in ApplyBubbles.
        /// </summary>
        [SerializeField]
        protected float m_soapBubbleEmissionRate;

        [SerializeField]
        protected int m_bubblePoolSize;

        [SerializeField]
        protected Vector2 m_soapBubbleScaleRange;

        /// <summary>
        /// Drips per second added to BubbleDripAccumulator. ApplyBubbles adds it again for every
        /// spawn step, so drips come out faster while the sponge moves.
        /// </summary>
        [SerializeField]
        protected float m_soapBubbleDripRate;

        [SerializeField]
        protected GameObject m_soapBubblePopPrefab;

        /// <summary>
        /// Amount handed to WashDirtSplat.Clean for every cleaning point that falls inside a
        /// splat's radius.
        /// </summary>
        [SerializeField]
        protected float m_cleanValue;

        #endregion

        #region Non-Inspector Members

        private Transform m_transform;
        private TouchArea m_touchArea;

        private WashSceneController m_washSceneController;

        /// <summary>
        /// SmoothDamp velocity for the pulse and for the scale's return to normal. It is zeroed
        /// when pulsing starts.
        /// </summary>
        private Vector3 m_scaleVelocity;
        /// <summary>
        /// Angular velocity state kept between frames by RotateTowards, and shared by every state
        /// that rotates the sponge.
        /// </summary>
        private float m_angularVelocity;

        /// <summary>
        /// Measured in pixels against Touch.DistanceMovedInPixels. A release that moved less than
        /// this counts as a tap.
        /// </summary>
        private const float MAX_TOUCH_DISTANCE = 10f;
        private const float SMOOTH_TIME_NONDRAG = 0.2f;
        private const float SMOOTH_TIME_DRAG = 0.1f;
        private const float SMOOTH_TIME_AUTOAPPLY = 0.125f;

        private AudioSet m_AudioSet;
        /// <summary>
        /// Tracks whether "Scrub Loop" has been faded in, so ApplyBubbles fades it in only once and
        /// ReturningToBucket fades it out only once.
        /// </summary>
        private bool m_scrubLoopPlaying;
                
        #endregion

        #region Properties

        protected GameObject SoapBubblePrefab { get { return m_soapBubblePrefab; } }

        /// <summary>
        /// The number of soap bubbles produced every distance units the sponge covers
        /// </summary>
        protected float SoapBubbleEmissionRate { get { return m_soapBubbleEmissionRate; } }

        /// <summary>
        /// Pool size of soap bubbles and soap bubble pops, pre-pooled at runtime.
        /// </summary>
        protected int SoapBubblePoolSize { get { return m_bubblePoolSize; } }

        /// <summary>
        /// Variable seed for <see cref="WashSoapBubble"/> scaling during pooled and instantiated
        /// <see cref="GameObject"/>s.  Serves as a min-max distance of Scale.X = Scale.Y.
        /// </summary>
        protected Vector2 SoapBubbleScaleRange
        {
            get { return m_soapBubbleScaleRange; }

            set { m_soapBubbleScaleRange = value; }
        }

        protected float SoapBubbleDripRate { get { return m_soapBubbleDripRate; } }

        protected GameObject SoapBubblePopPrefab { get { return m_soapBubblePopPrefab; } }

        protected float CleanValue { get { return m_cleanValue; } }

        /// <summary>
        /// Touch can be null
        /// </summary>
        public Touch Touch { get; private set; }

        /// <summary>
        /// The first read creates and configures a TouchArea if none is present, makes sure a
        /// TouchAreaObserver exists, and wires its TouchDownDelegate to OnTouchDown. Touch input
        /// therefore only starts arriving after something reads this property, which OnEnable does.
        /// </summary>
        public TouchArea TouchArea
        {
            get
            {
                if ( !m_touchArea )
                {
                    m_touchArea = gameObject.GetComponent<TouchArea>();
                    if ( !m_touchArea )
                    {
                        m_touchArea = gameObject.AddComponent<TouchArea>();
                        m_touchArea.Camera = Camera.main;
                        m_touchArea.TouchAnywhere = false;
                        m_touchArea.UseRendererBounds = true;
                        m_touchArea.UseUnboundTouches = true;

                        // Higher priority than other objects.
                        // Sponge intersects the bucket area.
                        m_touchArea.Priority = -1;
                    }

                    TouchAreaObserver observer = gameObject.GetComponent<TouchAreaObserver>();
                    if ( !observer )
                    {
                        observer = gameObject.AddComponent<TouchAreaObserver>();
                    }

                    // This assignment runs whenever the field needs filling, not only when the
                    // components are newly added, so an existing observer is also hooked up.
                    observer.TouchDownDelegate = OnTouchDown;
                }

                return m_touchArea;
            }
        }

        /// <summary>
        /// Sponge offset from touch position
        /// </summary>
        protected Vector3 TouchOffset { get; set; }

        /// <summary>
        /// Always zero. In Dragging, the grab offset is smoothed toward this value so the sponge
        /// slides under the finger.
        /// </summary>
        private Vector2 TouchOffsetTarget { get { return Vector2.zero; } }


        /// <summary>
        /// Velocity of TouchOffset, for damping
        /// </summary>
        protected Vector2 TouchOffsetVelocity { get; set; }

        public Vector3 Position
        {
            get
            {
                return Transform.position;
            }
            set
            {
                Transform.position = value;
            }
        }

        public float Rotation
        {
            get
            {
                return Transform.eulerAngles.z;
            }
            set
            {
                Transform.eulerAngles = new Vector3( 0f, 0f, value );
            }
        }

        /// <summary>
        /// SmoothDamp velocity for MoveTowards, carried over between frames and between states.
        /// </summary>
        public Vector3 Velocity { get; set; }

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

        public Camera Camera
        {
            get
            {
                return TouchArea.Camera;
            }
        }

        private WashSceneController WashSceneController
        {
            get
            {
                if ( !m_washSceneController )
                {
                    m_washSceneController =
                        GetComponentInParent<WashSceneController>();
                }

                return m_washSceneController;
            }
        }

        private State CurrentState { get; set; }

        /// <summary>
        /// Should be the current <see cref="Time.time"/> whenever <see cref="SetState(State)"/> changes
        /// the <see cref="CurrentState"/>.
        /// </summary>
        private float CurrentStateStartTime { get; set; }

        private State PreviousState { get; set; }

        private Vector3 InitialScale { get; set; }

        private bool IsPulsing { get; set; }

        /// <summary>
        /// Fractional bubble count still owed from earlier movement. ApplyBubbles subtracts whole
        /// loop steps from it, so it can go slightly negative and carry a debt into the next frame.
        /// </summary>
        private float BubbleApplyAccumulator { get; set; } = 0f;

        private Vector3 LastApplyBubblesPosition { get; set; }

        /// <summary>
        /// False when the sponge was not over the car on the previous call. No trail is then drawn
        /// from a stale point across the gap.
        /// </summary>
        private bool LastApplyBubblesValid { get; set; } = false;

        private float BubbleDripAccumulator { get; set; } = 0f;

        protected GameObjectPool BubblePool { get; set; } = null;

        /// <summary>
        /// Holds only bubbles spawned by SpawnSoapBubble. Drips are not added, and ApplyBubbles
        /// uses this set to decide whether an area is already covered.
        /// </summary>
        public HashSet<WashSoapBubble> ActiveBubbles { get; protected set; } = null;

        public bool HasActiveBubbles
        {
            get { return ActiveBubbles != null && ActiveBubbles.Count > 0; }
        }

        protected GameObjectPool BubblePopPool { get; set; } = null;

        /// <summary>
        /// World-space renderer bounds captured once in OnEnable. ApplyBubbles uses them to size
        /// the side offsets and the drip spread.
        /// </summary>
        private Bounds Bounds { get; set; }

        private List<SpongeKeyframe> AutoApplyKeys { get; set; }

        private int CurrentAutoApplyKey { get; set; }

        public AudioSet AudioSet
        {
            get
            {
                m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }
        #endregion

        #region SpongeKeyframe

        private class SpongeKeyframe
        {
            public Vector3 Position { get; set; }
            public float Rotation { get; set; }
        }

        #endregion

        #region From the Unity Developers

        /// <summary>
        /// Reading TouchArea here sets up the touch components. InitialScale is taken before
        /// SetState starts the pulse, which scales relative to it.
        /// </summary>
        private void OnEnable()
        {
            TouchArea.enabled = true;

            // Captures the scale the pulse oscillates around; OnDisable restores it.
            InitialScale = Transform.localScale;
            SetState( State.WaitingInBucket );
            var renderer = GetComponentInChildren<Renderer>();
            Bounds = renderer.bounds;
        }

        /// <summary>
        /// Restores the captured scale so a disable mid-pulse does not leave the sponge stretched.
        /// </summary>
        private void OnDisable()
        {
            Transform.localScale = InitialScale;
        }

        /// <summary>
        /// UpdatePulse runs every frame in every state. It either animates the pulse or eases the
        /// scale back to InitialScale.
        /// </summary>
        private void Update()
        {
            UpdatePulse();

            switch ( CurrentState )
            {
            case State.Unknown:
                break;
            case State.WaitingInBucket:
                if ( Touch != null )
                {
                    SetState( State.Dragging );
                }
                break;
            // The bucket is the sponge's parent, so the sponge seeks Transform.parent.position
            // until IsAtBucket reports a local position near zero.
            case State.ReturningToBucket:
                if (m_scrubLoopPlaying) {
                    AudioSet.FadeOut("Scrub Loop", 0.5f);
                    m_scrubLoopPlaying = false;
                }
                RotateTowards( 0f );
                MoveTowards( Transform.parent.position );
                if ( IsAtBucket() )
                {
                    AudioSet.Play("Drop Sponge");
                    SetState( State.WaitingInBucket );
                }
                break;
            case State.Dragging:
                // A touch that is lost or finished ends the drag. A short release counts as a tap.
                // A tap that ends a drag which interrupted an auto-apply stops the auto-apply and
                // sends the sponge home; any other tap starts an auto-apply.
                if ( Touch == null || Touch.IsCancelledOrEnded )
                {
                    // Got to be tap to auto-apply
                    if ( Touch.DistanceMovedInPixels < MAX_TOUCH_DISTANCE )
                    {
                        if ( PreviousState == State.AutoApply )
                        {
                            SetState( State.ReturningToBucket );
                        }
                        else
                        {
                            SetState( State.AutoApply );
                        }
                    }
                    else
                    {
                        SetState( State.ReturningToBucket );
                    }
                }
                else
                {
                    // Touch still active: straighten the sponge, shrink the grab offset, and
                    // follow the finger.
                    RotateTowards( 0f );

                    // Pull offset towards 0
                    Vector3 velocity = TouchOffsetVelocity;
                    // SmoothDamp needs a ref variable, so the Vector2 property is copied into a
                    // local and written back afterwards.
                    TouchOffset = (Vector2)Vector3.SmoothDamp( TouchOffset,
                        TouchOffsetTarget,
                        ref velocity, SMOOTH_TIME_NONDRAG );
                    TouchOffsetVelocity = velocity;

                    {
                        Vector3 targetPosition = TouchToWorldPoint( Touch );
                        targetPosition += TouchOffset;
                        MoveTowards( targetPosition,
                            smoothTime: SMOOTH_TIME_DRAG );
                    }

                    ApplyBubbles();
                }
                break;
            // A new touch during auto-apply takes over as a drag, because OnTouchDown has already
            // set Touch.
            case State.AutoApply:
                if ( Touch != null )
                {
                    SetState( State.Dragging );
                }
                else
                {
                    // Move towards target position
                    UpdateAutoApply();
                    ApplyBubbles();
                }

                break;
            case State.Exiting:
                break;
            default:
                Debug.LogWarning( "Unhandled set state: " + CurrentState,
                    this );
                break;
            }
        }

        /// <summary>
        /// Unity editor Reset defaults. Pool size 100 and emission rate 3 mean three spawn steps
        /// per unit of travel.
        /// </summary>
        private void Reset()
        {
            m_soapBubbleScaleRange = new Vector2( 0.8f, 1.2f );
            m_soapBubbleEmissionRate = 3f;
            m_bubblePoolSize = 100;
            m_cleanValue = 0.01f;
        }

        #endregion

        /// <summary>
        /// A request for the state already current is ignored, so entry actions never run twice.
        /// Dragging is refused without a touch, and in that case the state stays as it was.
        /// </summary>
        private void SetState( State newState )
        {
            if ( newState == CurrentState )
            {
                return;
            }

            if ( newState == State.Dragging )
            {
                if ( Touch == null )
                {
                    Debug.LogWarning(
                        string.Format( "Cannot switch to {0} if Touch is null",
                            newState ), this );
                    return;
                }
            }

            // PreviousState is recorded before switching. Dragging uses it to tell a tap that ends
            // an auto-apply from a tap that starts one.
            PreviousState = CurrentState;
            CurrentState = newState;
            CurrentStateStartTime = Time.time;

            switch ( CurrentState )
            {
            case State.Unknown:
                break;
            case State.WaitingInBucket:
                // Pools are created lazily here, so the first entry into this state, from
                // OnEnable, is what makes bubble spawning possible.
                InitializeBubblePool();
                Touch = null;
                StartPulse();
                break;
            case State.ReturningToBucket:
                Touch = null;
                StopPulse();
                break;
            case State.Dragging:
                StopPulse();
                break;
            case State.AutoApply:
                Touch = null;
                StopPulse();
                // The keyframe path is rebuilt on every entry, so each auto-apply takes a new
                // random route.
                GenerateRandomAutoApply();
                break;
            case State.Exiting:
                Touch = null;
                if ( SceneNavigator.Instance != null )
                {
                    WashSceneController.NavigateToAutoExitScene();
                }
                else
                {
                    Debug.LogError( "Couldn't find scene navigator in " + this.name,
                        this );
                    // Without a navigator the sponge falls back to returning to the bucket rather
                    // than staying in Exiting.
                    SetState( State.ReturningToBucket );
                }
                break;
            default:
                Debug.LogWarning( "Unhandled set state: " + CurrentState,
                    this );
                break;
            }
        }

        /// <summary>
        /// Zeroing the scale velocity only on a real start keeps a running pulse from being reset.
        /// </summary>
        private void StartPulse()
        {
            if ( !IsPulsing )
            {
                IsPulsing = true;
                m_scaleVelocity = Vector3.zero;
            }
        }

        private void StopPulse()
        {
            IsPulsing = false;
        }

        /// <summary>
        /// PULSE_PERIOD is half the cycle: sin(pi*t/0.5) repeats every second. Scale ranges from
        /// 0.9 to 1.1 of InitialScale, with time counted from the last state change. Example: 0.25
        /// s after entering, theta is pi/2, giving 1.1x. The pulse is suppressed while bubbles are
        /// active.
        /// </summary>
        private void UpdatePulse()
        {
            const float PULSE_PERIOD = 0.5f;
            const float PULSE_AMP = 0.1f;

            if ( IsPulsing && !HasActiveBubbles )
            {
                float theta = Mathf.PI * ( Time.time - CurrentStateStartTime ) /
                    PULSE_PERIOD;
                float scaleFactor = 1f + Mathf.Sin( theta ) * PULSE_AMP;
                Transform.localScale = scaleFactor * InitialScale;
            }
            else
            {
                Transform.localScale = Vector3.SmoothDamp(
                    Transform.localScale, InitialScale, ref m_scaleVelocity,
                    SMOOTH_TIME_NONDRAG );
            }
        }

        /// <summary>
        /// Only the first touch is taken. The offset keeps the sponge where it was grabbed instead
        /// of snapping its centre to the finger.
        /// </summary>
        private void OnTouchDown( TouchArea touchArea, Touch touch )
        {
            if ( Touch == null )
            {
                Touch = touch;
                TouchOffset = Position - TouchToWorldPoint( touch );
                TouchOffsetVelocity = Vector2.zero;
                AudioSet.Play("Pick Up Sponge");
                SetState( State.Dragging );
            }
        }

        /// <summary>
        /// At the bucket when within about 0.0316 units of the parent (squared distance 0.001) and
        /// within half a degree of upright.
        /// </summary>
        private bool IsAtBucket()
        {
            return ((Vector2)Transform.localPosition).sqrMagnitude <
                0.001f &&
                Mathf.Abs( Mathf.DeltaAngle( Rotation, 0f ) ) < 0.5f;
        }

        /// <summary>
        /// The target keeps the sponge's own z, so smoothing acts only in the screen plane and the
        /// sponge's depth never changes.
        /// </summary>
        private void MoveTowards( Vector3 targetPosition,
            float smoothTime = SMOOTH_TIME_NONDRAG )
        {
            Vector3 velocity = Velocity;
            targetPosition.z = Position.z;

            Position = Vector3.SmoothDamp( Position, targetPosition,
                ref velocity, smoothTime );

            Velocity = velocity;
        }

        private void MoveInstant( Vector3 targetPosition )
        {
            targetPosition.z = Position.z;
            Position = targetPosition;
        }

        /// <summary>
        /// Uses SmoothDampAngle so targets across the 0/360 wrap take the short way; the smoothing
        /// time is fixed at 0.25 s.
        /// </summary>
        private void RotateTowards( float angle )
        {
            Rotation = Mathf.SmoothDampAngle( Rotation, angle,
                ref m_angularVelocity, 0.25f );
        }

        /// <summary>
        /// Given a 2D point in the screen, get the corresponding intersection
        /// point in the world. Will match the world z value of this sponge.
        /// </summary>
        private Vector3 ScreenToWorldPoint( Vector2 screenPoint )
        {
            // The screen point's z is set to the distance in z from the camera to the sponge. The
            // result then lies on the sponge's depth plane.
            return Camera.ScreenToWorldPoint( ( Vector3 )screenPoint +
                ( Position.z -
                Camera.transform.position.z ) * Vector3.forward );
        }

        private Vector3 TouchToWorldPoint( Touch touch )
        {
            return ScreenToWorldPoint( touch.Position );
        }

        /// <summary>
        /// Each pool is created once and reused across visits to the bucket. The bubble pool sits
        /// under the scene root, the pop pool under the bucket. ActiveBubbles is created together
        /// with the bubble pool.
        /// </summary>
        private void InitializeBubblePool()
        {
            if ( BubblePool == null )
            {
                BubblePool = GameObjectPool.Create( SoapBubblePrefab,
                    SoapBubblePoolSize, Transform.root );
                BubblePool.ScaleRange = SoapBubbleScaleRange;
                ActiveBubbles = new HashSet<WashSoapBubble>();
            }

            if ( BubblePopPool == null )
            {
                BubblePopPool = GameObjectPool.Create(
                    SoapBubblePopPrefab, SoapBubblePoolSize,
                    Transform.parent );
            }
        }

        private GameObject SpawnSoapBubble( Vector3 position )
        {
            Vector3 rotation = new Vector3( 0f, 0f,
                UnityEngine.Random.Range( -180f, 180f ) );
            // Each bubble gets a random roll in -180..180 degrees so repeated bubbles do not look
            // identical.
            GameObject go = BubblePool.Spawn( position, rotation );
        
            WashSoapBubble bubble = go.GetComponent<WashSoapBubble>();

            // Parenting to the vehicle's mask transform makes stuck bubbles ride along with the
            // car. WashSoapBubble reparents itself to the root when it stops sticking.
            bubble.Transform.parent = this.WashSceneController.CurrentWashingVehicle.MaskTransform;

            // The random start is a small downward drift of up to a quarter of the bubble's
            // WaterSpeed.
            bubble.RandomInitialSpeed();
            ActiveBubbles.Add( bubble );

            return go;
        }

        /// <summary>
        /// Destroys the given bubble, spawning a pop-effect in its place
        /// </summary>
        public void DestroySoapBubble( WashSoapBubble bubble )
        {
            // The pop is spawned at the bubble's position before the bubble goes back to the pool.
            // Removal from the HashSet also tolerates drips, which were never added.
            SpawnSoapBubblePop( bubble.Transform.position );
            ActiveBubbles.Remove( bubble );
            BubblePool.Destroy( bubble.gameObject );
        }

        /// <summary>
        /// A drip bubble is a kind of bubble that is not stuck to the car
        /// and falls off.
        /// </summary>
        private GameObject SpawnDrip( Vector3 position )
        {
            Vector3 rotation = new Vector3( 0f, 0f,
                UnityEngine.Random.Range( -180f, 180f ) );
            GameObject go = BubblePool.Spawn( position, rotation );
            WashSoapBubble bubble = go.GetComponent<WashSoapBubble>();
            // Clearing StuckToCar makes WashSoapBubble reparent to the root and fall under gravity
            // in FixedUpdate.
            bubble.StuckToCar = false;

            return go;
        }

        public GameObject SpawnSoapBubblePop( Vector3 position )
        {
            GameObject go = BubblePopPool.Spawn( position );

            // Play particle system again
            ParticleSystem particleSystem = go.GetComponentInChildren<ParticleSystem>();
            // Simulating a tiny step with restart set rewinds the reused pooled system before
            // Play, so every pop plays from the start.
            particleSystem.Simulate( 0.0001f, true, true );
            particleSystem.Play();
            AudioSet.Play("Pop");
            return go;
        }

        /// <summary>
        /// Destroys all soap bubbles current active
        /// </summary>
        public void DestroyAllSoapBubbles()
        {
            // ActiveBubbles exists whenever BubblePool does, because both are created together in
            // InitializeBubblePool.
            if ( BubblePool != null )
            {
                BubblePool.DestroyAll();
                ActiveBubbles.Clear();
            }
        }

        #region Bubble Spawning

        /// <summary>
        /// Runs every frame in Dragging and AutoApply. Each frame the sponge sweeps from the last
        /// hit point to the new one, covering the segment with spawn steps, cleaning and drips.
        /// </summary>
        private void ApplyBubbles()
        {
            if (!m_scrubLoopPlaying) {
                AudioSet.FadeIn("Scrub Loop", 0.5f);
                m_scrubLoopPlaying = true;
            }
            Vector3 hitPoint;
            // The sponge's own centre is raycast onto the car. hitPoint is the surface point on a
            // hit, or the centre itself on a miss.
            bool isOverCar = IsOverCar( Transform.position, out hitPoint );

            if ( isOverCar )
            {
                // Movement bubbles are those left behind by the sponge
                if ( LastApplyBubblesValid &&
                    ( Vector2 )LastApplyBubblesPosition != ( Vector2 )hitPoint )
                {
                    Vector2 moveVector = ( Vector2 )hitPoint -
                        ( Vector2 )LastApplyBubblesPosition;
                    float moveDistance = moveVector.magnitude;
                    Vector2 moveDirection = moveVector.normalized;

                    // The previous total is kept so that each loop index can be mapped to a
                    // fraction along this frame's segment.
                    float lastBubbleApplyAccumulator = BubbleApplyAccumulator;
                    BubbleApplyAccumulator +=
                        SoapBubbleEmissionRate * moveDistance;
                    int bubblesSpawned = 0;

                    // Spawn new bubbles if under threshold and
                    // add soapy goodness anyways.
                    for ( int i = 0; i < BubbleApplyAccumulator; ++i )
                    {
                        Vector3 spawnPos = Vector3.Lerp(
                            LastApplyBubblesPosition, hitPoint,
                            Mathf.InverseLerp( lastBubbleApplyAccumulator, BubbleApplyAccumulator, i ) );
                        // Places the point 0.5 units short of the hit surface along the ray's z,
                        // so bubbles sit in front of the car.
                        spawnPos.z = hitPoint.z - 0.5f;

                        // Check threshold
                        int nearbyBubbles = 0;
                        const int nearbyBubblesThreshold = 2;
                        // A point already lying inside two or more active bubbles' radii gets no
                        // new bubble, which caps how thick bubbles build up. Cleaning still
                        // happens either way.
                        foreach( WashSoapBubble activeBubble
                            in ActiveBubbles )
                        {
                            float distanceToActiveSqrMag =
                                ((Vector2)spawnPos -
                                    (Vector2)activeBubble.Transform.position
                            ).sqrMagnitude;

                            if ( distanceToActiveSqrMag <=
                                activeBubble.RadiusSquared )
                            {
                                ++nearbyBubbles;
                                if ( nearbyBubbles >=
                                    nearbyBubblesThreshold )
                                {
                                    break;
                                }
                            }
                        }
                        bool spawnBubble = nearbyBubbles <
                            nearbyBubblesThreshold;

                        if ( spawnBubble )
                        {
                            SpawnSoapBubble( spawnPos );
                        }

                        Clean( spawnPos );

                        // Also spawn on the sides of the spawn pos
                        Vector2 dir = new Vector2( -moveDirection.y,
                            moveDirection.x );
                        Vector3 sideHit;
                        Vector3 sidePos = spawnPos + ( Vector3 )dir *
                            Bounds.extents.x * UnityEngine.Random.Range( 0.5f,
                            0.75f ) + ( Vector3 )moveDirection /
                            SoapBubbleEmissionRate *
                            UnityEngine.Random.Range( -0.25f, 0.25f );
                        if ( IsOverCar( sidePos, out sideHit ) )
                        {
                            // The side points reuse the centre point's coverage decision; their
                            // own surroundings are not checked.
                            if ( spawnBubble )
                            {
                                SpawnSoapBubble( sidePos );
                            }
                            Clean( sidePos );
                        }

                        sidePos = spawnPos - ( Vector3 )dir *
                            Bounds.extents.x * UnityEngine.Random.Range( 0.5f,
                            0.75f ) + ( Vector3 )moveDirection /
                            SoapBubbleEmissionRate *
                            UnityEngine.Random.Range( -0.25f, 0.25f );
                        if ( IsOverCar( sidePos, out sideHit ) )
                        {
                            if ( spawnBubble )
                            {
                                SpawnSoapBubble( sidePos );
                            }
                            Clean( sidePos );
                        }

                        // Drips!
                        BubbleDripAccumulator += SoapBubbleDripRate * Time.deltaTime;
                        // This counts loop steps, not bubbles actually spawned, so steps skipped
                        // for coverage still pay off the accumulator.
                        bubblesSpawned++;
                    }

                    // Dust off the accumulator towards 0
                    BubbleApplyAccumulator -= bubblesSpawned;

                    // And wash the car
                    WashingVehicle.Current.ApplyMovementForce( moveVector * 2f,
                        ( Vector2 )hitPoint );
                }

                LastApplyBubblesValid = true;
                LastApplyBubblesPosition = hitPoint;
            }
            else
            {
                LastApplyBubblesValid = false;
            }

            // Random drips?
            BubbleDripAccumulator += SoapBubbleDripRate
                * Time.deltaTime * UnityEngine.Random.value * 2f;
            while ( BubbleDripAccumulator > 1f )
            {
                Vector3 initialPosition = Transform.position +
                    new Vector3( Bounds.size.x * ( UnityEngine.Random.value - 0.5f ),
                        Bounds.size.y * ( UnityEngine.Random.value - 0.5f ),
                        0.1f );
                SpawnDrip( initialPosition );
                BubbleDripAccumulator -= 1f;
            }
        }

        /// <summary>
        /// Cleans all dirt splats near the given world position
        /// </summary>
        private void Clean( Vector2 pos )
        {
            // Matching splats are all gathered before any is cleaned, so the walk over
            // SpawnedDirtSplats ends before the first Clean call runs.
            HashSet<WashDirtSplat> cleanDirts = new HashSet<WashDirtSplat>();
        
            foreach ( WashDirtSplat dirtSplat
                in WashSceneController.SpawnedDirtSplats )
            {
                float squaredDistance =
                    (pos - (Vector2)dirtSplat.Transform.position).sqrMagnitude;
                // A splat is hit when the point is inside its radius. Squared distances avoid a
                // square root.
                if ( squaredDistance <= dirtSplat.Radius * dirtSplat.Radius )
                {
                    cleanDirts.Add( dirtSplat );
                }
            }

            foreach ( WashDirtSplat d in cleanDirts )
            {
                d.Clean( CleanValue );
            }
        }

        /// <summary>
        /// Gets whether or not the sponge is over a car.
        /// If so, hitPoint is set accordingly.
        /// </summary>
        private bool IsOverCar( Vector3 position, out Vector3 hitPoint )
        {
            // Casts along +z from the given point for up to 100 units against the vehicle's mask
            // collider only, so nothing else in the scene can block it.
            Ray ray = new Ray( position, Vector3.forward );

            RaycastHit hit;
            if ( WashSceneController.CurrentWashingVehicle.MaskCollider.Raycast( ray, out hit, 100 ) )
            {
                hitPoint = hit.point;
                return true;
            }

            hitPoint = position;
            return false;
        }

        #endregion

        #region Auto Apply

        /// <summary>
        /// Builds three keyframes: the mask's left edge at a random height tilted 30 degrees, the
        /// right edge at a random height tilted -30 degrees, then the bucket upright. All keep the
        /// sponge's current z.
        /// </summary>
        private void GenerateRandomAutoApply()
        {
            CurrentAutoApplyKey = 0;
            if ( AutoApplyKeys == null )
            {
                AutoApplyKeys = new List<SpongeKeyframe>();
            }
            else
            {
                AutoApplyKeys.Clear();
            }

            Bounds bounds = WashSceneController.CurrentWashingVehicle.MaskCollider.bounds;
            float z = Transform.position.z;

            SpongeKeyframe keyframeLeft = new SpongeKeyframe();
            keyframeLeft.Position = new Vector3(
                bounds.min.x,
                UnityEngine.Random.Range( bounds.min.y, bounds.max.y ),
                z );
            keyframeLeft.Rotation = 30f;
            AutoApplyKeys.Add( keyframeLeft );

            SpongeKeyframe keyframeRight = new SpongeKeyframe();
            keyframeRight.Position = new Vector3(
                bounds.max.x,
                UnityEngine.Random.Range( bounds.min.y, bounds.max.y ),
                z );
            keyframeRight.Rotation = -30f;
            AutoApplyKeys.Add( keyframeRight );

            SpongeKeyframe keyframeReturn = new SpongeKeyframe();
            keyframeReturn.Position = Transform.parent.position;
            keyframeReturn.Rotation = 0f;
            AutoApplyKeys.Add( keyframeReturn );
        }

        /// <summary>
        /// Moves toward the current keyframe and moves on once within 0.1 units (squared 0.01).
        /// After the last keyframe the state switches to ReturningToBucket.
        /// </summary>
        private void UpdateAutoApply()
        {
            SpongeKeyframe keyframe = AutoApplyKeys[CurrentAutoApplyKey];

            RotateTowards( keyframe.Rotation );
            MoveTowards( keyframe.Position,
                smoothTime: SMOOTH_TIME_AUTOAPPLY );

            float sqrMag = ( (Vector2)Transform.position -
                (Vector2)keyframe.Position ).sqrMagnitude;
            if ( sqrMag < 0.01f )
            {
                ++CurrentAutoApplyKey;
                if ( CurrentAutoApplyKey >= AutoApplyKeys.Count )
                {
                    SetState( State.ReturningToBucket );
                }
            }
        }

        #endregion

        private enum State
        {
            /// <summary>
            /// Zero is the default for a new instance, so the first SetState(WaitingInBucket) from
            /// OnEnable is not skipped by the same-state check.
            /// </summary>
            Unknown = 0,
            WaitingInBucket = 1,
            ReturningToBucket = 2,
            Dragging = 3,
            AutoApply = 4,
            Exiting = 5,
        }
    }
}
