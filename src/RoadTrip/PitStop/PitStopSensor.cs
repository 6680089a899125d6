/*
 * Turns a trigger zone into a pit stop entrance the player can tap. While a vehicle stays in the
 * trigger in neutral, is not being dragged and moves slower than MaxActivationSpeed, the touch
 * area is enabled and a pulse effect starts; leaving the trigger resets both. A touch that starts
 * and ends on the area calls GoToNextScene, which saves the trip with a return position near the
 * exit offset, fades to the next scene and tells the parent DrivingController to stop. Touch setup
 * waits one frame for a camera, and a vehicle already inside just after enabling is ignored until
 * it leaves.
 */
namespace RoadTrip.PitStop {
    using RoadTrip.Driving;
    using RoadTrip.Terrain;
    using TalsaVio;
    using SolsaRel.Scenes;
    using SagoNavigation;
    using PelneTra;
    using System.Collections;
    using UnityEngine;
    using Touch = PelneTra.Touch;

    public class PitStopSensor : MonoBehaviour {
        [SerializeField] protected SceneReference m_NextScene;
        [SerializeField] protected float m_maxActivationSpeed;
        [SerializeField] protected bool m_alwaysTouchable;
        [SerializeField] protected Vector2 m_zoomInOffset;
        [SerializeField] protected Vector2 m_exitOffset;
        [SerializeField] protected GameObject m_scaleRoot;

        private Transform m_transform;
        private TouchArea m_touchArea;
        private TouchAreaObserver m_touchObserver;
        private PulseScaleBehaviour m_bounce;

        /// <summary>
        /// This is set when a vehicle was overlapping right after enabling. It blocks activation
        /// until that vehicle exits the trigger.
        /// </summary>
        protected bool DisabledUntilExit { get; set; }

        protected bool IsGoingToNextScene { get; set; }

        private const float DISABLE_DURATION = 0.5f;
        public SceneReference NextScene { get { return m_NextScene; } }
        public float MaxActivationSpeed { get { return m_maxActivationSpeed; } protected set { m_maxActivationSpeed = value; } }
        public bool AlwaysTouchable { get { return m_alwaysTouchable; } }
        protected Vector2 ZoomInOffset { get { return m_zoomInOffset; } }
        public Vector2 ExitOffset { get { return m_exitOffset; } }
        public Transform ScaleRoot { get { return m_scaleRoot ? m_scaleRoot.GetComponent<Transform>() : Transform; } }
        public Touch Touch { get; private set; }
        public TouchArea TouchArea {
            get {
                if (!m_touchArea) {
                    m_touchArea = gameObject.GetComponent<TouchArea>();
                    if (!m_touchArea) {
                        m_touchArea = gameObject.AddComponent<TouchArea>();
                        // A touch area added here is limited to its renderers' bounds and ignores
                        // unbound touches; an existing one keeps its own settings.
                        m_touchArea.TouchAnywhere = false;
                        m_touchArea.UseRendererBounds = true;
                        m_touchArea.UseUnboundTouches = false;
                        m_touchArea.Priority = -1;
                    }
                }
                return m_touchArea;
            }
        }
        public TouchAreaObserver TouchObserver {
            get {
                if (!m_touchObserver) {
                    m_touchObserver = gameObject.GetComponent<TouchAreaObserver>();
                    if (!m_touchObserver) {
                        m_touchObserver = gameObject.AddComponent<TouchAreaObserver>();
                    }
                }
                return m_touchObserver;
            }
        }
        protected Transform Transform { get { if (!m_transform) { m_transform = transform; } return m_transform; } }

        private float DisableTime { get; set; }
        private float SpawnTime { get; set; }

        private PulseScaleBehaviour Bounce {
            get {
                if (!m_bounce) {
                    m_bounce = GetComponentInChildren<PulseScaleBehaviour>();
                    if (!m_bounce) {
                        // If no pulse is found in the children, one is added to the scale root
                        // with a 10 percent amplitude and a 90-frame period.
                        m_bounce = ScaleRoot.gameObject.AddComponent<PulseScaleBehaviour>();
                        m_bounce.AmplitudeInPercent = 10;
                        m_bounce.PeriodInFrames = 90;
                    }
                }
                return m_bounce;
            }
        }
		
		public Vector3 ZoomInPosition {
			get {
				// The offset goes through the full transform, so the sensor's scale and rotation
				// change where the zoom point lands.
				return Transform.TransformPoint(ZoomInOffset);
			}
		}
		
		public static PitStopSensor Active { get; protected set; }

		// Main
        
