/*
 * Lets the player drag a water nozzle around a 2D wash scene, using a small state machine that
 * Update drives every frame. A TouchArea is created lazily, and its observer calls OnTouchDown,
 * which stores the touch and a grab offset and then enters Dragging. While dragging, the nozzle
 * eases toward the finger, stays above the floor, and sprays pooled water drops at a set rate.
 * When the touch ends or is cancelled, the nozzle eases back to its parent's position and zero
 * rotation, then waits there, pulsing while the sponge has active bubbles. SetState runs each
 * state's entry actions once per change: pools, touch clearing, pulse and the spray-loop fade.
 * Other components use the public methods to return drops to the pool and to play splashes.
 */
using UnityEngine;

using JalteTra;
using SagoNavigation;
using PelneTra;
using TalveLio;
using Touch = PelneTra.Touch;

namespace RoadTrip.PitStop.Wash
{
    public class WashNozzle : MonoBehaviour
    {
        /// <summary>
        /// Unknown is the first member, so it is the default value of CurrentState; the first
        /// SetState(Waiting) in OnEnable therefore always counts as a real change and runs the
        /// Waiting entry actions. If the component is re-enabled while already Waiting, those
        /// actions are skipped.
        /// </summary>
        private enum State {
            Unknown,
            Waiting,
            ReturningToWait,
            Dragging,
            Exiting
        }

        #region Variables

        // Inspector values

        [SerializeField]
        protected GameObject m_hoseAttach;

        /// <summary>
        /// Drops spawn at this object, and RotateTowards(float) pivots around it. Its local
        /// position also sets the drag offset target.
        /// </summary>
        [SerializeField]
        protected GameObject m_outputOffset;

        [SerializeField]
        protected AudioClip m_soundLoopSpraying;

        /// <summary>
        /// Drops per second while dragging. For example, 30 at 60 fps adds 0.5 per frame to the
        /// accumulator, which gives one drop every two frames.
        /// </summary>
        [SerializeField]
        protected float m_waterSprayRate;

        [SerializeField]
        protected GameObject m_waterDropPrefab;

        /// <summary>
        /// Passed to GameObjectPool.Create when the pools are first built on entering Waiting.
        /// </summary>
        [SerializeField]
        protected int m_waterDropPoolSize;

        /// <summary>
        /// Length of each spawned drop's initial velocity.
        /// </summary>
        [SerializeField]
        protected float m_waterSpraySpeed;

        [SerializeField]
        protected GameObject m_waterSplashPrefab;

        [SerializeField]
        protected int m_waterSplashPoolSize;

        // Private Fields

        private float m_angularVelocity;
        private TouchArea m_touchArea;
        private Transform m_transform;
        private Transform m_outputTransform;
        /// <summary>
        /// SmoothDamp velocity for easing the scale back to InitialScale; StartPulse resets it to
        /// zero.
        /// </summary>
        private Vector3 m_scaleVelocity;

        private AudioSet m_audioSet;
        private WashSceneController m_washSceneController;

        private AudioSource m_audioSource;

        private const float MAX_TOUCH_DISTANCE = 10f;
        
        /// <summary>
        /// Used for the return to rest, the grab-offset easing and the scale easing. The drag time
        /// below is half as long, so the nozzle follows the finger more tightly than it returns.
        /// </summary>
        private const float SMOOTH_TIME_NONDRAG = 0.2f;
        private const float SMOOTH_TIME_DRAG = 0.1f;
        #endregion

        #region Properties

        public GameObject HoseAttach
        {
            get
            {
                return m_hoseAttach;
            }
        }

        protected Transform OutputTransform
        {
            get
            {
                if (m_outputTransform == null && m_outputOffset != null) {
                    m_outputTransform = m_outputOffset.GetComponent<Transform>();
                }
                return m_outputTransform;
            }
        }

        protected AudioClip SoundLoopSpraying
        {
            get
            {
                return m_soundLoopSpraying;
            }
        }

        protected float WaterSprayRate
        {
            get
            {
                return m_waterSprayRate;
            }
        }

        protected GameObject WaterDropPrefab
        {
            get
            {
                return m_waterDropPrefab;
            }
        }

        protected int WaterDropPoolSize
        {
            get
            {
                return m_waterDropPoolSize;
            }
        }

        protected float WaterSpraySpeed
        {
            get
            {
                return m_waterSpraySpeed;
            }
        }

        protected GameObject WaterSplashPrefab
        {
            get
            {
                return m_waterSplashPrefab;
            }
        }

        protected int WaterSplashPoolSize
        {
            get
            {
                return m_waterSplashPoolSize;
            }
        }

        protected float AutoExitTime
        {
            get
            {
                return WashSceneController.AutoExitTime;
            }
        }

        public Bounds Bounds
        {
            get
            {
                return TouchArea.Bounds;
            }
        }

        public Camera Camera
        {
            get
            {
                return TouchArea.Camera;
            }
        }

        /// <summary>
        /// True from OnTouchDown until a transition into Waiting, ReturningToWait or Exiting clears
        /// Touch.
        /// </summary>
        public bool IsGrabbed
        {
            get
            {
                return Touch != null;
            }
        }

        public Touch Touch
        {
            get;
            private set;
        }

        /// <summary>
        /// Configures the TouchArea and attaches the observer that routes touch-down to OnTouchDown
        /// only when it has to add the TouchArea itself. A TouchArea already on the object is
        /// returned as is, with no observer added here.
        /// </summary>
        public TouchArea TouchArea
        {
            get
            {
                if (m_touchArea == null)
                {
                    m_touchArea = gameObject.GetComponent<TouchArea>();
                    if (m_touchArea == null)
                    {
                        m_touchArea = gameObject.AddComponent<TouchArea>();
                        m_touchArea.Camera = Camera.main;
                        m_touchArea.TouchAnywhere = true;
                        m_touchArea.UseRendererBounds = true;
                        m_touchArea.UseUnboundTouches = true;
                        m_touchArea.Priority = -2;

                        var observer = gameObject.AddComponent<TouchAreaObserver>();
                        observer.TouchDownDelegate = OnTouchDown;
                    }
                }
                return m_touchArea;
            }
        }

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

        /// <summary>
        /// Only the z angle is read and written; setting this property zeroes x and y. Because it
        /// comes from eulerAngles, the getter returns 0 to 360 degrees.
        /// </summary>
        public float Rotation
        {
            get
            {
                return Transform.eulerAngles.z;
            }
            set
            {
                Transform.eulerAngles = new Vector3(0, 0, value);
            }
        }

        /// <summary>
        /// Carries SmoothDamp's velocity between frames, since a property can't be passed by ref;
        /// MoveTowards copies it out and back.
        /// </summary>
        public Vector3 Velocity
        {
            get;
            set;
        }

        public Transform Transform
        {
            get
            {
                if (m_transform == null)
                {
                    m_transform = GetComponent<Transform>();
                }
                return m_transform;
            }
        }

        /// <summary>
        /// World-space offset added to the touch point to get the drag target. It starts as the
        /// grab offset, so the nozzle doesn't jump, and then eases toward TouchOffsetTarget.
        /// </summary>
        protected Vector3 TouchOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Minus half the output's local x and y, ignoring rotation and scale. For example, an
        /// output at local (0, -1) gives a target of (0, 0.5).
        /// </summary>
        private Vector2 TouchOffsetTarget
        {
            get
            {
                return -0.5f * (Vector2)OutputTransform.localPosition;
            }
        }

        protected Vector2 TouchOffsetVelocity
        {
            get;
            set;
        }
        private State CurrentState
        {
            get;
            set;
        }

        /// <summary>
        /// Set on every transition; UpdatePulse measures the pulse phase from it.
        /// </summary>
        private float CurrentStateStartTime
        {
            get;
            set;
        }

        private State PreviousState
        {
            get;
            set;
        }
        #endregion

        #region Properties

        private WashSceneController WashSceneController
        {
            get
            {
                if (!m_washSceneController)
                {
                    m_washSceneController = GetComponentInParent<WashSceneController>();
                }
                return m_washSceneController;
            }
        }

        /// <summary>
        /// Captured in OnEnable and restored in OnDisable, and used as the base and resting value
        /// of the pulse.
        /// </summary>
        private Vector3 InitialScale
        {
            get;
            set;
        }

        private AudioSource SprayingLoopSource
        {
            get
            {
                if (!m_audioSource)
                {
                    m_audioSource = GetComponent<AudioSource>();
                    if (!m_audioSource)
                    {
                        m_audioSource = gameObject.AddComponent<AudioSource>();
                        m_audioSource.loop = true;
                        m_audioSource.clip = SoundLoopSpraying;
                    }
                }
                return m_audioSource;
            }
        }