        private void OnEnable() {
            Bounce.enabled = false;
            TouchObserver.TouchDownDelegate = OnTouchDown;
            TouchObserver.TouchUpDelegate = OnTouchUp;
            TouchObserver.TouchCancelledDelegate = OnTouchCancelled;

            StartCoroutine("InitTouchAreaAsync");

            SpawnTime = Time.time;
        }
        private IEnumerator InitTouchAreaAsync() {
            // The area stays off until a camera is assigned, and the camera search runs one frame
            // later.
            TouchArea.enabled = false; // Wait for camera
            yield return null;
            CameraController cameraController = Transform.root.GetComponentInChildren<CameraController>();
            TouchArea.Camera = cameraController ? cameraController.GetComponent<Camera>() : null;
            if (TouchArea.Camera == null) {
                Debug.LogError("Couldn't find camera: " + gameObject.name, this);
                yield break;
            }
            // Without AlwaysTouchable, the area stays off until a slow vehicle in neutral sits in
            // the trigger.
            TouchArea.enabled = AlwaysTouchable; // Camera is assigned
            yield break;
        }
        private void OnDisable() {
            Touch = null;
            TouchObserver.TouchDownDelegate = null;
            TouchObserver.TouchUpDelegate = null;
            TouchObserver.TouchCancelledDelegate = null;
        }
        private void Reset() {
            MaxActivationSpeed = 2.0f;
        }
        private void OnTriggerStay2D(Collider2D col) {
            if (DisabledUntilExit || IsGoingToNextScene) { return; } // Once we switched to pitstop, ignore later triggers
            VehicleBody vehicle = col.GetComponent<VehicleBody>();
            if (vehicle) {
                // A vehicle that is already overlapping within 0.25 seconds of enabling must leave
                // the trigger before it can activate the sensor.
                if (Time.time - SpawnTime < 0.25f) {
                    TouchArea.enabled = AlwaysTouchable;
                    DisabledUntilExit = true;
                } else {
                VehicleController vc = vehicle.Vehicle;
                    if (vc.RigidbodyDrag.IsDragging) { return; } 
                    if (vc.Motor.State == VehicleMotorState.Neutral) {
                        // This compares squared speed: with the default of 2.0, the velocity's
                        // squared length must be under 4.
                        if (vc.Rigidbody.velocity.sqrMagnitude < (MaxActivationSpeed * MaxActivationSpeed)) { // Avoid sqrt
                            TouchArea.enabled = true;
                        if (!Bounce.enabled) {
                            BounceEnabled(true);
                        }
                    }
                }
            }
            }
        }
        private void OnTriggerExit2D(Collider2D col) {
            VehicleBody vehicle = col.GetComponent<VehicleBody>();
            if (vehicle) {
                DisabledUntilExit = false;
                TouchArea.enabled = AlwaysTouchable;
                BounceEnabled(false);
            }
        }

		private void OnDrawGizmosSelected() {
			Gizmos.color = new Color(1.0f, 0.5f, 0.5f, 0.75f);

			Vector3 exitPosition = Transform.TransformPoint(ExitOffset);
			Gizmos.DrawRay(exitPosition, Vector3.up);

			Gizmos.DrawWireSphere(ZoomInPosition, 0.1f);
		}

		public bool GoToNextScene(Vector2 returnPosition) {
            // Repeat calls after a successful start report success again without navigating a
            // second time.
            if (IsGoingToNextScene) { return true; }
			if (DisabledUntilExit) { return false; }
			if (Time.time < DisableTime) { return false; }
			
            IsGoingToNextScene = true;

			if (SceneNavigator.Instance != null) {
                // The return position is saved with the trip before leaving. A failed save is only
                // logged, and navigation still goes ahead.
                if (TripBuilder.SaveTrip(returnPosition)) {
                    Debug.Log("Saved trip seeds");
                } else {
                    Debug.LogWarning("Failed to save trip seeds");
                }

                FadeTransition transition = FadeTransition.Create();
                transition.Duration = 1.3f;
                SceneNavigator.Instance.NavigateToScene(NextScene, transition, FadeTransition.Create(), null, true, true);

                DrivingController driving = GetComponentInParent<DrivingController>();
                if (driving) {
                    BounceEnabled(false);
                    // Active records this sensor only when a DrivingController parent was found.
                    Active = this;
                    driving.State = DrivingState.StoppingAtPitstop;
                }

				return true;
			}
			return false;
		}

        // Handlers
        private void BounceEnabled(bool enabled) {
            if (Bounce.enabled && !enabled) {
                // Turning off a running pulse restores the initial scale, so the object does not
                // stay at whatever size the pulse had reached.
                Bounce.Transform.localScale = Bounce.InitialScale;
            }
            Bounce.enabled = enabled;
        }
        private void OnTouchDown(TouchArea touchArea, Touch touch) {
            // Only the first touch down is tracked; other touches are ignored until it ends or is
            // cancelled.
            if (Touch == null) {
                Touch = touch;
            }
        }
        private void OnTouchUp(TouchArea touchArea, Touch touch) {
            if (Touch == touch) {
                // The touch must also be released over the area. The vehicle's neutral and drag
                // state is checked again here at release, separately from the trigger checks.
                if (TouchArea.HitTest(touch)) {
                    VehicleController controller = VehicleController.Current;
					if (controller && controller.Motor.State == VehicleMotorState.Neutral && !controller.RigidbodyDrag.IsDragging) {
						if (GoToNextScene(GetReturnPosition(controller))) {
							if (GetComponent<AudioSource>()) {
								GetComponent<AudioSource>().Play();
							}
							DisableTime = Time.time + DISABLE_DURATION;
						}
					}
				}
                // Touch is cleared whether or not the tap led anywhere, so the next touch can be
                // tracked.
                Touch = null;
            }
        }
        private void OnTouchCancelled(TouchArea touchArea, Touch touch) {
            if (Touch == touch) {
                Touch = null;
            }
        }

        // Helpers
        private Vector2 GetReturnPosition(VehicleController vc) {
            Vector2 returnPosition = (Vector2)Transform.position + ExitOffset;
            // This shifts the exit point by the vehicle's local bottom. With the sensor at (10,
            // 0), an ExitOffset of (1, 0.2) and a LocalBottom.y of -0.5, the result is (11, 0.7).
            returnPosition.y -= vc.Squish.LocalBottom.y;
            return returnPosition;
        }
    }
}