        public AudioSet AudioSet
        {
            get
            {
                if (!m_audioSet)
                {
                    m_audioSet = GetComponentInChildren<AudioSet>();
                }
                return m_audioSet;
            }
        }

        private bool IsPulsing
        {
            get;
            set;
        }

        /// <summary>
        /// Fractional drops still owed; it is reset to zero each time the nozzle enters Waiting.
        /// </summary>
        private float WaterSprayAccumulator
        {
            get;
            set;
        }

        protected GameObjectPool WaterDropPool
        {
            get;
            set;
        }

        protected GameObjectPool WaterSplashPool
        {
            get;
            set;
        }

        /// <summary>
        /// Largest TouchArea height seen so far; it only grows, so the floor clearance never
        /// shrinks during a drag.
        /// </summary>
        private float BoundsMaxY
        {
            get;
            set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reading TouchArea here creates and wires it on first use, before the state machine
        /// starts.
        /// </summary>
        private void OnEnable()
        {
            TouchArea.enabled = true;
            InitialScale = Transform.localScale;
            SetState(State.Waiting);
        }

        /// <summary>
        /// Puts back the unpulsed scale, so a mid-pulse scale doesn't carry over to the next
        /// enable.
        /// </summary>
        private void OnDisable() {
            Transform.localScale = InitialScale;
        }

        private void Update()
        {
            // Runs in every state, so the scale keeps easing back to rest even after the pulse
            // stops.
            UpdatePulse();
            switch (CurrentState)
            {
                case State.Unknown:
                    // Nothing happens here; shouldn't normally be seen
                    break;
                case State.Waiting:
                    // Nothing to do
                    break;
                case State.ReturningToWait:
                    RotateTowards(0);
                    // Heads for the parent's position, which means a local position of zero, the
                    // same point IsAtRestingPosition tests.
                    MoveTowards(Transform.parent.position, SMOOTH_TIME_NONDRAG);
                    if (IsAtRestingPosition())
                    {
                        SetState(State.Waiting);
                    }
                    break;
                case State.Dragging:
                    // A missing, ended or cancelled touch ends the drag; ReturningToWait's entry
                    // action clears Touch.
                    if (Touch == null || Touch.IsCancelledOrEnded)
                    {
                        SetState(State.ReturningToWait);
                    }
                    else
                    {
                        // Copied to a local because SmoothDamp needs a ref and an auto-property
                        // can't be passed by ref.
                        Vector3 offsetVelocity = TouchOffsetVelocity;
                        TouchOffset = (Vector2)Vector3.SmoothDamp(TouchOffset, TouchOffsetTarget, ref offsetVelocity, SMOOTH_TIME_NONDRAG);
                        TouchOffsetVelocity = offsetVelocity;
                        var worldPoint = TouchToWorldPoint(Touch);
                        // Clamps the target before smoothing, so the nozzle eases toward a point
                        // that is never below the floor limit.
                        worldPoint = ClampWorldDragPoint(worldPoint + TouchOffset);
                        MoveTowards(worldPoint, SMOOTH_TIME_DRAG);

                        // Auto-fire water drops until 1:1 ratio of rate * time == count
                        WaterSprayAccumulator += Time.deltaTime * WaterSprayRate;
                        // Uses a strict greater-than. At 90 drops/s and 1/60 s per frame, the
                        // accumulator goes 1.5 (one drop, 0.5 left), then 2.0 (one drop, 1.0 left,
                        // which waits), then 2.5 (two drops, 0.5 left).
                        while (WaterSprayAccumulator > 1)
                        {
                            SpawnWaterDrop();
                            WaterSprayAccumulator--;
                        }
                    }
                    break;
                case State.Exiting:
                    // Nothing happens here
                    break;
                default: Debug.LogWarning("Unhandled set state: " + CurrentState, this);
                    break;
            }
        }

        /// <summary>
        /// Changing to the current state does nothing, and Dragging is refused without a Touch.
        /// Otherwise the method records the previous state and the start time, then runs the new
        /// state's entry actions.
        /// </summary>
        private void SetState(State newState)
        {
            if (newState == CurrentState)
            {
                // No set state processing needs to occur here
                return;
            }
            else if (newState == State.Dragging && Touch == null)
            {
                Debug.LogWarning(string.Format("Cannot switch to {0} if Touch is null", newState), this);
                return;
            }

            PreviousState = CurrentState;
            CurrentState = newState; // Existing state setting systems can override this below if set state fails
            CurrentStateStartTime = Time.time;
            switch (CurrentState)
            {
                case State.Unknown:
                    // Nothing happens here; shouldn't normally be seen
                    break;
                case State.Waiting:
                    // The environment around the spray nozzle is ready for a new wash
                    InitializePools();
                    // Creates the pools only the first time; later entries into Waiting reuse
                    // them.
                    Touch = null;
                    WaterSprayAccumulator = 0;

                    // StartPulse only resets the scale velocity when pulsing wasn't already on.
                    StartPulse();
                    AudioSet.FadeOut("Spray Loop", 0.5f);
                    break;
                case State.ReturningToWait:
                    Touch = null;
                    StopPulse();
                    AudioSet.FadeOut("Spray Loop", 1.0f);
                    break;
                case State.Dragging:
                    AudioSet.FadeIn("Spray Loop", 0.5f);
                    StopPulse();
                    break;
                case State.Exiting:
                    Touch = null;
                    // If no navigator exists, the nozzle falls back to ReturningToWait through a
                    // nested SetState, which records Exiting as the previous state.
                    if (SceneNavigator.Instance != null)
                    {
                        WashSceneController.NavigateToAutoExitScene();
                    }
                    else
                    {
                        Debug.LogError("Couldn't find scene navigator in " + gameObject.name, this);
                        SetState(State.ReturningToWait);
                    }
                    break;
                default:
                    Debug.LogWarning("Unhandled set state: " + CurrentState, this);
                    break;
            }
        }

        private void StartPulse()
        {
            if (!IsPulsing)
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
        /// theta = π·t/0.5, so the sine has a one-second period and the scale swings between 0.9
        /// and 1.1 times InitialScale. This happens only while the sponge has active bubbles;
        /// otherwise the scale eases back to InitialScale.
        /// </summary>
        private void UpdatePulse()
        {
            if (IsPulsing && WashSceneController.Sponge.HasActiveBubbles)
            {
                float theta = Mathf.PI * (Time.time - CurrentStateStartTime) / 0.5f;
                float scale = 1 + 0.1f * Mathf.Sin(theta);
                Transform.localScale = scale * InitialScale;
            }
            else
            {
                Transform.localScale = Vector3.SmoothDamp(Transform.localScale, InitialScale, ref m_scaleVelocity, SMOOTH_TIME_NONDRAG);
            }
        }

        /// <summary>
        /// Ignored while already dragging, so a second finger can't take the nozzle over. The
        /// offset is taken from the nozzle's current position so that it stays put at the moment of
        /// the grab.
        /// </summary>
        private void OnTouchDown(TouchArea touchArea, Touch touch)
        {
            if (CurrentState != State.Dragging) { 
                AudioSet.Play("Pick Up");
                Touch = touch;
                TouchOffset = Position - TouchToWorldPoint(touch);
                TouchOffsetVelocity = Vector2.zero;

                SetState(State.Dragging);
            }
        }

        /// <summary>
        /// Keeps the current z, so only x and y are smoothed, and the nozzle's depth in the scene
        /// never changes.
        /// </summary>
        private void MoveTowards(Vector3 targetPosition, float smoothTime = SMOOTH_TIME_NONDRAG)
        {
            Vector3 velocity = Velocity;
            targetPosition.z = Position.z;
            Position = Vector3.SmoothDamp(Position, targetPosition, ref velocity, smoothTime);
            Velocity = velocity;
        }

        private void MoveInstant(Vector3 targetPosition) {
            targetPosition.z = Position.z;
            Position = targetPosition;
        }

        /// <summary>
        /// Turns by the eased change in angle around the output's position rather than the nozzle's
        /// own pivot, so the nozzle's position moves as it rotates.
        /// </summary>
        private void RotateTowards(float angle)
        {
            angle = Mathf.SmoothDampAngle(Rotation, angle, ref m_angularVelocity, 0.25f);
            Transform.RotateAround(OutputTransform.position, Vector3.forward, angle - Rotation);
        }

        /// <summary>
        /// Adds 90 degrees to the direction angle and clamps the result to ±45. A target straight
        /// below gives −90 + 90 = 0; a target to the right gives 90, which is clamped to 45.
        /// </summary>
        private void RotateTowards(Transform target)
        {
            Vector2 deltaPosition = target.position - Transform.position;
            float angle = Mathf.Clamp(Mathf.Rad2Deg * Mathf.Atan2(deltaPosition.y, deltaPosition.x) + 90f, -45f, 45f);
            RotateTowards(angle);
        }

        /// <summary>
        /// Needs local x and y within 0.01 of zero (a squared distance under 0.0001) and the z
        /// angle under half a degree.
        /// </summary>
        private bool IsAtRestingPosition()
        {
            return ((Vector2)Transform.localPosition).sqrMagnitude < 0.0001f && 
                Mathf.Abs(Rotation) < 0.5f;
        }

        /// <summary>
        /// Gives the camera-to-nozzle z distance as the depth, so the resulting point lies in the
        /// nozzle's plane even with a perspective camera.
        /// </summary>
        private Vector3 ScreenToWorldPoint(Vector2 screenPoint)
        {
            // nozzle is in 2D scene!
            // to travel up and down axis (local Y axis), we have to not worry about its fixed Z position
            return Camera.ScreenToWorldPoint((Vector3)screenPoint +
                (Position.z - Camera.transform.position.z) * Vector3.forward);
        }

        private Vector3 TouchToWorldPoint(Touch touch)
        {
            return ScreenToWorldPoint(touch.Position);
        }

        /// <summary>
        /// Clamps only y, to the floor collider's top plus the tallest touch-area height. For
        /// example, a floor top of 1.0 and a height of 0.6 keep y at 1.6 or above; x is left free.
        /// </summary>
        private Vector3 ClampWorldDragPoint(Vector3 point)
        {
            BoundsMaxY = Mathf.Max(BoundsMaxY, TouchArea.Bounds.size.y);
            point.y = Mathf.Max(WashSceneController.FloorCollider.bounds.max.y + BoundsMaxY, point.y);
            return point;
        }

        
        private void InitializePools()
        {
            // Pools
            if (WaterDropPool == null)
            {
                // Parented under the nozzle's parent, so spawned drops and splashes don't move
                // with the nozzle.
                WaterDropPool = GameObjectPool.Create(WaterDropPrefab, WaterDropPoolSize, Transform.parent);
            }
            if (WaterSplashPool == null)
            {
                WaterSplashPool = GameObjectPool.Create(WaterSplashPrefab, WaterSplashPoolSize, Transform.parent);
            }
        }

        public void DestroyWaterDrop(WashWaterDrop drop)
        {
            WaterDropPool.Destroy(drop.gameObject);
        }

        public void DestroyAllWaterDrops()
        {
            if (WaterDropPool != null)
            {
                WaterDropPool.DestroyAll();
            }
        }

        /// <summary>
        /// Points the drop's up along the nozzle's up, then gives it a velocity in the drop's local
        /// space: mostly −y with up to ±0.25 sideways jitter, normalized and then scaled. The spray
        /// therefore leaves along the nozzle's −up. Velocity is set only if the drop has a
        /// Rigidbody2D.
        /// </summary>
        private void SpawnWaterDrop()
        {
            GameObject dropGO = WaterDropPool.Spawn(OutputTransform.position);
            Transform drop = dropGO.GetComponent<Transform>();
            drop.up = Transform.up;
            Rigidbody2D rigidbody2D = drop.GetComponent<Rigidbody2D>();
            if (rigidbody2D)
            {
                Vector2 localWaterDirection = WaterSpraySpeed * new Vector2(Random.Range(-0.25f, 0.25f), -1).normalized;
                rigidbody2D.velocity = drop.TransformDirection(localWaterDirection);
            }
        }

        public void Splash(Vector3 position)
        {
            GameObject splashGO = WaterSplashPool.Spawn(position);
            ParticleSystem particleSystem = splashGO.GetComponentInChildren<ParticleSystem>();
            // Simulate with restart set rewinds the recycled particle system and its children to a
            // fresh start before Play, so a reused splash doesn't resume from its old state.
            particleSystem.Simulate(0.0001f, true, true);
            particleSystem.Play();
        }
        #endregion
    }
}
