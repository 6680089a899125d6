/*
 * Drives a character that the player can drag, drop onto the road or throw into the scene's
 * vehicle, and that then rides along, reacts to the ride and climbs out on arrival. A DriverState
 * value is the hub of the class. FixedUpdate and LateUpdate poll physics, timers and the vehicle
 * to choose the next state, and the State setter calls OnStateDidChange, which starts the matching
 * animation on the Mux. OnMeshAnimatorStop, wired to every animator in Start, moves on when an
 * animation finishes. While connected, the Rigidbody2D is kinematic and is pinned to the vehicle's
 * DriverAnchor each LateUpdate; while free, it is dynamic and is moved by drag callbacks or thrown
 * with GetThrowVelocity. Most components and animator pools are found or added lazily on first use
 * of their property.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using JalteTra;
using MelvoRo;
using RoadTrip.Core;
using RoadTrip.Physics;

namespace RoadTrip.Driving
{
	public class DriverController : MonoBehaviour, IRigidbodyDragObserver2D
	{
		/// <summary>
		/// Signature shared by the connect, disconnect and arrival events; the driver passes itself
		/// as the argument.
		/// </summary>
		public delegate void DriverEventHandler(DriverController driver);

		/// <summary>
		/// Built lazily by ArrivalGreetingAnimatorPool. Like the other pool fields it is
		/// NonSerialized, so it is rebuilt from the Mux at run time.
		/// </summary>
		[System.NonSerialized]
		protected MeshAnimatorPool m_ArrivalGreetingAnimatorPool;

		/// <summary>
		/// Rolling window of the last six Rigidbody2D velocities, one sample per FixedUpdate; see
		/// UpdateVelocity.
		/// </summary>
		[System.NonSerialized]
		protected List<Vector2> m_AverageVelocityData;

		[System.NonSerialized]
		protected TalsaVio.BounceScaleBehaviour m_Bounce;

		[System.NonSerialized]
		protected Camera m_Camera;

		[System.NonSerialized]
		protected MeshAnimatorMultiplexer m_Mux;

		[System.NonSerialized]
		protected TalsaVio.PulseScaleBehaviour m_Pulse;

		[System.NonSerialized]
		protected Rigidbody2D m_Rigidbody;

		[System.NonSerialized]
		protected RigidbodyDrag2D m_RigidbodyDrag;

		/// <summary>
		/// Road colliders currently touching the driver; IsCollidingWithRoad is true while any live
		/// one remains.
		/// </summary>
		[System.NonSerialized]
		protected HashSet<Collider2D> m_RoadColliders;

		[System.NonSerialized]
		protected Transform m_ScaleTransform;

		[System.NonSerialized]
		protected DrivingController m_Scene;

		[System.NonSerialized]
		protected SquishScaleBehaviour m_Squish;

		[System.NonSerialized]
		protected MeshAnimatorPool m_StandTimeoutAnimatorPool;

		/// <summary>
		/// Backing field of State; write through the property so the change hooks run.
		/// </summary>
		[System.NonSerialized]
		protected DriverState m_State;

		[System.NonSerialized]
		protected Transform m_Transform;

		[System.NonSerialized]
		protected MeshAnimatorPool m_VehicleCrashAnimatorPool;

		[System.NonSerialized]
		protected MeshAnimatorPool m_VehicleJumpAnimatorPool;

		[System.NonSerialized]
		protected MeshAnimatorPool m_VehicleTimeoutAnimatorPool;

		private AudioSet m_AudioSet;

		/// <summary>
		/// Raised by ConnectToVehicle and DisconnectFromVehicle; Arrival also raises
		/// OnDisconnectedFromVehicle itself.
		/// </summary>
		public event DriverEventHandler OnConnectedToVehicle;
		public event DriverEventHandler OnDisconnectedFromVehicle;

		/// <summary>
		/// Fired on entering ArrivalGreeting; Arrival adds the caller's handler to it.
		/// </summary>
		protected event DriverEventHandler OnArrivedAtDestination;

		#region Properties (Public)

		public MeshAnimator ArrivalAnimator { get; protected set; }

		public MeshAnimatorPool ArrivalGreetingAnimatorPool
		{
			get
			{
				if (m_ArrivalGreetingAnimatorPool == null)
				{
					// The pool is added as a component on this object and filled once; later calls
					// return the same pool, so the Location check runs only on first access.
					m_ArrivalGreetingAnimatorPool = gameObject.AddComponent<MeshAnimatorPool>();

					// The greeting set depends on the story location at first access: a single bow
					// animator for Japan, three greetings elsewhere.
					if (StoryManager.Instance && StoryManager.Instance.Location == LocationType.Japan)
					{
						m_ArrivalGreetingAnimatorPool.AllAnimators = new List<MeshAnimator>
						{
							Mux.GetAnimator("ArrivalBow")
						};
					}
					else
					{
						m_ArrivalGreetingAnimatorPool.AllAnimators = new List<MeshAnimator>
						{
							Mux.GetAnimator("ArrivalClapIn"),
							Mux.GetAnimator("ArrivalExcitedIn"),
							Mux.GetAnimator("ArrivalWaveIn")
						};
					}
				}

				return m_ArrivalGreetingAnimatorPool;
			}
		}

		/// <summary>
		/// Mean of AverageVelocityData, recomputed each FixedUpdate; drives the vehicle tilt and
		/// the warp speed checks.
		/// </summary>
		public Vector2 AverageVelocity { get; protected set; }

		public List<Vector2> AverageVelocityData
		{
			get
			{
				if (m_AverageVelocityData == null)
				{
					// Starts with six zero samples, so the average begins at zero and reaches the
					// real velocity after six physics steps. UpdateVelocity removes one sample and
					// adds one each step, so the count stays at six and CalculateAverageVelocity
					// never divides by zero.
					m_AverageVelocityData = new List<Vector2>
					{
						Vector2.zero,
						Vector2.zero,
						Vector2.zero,
						Vector2.zero,
						Vector2.zero,
						Vector2.zero
					};
				}

				return m_AverageVelocityData;
			}
			protected set
			{
				m_AverageVelocityData = value;
			}
		}

		public TalsaVio.BounceScaleBehaviour Bounce
		{
			get
			{
				if (m_Bounce == null)
				{
					// Added to the Mux object so the scale effect acts on the animated mesh; these
					// values are applied only when the component is first created.
					m_Bounce = Mux.gameObject.AddComponent<TalsaVio.BounceScaleBehaviour>();
					m_Bounce.AmplitudeInPercent = 15.0f;
					m_Bounce.DurationInFrames = 30;
					m_Bounce.Damping = 0.3f;
					m_Bounce.Strength = 0.2f;
				}

				return m_Bounce;
			}
		}

		public Camera Camera
		{
			get
			{
				if (m_Camera == null)
				{
					// Searches the whole hierarchy under the root, so the first Camera found there
					// is used.
					m_Camera = Transform.root.GetComponentInChildren<Camera>();
				}

				return m_Camera;
			}
		}

		public bool IsCollidingWithRoad
		{
			get
			{
				// Drops destroyed colliders first, so a road unloaded without an exit callback
				// does not keep this true.
				RemoveNullRoadColliders();

				return RoadColliders.Count > 0;
			}
		}

		public bool IsDroppingToVehicle { get { return State == DriverState.VehicleDrop; } }

		public MeshAnimatorMultiplexer Mux
		{
			get
			{
				if (m_Mux == null)
				{
					m_Mux = GetComponentInChildren<MeshAnimatorMultiplexer>();
				}

				return m_Mux;
			}
		}

		public TalsaVio.PulseScaleBehaviour Pulse
		{
			get
			{
				if (m_Pulse == null)
				{
					// Runs while enabled: TriggerPulse enables it, and StopPulse disables it and
					// restores InitialScale.
					m_Pulse = Mux.gameObject.AddComponent<TalsaVio.PulseScaleBehaviour>();
					m_Pulse.AmplitudeInPercent = 15;
					m_Pulse.PeriodInFrames = 45;
				}

				return m_Pulse;
			}
		}

		public float PulseTimeoutDuration { get; protected set; }

		public float PulseTimeoutElapsed { get; protected set; }

		public Rigidbody2D Rigidbody
		{
			get
			{
				if (m_Rigidbody == null)
				{
					m_Rigidbody = GetComponent<Rigidbody2D>();
				}

				return m_Rigidbody;
			}
		}

		public RigidbodyDrag2D RigidbodyDrag
		{
			get
			{
				if (m_RigidbodyDrag == null)
				{
					m_RigidbodyDrag = GetComponent<RigidbodyDrag2D>();
				}

				return m_RigidbodyDrag;
			}
		}

		public HashSet<Collider2D> RoadColliders
		{
			get
			{
				if (m_RoadColliders == null)
				{
					m_RoadColliders = new HashSet<Collider2D>();
				}

				return m_RoadColliders;
			}
			protected set
			{
				m_RoadColliders = value;
			}
		}

		public Transform ScaleTransform
		{
			get
			{
				// Looks for a direct child named Scale; if none exists the field stays null, so
				// the search repeats on each call.
				m_ScaleTransform = m_ScaleTransform ?? Transform.Find("Scale");

				return m_ScaleTransform;
			}
		}

		public DrivingController Scene
		{
			get
			{
				if (m_Scene == null)
				{
					m_Scene = GetComponentInParent<DrivingController>();
				}

				return m_Scene;
			}
		}

		public VehicleController SceneVehicle
		{
			get
			{
				// Null when no DrivingController is found among the parents; callers test
				// SceneVehicle before using it.
				return (Scene) ? Scene.Vehicle : null;
			}
		}

		public SquishScaleBehaviour Squish
		{
			get
			{
				if (m_Squish == null)
				{
					// Same settings as Bounce; TriggerSquish also sets LocalBottom before each
					// trigger.
					m_Squish = Mux.gameObject.AddComponent<SquishScaleBehaviour>();
					m_Squish.AmplitudeInPercent = 15.0f;
					m_Squish.DurationInFrames = 30;
					m_Squish.Damping = 0.3f;
					m_Squish.Strength = 0.2f;
				}

				return m_Squish;
			}
		}

		public MeshAnimator StandTimeoutAnimator { get; protected set; }

		public MeshAnimatorPool StandTimeoutAnimatorPool
		{
			get
			{
				if (m_StandTimeoutAnimatorPool == null)
				{
					m_StandTimeoutAnimatorPool = gameObject.AddComponent<MeshAnimatorPool>();
					m_StandTimeoutAnimatorPool.AllAnimators = new List<MeshAnimator>
					{
						Mux.GetAnimator("StandCheckWatch"),
						Mux.GetAnimator("StandWave")
					};
				}

				return m_StandTimeoutAnimatorPool;
			}
		}

		public float StandTimeoutDuration { get; protected set; }

		public float StandTimeoutElapsed { get; protected set; }

		public DriverState State
		{
			get
			{
				return m_State;
			}
			protected set
			{
				// The hooks run only on a real change, so assigning the current state does
				// nothing; DoCupcake relies on this by passing through Unknown to replay the same
				// state. OnStateWillChange runs before m_State is written and OnStateDidChange
				// after.
				var oldState = m_State;
				var newState = value;

				if (oldState != newState)
				{
					OnStateWillChange(oldState, newState);
					m_State = value;
					OnStateDidChange(oldState, newState);
				}
			}
		}

		public Transform Transform
		{
			get
			{
				// Uses Unity's bool test on the cached component, so a destroyed Transform is
				// looked up again.
				if (!m_Transform)
				{
					m_Transform = GetComponent<Transform>();
				}

				return m_Transform;
			}
		}

		public MeshAnimator VehicleCrashAnimator { get; protected set; }

		public MeshAnimatorPool VehicleCrashAnimatorPool
		{
			get
			{
				if (m_VehicleCrashAnimatorPool == null)
				{
					m_VehicleCrashAnimatorPool = gameObject.AddComponent<MeshAnimatorPool>();
					m_VehicleCrashAnimatorPool.AllAnimators = new List<MeshAnimator>
					{
						Mux.GetAnimator("VehicleDizzy")
					};
				}

				return m_VehicleCrashAnimatorPool;
			}
		}

		public MeshAnimator VehicleJumpAnimator { get; protected set; }

		public MeshAnimatorPool VehicleJumpAnimatorPool
		{
			get
			{
				if (m_VehicleJumpAnimatorPool == null)
				{
					m_VehicleJumpAnimatorPool = gameObject.AddComponent<MeshAnimatorPool>();
					m_VehicleJumpAnimatorPool.AllAnimators = new List<MeshAnimator>
					{
						Mux.GetAnimator("VehicleJump1"),
						Mux.GetAnimator("VehicleJump2"),
						Mux.GetAnimator("VehicleJump3"),
						Mux.GetAnimator("VehicleJump4")
					};
				}

				return m_VehicleJumpAnimatorPool;
			}
		}

		public float VehicleJumpTimeoutDuration { get; protected set; }

		public float VehicleJumpTimeoutElapsed { get; protected set; }

		public float VehicleThetaCurrent { get; protected set; }

		/// <summary>
		/// Tilt limit in degrees. UpdateVehicleTheta scales it by motor input or speed, and
		/// UpdateVehicleAccelDecel uses a fifth of it, 3 degrees, as its thresholds.
		/// </summary>
		public float VehicleThetaMax { get { return 15.0f; } }

		public float VehicleThetaTarget { get; protected set; }

		public MeshAnimator VehicleTimeoutAnimator { get; protected set; }

		public MeshAnimatorPool VehicleTimeoutAnimatorPool
		{
			get
			{
				if (m_VehicleTimeoutAnimatorPool == null)
				{
					m_VehicleTimeoutAnimatorPool = gameObject.AddComponent<MeshAnimatorPool>();
					m_VehicleTimeoutAnimatorPool.AllAnimators = new List<MeshAnimator>
					{
						Mux.GetAnimator("VehicleBoredLoop"),
						Mux.GetAnimator("VehicleWave"),
						Mux.GetAnimator("VehicleWhistle"),
						Mux.GetAnimator("VehicleYawn")
					};
				}

				return m_VehicleTimeoutAnimatorPool;
			}
		}

		public float VehicleTimeoutDuration { get; protected set; }

		public float VehicleTimeoutElapsed { get; protected set; }

		public VehicleController Vehicle { get; protected set; }

		/// <summary>
		/// Time since the driver last was in VehicleWarpSpeed; it must reach
		/// WarpSpeedTimeoutDuration before warp can start again.
		/// </summary>
		private float WarpSpeedTimeoutElapsed { get; set; }

		private float WarpSpeedTimeoutDuration { get; set; }

		public AudioSet AudioSet { get { m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>(); return m_AudioSet; } }

		#endregion

		#region MonoBehaviour Methods (Private)

		private void OnApplicationPause(bool paused)
		{
			// If our app pauses after the user has stopped interractions then cancel drag
			if (paused && RigidbodyDrag && RigidbodyDrag.IsDragging)
			{
				// Only a drag in progress is cancelled; resuming does nothing here.
				RigidbodyDrag.Cancel();
			}
		}

		/// <summary>
		/// Setting RoadColliders to null makes its getter build a fresh empty set, so contacts from
		/// before a disable are forgotten. All timers count seconds of Time.deltaTime: 3 s of
		/// standing idle, 0.2 s in the air for a jump, 5 s of riding idle and 2 s between warps.
		/// </summary>
		private void OnEnable()
		{
			// Clear all road colliders
			RoadColliders = null;

			// Setup state timeouts
			StandTimeoutDuration = 3.0f;
			StandTimeoutElapsed = 0.0f;
			VehicleJumpTimeoutDuration = 0.2f;
			VehicleJumpTimeoutElapsed = 0.0f;
			VehicleTimeoutDuration = 5.0f;
			VehicleTimeoutElapsed = 0.0f;
			WarpSpeedTimeoutElapsed = 0;
			WarpSpeedTimeoutDuration = 2.0f;

			// Fit collider around standing 'driver' state
			var standBounds = Mux.GetAnimator("StandIdle").Bounds;
			// The collider is fitted once to the StandIdle pose and not refitted for other
			// animations. The bounds centre is converted into this object's local space for the
			// offset, while the size is used as is. A BoxCollider2D must be present on this
			// object.
			var boxCollider2d = GetComponent<BoxCollider2D>();
			boxCollider2d.offset = Transform.InverseTransformPoint(standBounds.center);
			boxCollider2d.size = standBounds.size;
		}

		private void FixedUpdate()
		{
			// Physics-rate work: depth, off-screen recovery and the drop into the vehicle act on
			// the Rigidbody2D, and UpdateVelocity fills the velocity window that LateUpdate reads.
			UpdateDepth();
			UpdateKeepOnScreen();
			UpdateVehicleDrop();
			UpdateVelocity();
		}

		private void LateUpdate()
		{
			// Order matters. UpdateVehicleTheta must set VehicleThetaCurrent and
			// VehicleThetaTarget before UpdateVehicleAccelDecel reads them. UpdateTransform runs
			// last, so the driver is placed on the anchor after every state and tilt change of the
			// frame.
			UpdateDragEnabled();
			UpdateStandTimeout();
			UpdateVehicleJump();
			UpdateVehicleTheta();
			UpdateVehicleAccelDecel();
			UpdateVehicleTimeout();
			UpdateArrival();

			UpdateScale();
			UpdateTransform();
		}

		private void Start()
		{
			// Each animator gets an observer, so its jump, play and stop events come back to
			// OnMeshAnimatorJump, OnMeshAnimatorPlay and OnMeshAnimatorStop; animation completion
			// advances the state only through this wiring.
			foreach (var animator in Mux.Animators)
			{
				var observer = animator.gameObject.AddComponent<MeshAnimatorObserver>();
				observer.JumpDelegate = OnMeshAnimatorJump;
				observer.PlayDelegate = OnMeshAnimatorPlay;
				observer.StopDelegate = OnMeshAnimatorStop;
			}

			PulseTimeoutDuration = 1.0f;

			// A state set before Start, such as VehicleIdle from OnRestoreSavedTrip, is kept; only
			// a driver whose state was never set starts standing.
			if (State == DriverState.Unknown)
			{
				State = DriverState.StandIdle;
			}
		}

		private void UpdateDepth()
		{
			var transform = Transform;

			// Without a scene vehicle, vehicleDepth falls back to the driver's own z, so the
			// riding branches then leave the depth unchanged.
			var anchorTransform = (SceneVehicle) ? SceneVehicle.DriverAnchor.Transform : null;
			var vehicleDepth = (anchorTransform) ? anchorTransform.position.z : transform.position.z;
			var depthSlightlyInFrontOfCamera = -0.04f;

			var oldDepth = transform.position.z;
			var newDepth = transform.position.z;

			// Riding or climbing out uses the vehicle's depth. While dropping in, the driver stays
			// at -0.04 on the way up and switches to the vehicle depth once it starts falling, so
			// the switch happens at the top of the arc. A free driver sits at -0.04.
			if (Vehicle || State == DriverState.ArrivalExitVehicle)
			{
				newDepth = vehicleDepth;
			}
			else if (IsDroppingToVehicle)
			{
				newDepth = Rigidbody.velocity.y > 0.0f ? depthSlightlyInFrontOfCamera : vehicleDepth;
			}
			else
			{
				newDepth = depthSlightlyInFrontOfCamera;
			}

			if (oldDepth != newDepth)
			{
				var position = transform.position;
				position.z = newDepth;
				transform.position = position;
			}
		}

		private void UpdateKeepOnScreen()
		{
			// Only standing states are recovered; State.IsStanding decides which states count.
			if (State.IsStanding())
			{
				var cameraTransform = Camera.GetComponent<Transform>();
				var driverAnimator = Mux.Animator;
				var driverRigidbody = Rigidbody;
				var driverTransform = Transform;

				var isDriverMoving = Mathf.Abs(driverRigidbody.velocity.x) > 0.0f;
				// Mathf.Sign returns 1 for zero, but a driver at rest fails isDriverMoving, so it
				// is still checked.
				var isDriverMovingInSameDirectionAsCamera = Mathf.Sign(driverRigidbody.velocity.x) == Mathf.Sign(cameraTransform.position.x - driverTransform.position.x);
				     
				var cameraBounds = new Bounds();
				// The viewport corners are projected at the driver's distance from the camera. The
				// bounds get one unit of z thickness so that Intersects can register the driver's
				// bounds.
				cameraBounds.min = Camera.ViewportToWorldPoint(new Vector3(0, 0, driverTransform.position.z - cameraTransform.position.z));
				cameraBounds.max = Camera.ViewportToWorldPoint(new Vector3(1,1, driverTransform.position.z - cameraTransform.position.z));
				cameraBounds.size += Vector3.forward;

				var driverBounds = driverAnimator.Bounds;

				// The warp is skipped while the driver already moves toward the camera's x, so a
				// driver drifting back onto the screen is left alone.
				if (driverAnimator && !(isDriverMoving && isDriverMovingInSameDirectionAsCamera) && !cameraBounds.Intersects(driverBounds))
				{
					// Driver is not on camera so we warp them onto the camera at the nearest location.
					var offCameraPosition = GetNearestOffCameraPosition(cameraBounds, driverBounds, driverTransform.position - driverBounds.center);
					var onCameraPosition = GetNearestOnCameraPosition(cameraBounds, driverBounds, driverTransform.position - driverBounds.center);

					// End driver movement in other axis
					var position = driverTransform.position;
					// Example: the camera spans x 0 to 10 and the driver is 1 wide, centred at 12.
					// The off position is then x 11 and the on position x 9, each set on the road
					// surface at that x plus half the driver height and shifted by the pivot
					// offset.
					position.x = offCameraPosition.x;

					var velocity = Rigidbody.velocity;
					velocity.x = 0.0f;
					driverRigidbody.velocity = velocity;
					driverTransform.position = position;

					// If we're high up on the screen we'll throw otherwise we'll just warp.
					if (Mathf.Abs(driverTransform.position.y - offCameraPosition.y) > 0.1f)
					{
						// When the driver's height differs from the road-based target by more than
						// 0.1, only the x snap and the zeroed x velocity apply, and the driver
						// falls or rests there. A road miss gives an infinite target y and also
						// ends here.
						return;
					}

					driverTransform.position = offCameraPosition;

					// A clearance of 0.5 puts the peak of the arc half a unit above the higher of
					// the two points.
					var throwVelocity = GetThrowVelocity(offCameraPosition, onCameraPosition, 0.5f);

					Rigidbody.velocity = throwVelocity;

					// Play landing SFX on our AudioSource ---  1/2 second delay so isn't played simultaneously with other fall sounds
					var audioSource = GetComponent<AudioSource>(); 
					audioSource.PlayDelayed(0.5f);
				}
			}
		}

		private void UpdateVehicleDrop()
		{
			// The drop ends only when the driver is falling and below the anchor's y; rising
			// through that height does not connect.
			if (State == DriverState.VehicleDrop &&
				SceneVehicle &&
				!Vehicle)
			{
				if (Rigidbody.velocity.y < 0.0f)
				{
					if (Transform.position.y < SceneVehicle.DriverAnchor.Transform.position.y)
					{
						// ConnectToVehicle makes the body kinematic, so from then on
						// UpdateTransform holds the driver on the anchor.
						ConnectToVehicle(SceneVehicle);
						TriggerSquish();

						AudioSet.Play("Drop");
						
					}
				}
			}
		}

		private void UpdateVelocity()
		{
			// Update kinematic driver velocity
			if (Rigidbody.isKinematic && Vehicle)
			{
				// A kinematic body is not moved by physics, so its velocity is copied from the
				// vehicle; this keeps AverageVelocity tracking the ride.
				Rigidbody.velocity = Vehicle.Rigidbody.velocity;
			}

			// Update average velocity
			AverageVelocityData.RemoveAt(0);
			// Slides the window, oldest sample out and newest in. Example: if the six x samples
			// are 0, 0, 0, 6, 6, 6, the average x is 3.
			AverageVelocityData.Add(Rigidbody.velocity);
			AverageVelocity = CalculateAverageVelocity(AverageVelocityData);
		}

		private void UpdateArrival()
		{
			if (State == DriverState.ArrivalExitVehicle)
			{
				// The exit runs Start, Rise, Fall, Land. The completion of Start picks Rise in
				// OnMeshAnimatorStop. Rise turns to Fall once the vertical velocity is no longer
				// positive. Fall turns to Land when the vertical velocity is exactly zero, that
				// is, when the body rests. The completion of Land moves to ArrivalGreeting.
				if (Rigidbody.velocity.y <= 0 && ArrivalAnimator == Mux.GetAnimator("CarExitRise"))
				{
					ArrivalAnimator = Mux.GetAnimator("CarExitFall");
					Mux.Play(ArrivalAnimator);
				}
				else if (Rigidbody.velocity.y == 0 && ArrivalAnimator == Mux.GetAnimator("CarExitFall"))
				{
					AudioSet.Play("Drop Ground");

					ArrivalAnimator = Mux.GetAnimator("CarExitLand");
					Mux.Play(ArrivalAnimator);
				}
			}
		}

		private void UpdateDragEnabled()
		{
			// Runs every frame, so dragging is possible only while the scene is GettingIn; an
			// enabled flag set elsewhere lasts at most until the next LateUpdate.
			RigidbodyDrag.enabled = Scene.State == DrivingState.GettingIn;
		}

		private void UpdatePulse()
		{
			var suitcase = Scene.Suitcase;
			var isSingleDriving = Vehicle == null;
			var isSuitcaseDragging = suitcase.RigidbodyDrag.IsDragging;
			var isDriverDragging = RigidbodyDrag.IsDragging;
			var isDriverDroppingToVehicle = IsDroppingToVehicle;
			var isDriverCollidingWithRoad = IsCollidingWithRoad;

			var shouldPulse = isSingleDriving && !isSuitcaseDragging && !isDriverDragging && !isDriverDroppingToVehicle && isDriverCollidingWithRoad;

			if (shouldPulse && !IsPulsing)
			{
				if (PulseTimeoutElapsed > PulseTimeoutDuration)
				{
					TriggerPulse();
				}
				else
				{
					PulseTimeoutElapsed += Time.deltaTime;
				}
			}

			if (!shouldPulse)
			{
				PulseTimeoutElapsed = 0;
			}

			if (!shouldPulse && IsPulsing)
			{
				StopPulse();
			}
		}

		private void UpdateScale()
		{
			var scaleTransform = ScaleTransform;

			if (RigidbodyDrag.IsDragging)
			{
				// A Lerp factor of 0.5 halves the gap each frame: from 1, the scale goes 1.125,
				// 1.1875, 1.21875 toward 1.25 while dragged, and eases back toward 1 the same way.
				scaleTransform.localScale = Vector3.Lerp(scaleTransform.localScale, Vector3.one * 1.25f, 0.5f);
			}
			else
			{
				scaleTransform.localScale = Vector3.Lerp(scaleTransform.localScale, Vector3.one, 0.5f);
			}
		}

		private void UpdateStandTimeout()
		{
			// Counts only while the driver is free, in StandIdle and with the StandIdle animation
			// actually playing, so a running In or Out animation holds the timer at zero.
			if (Vehicle == null && State == DriverState.StandIdle && Mux.Animator == Mux.GetAnimator("StandIdle"))
			{
				StandTimeoutElapsed += Time.deltaTime;
			}
			else
			{
				StandTimeoutElapsed = 0;
			}

			// After 3 s, StandTimeout plays a pool animation. Its completion returns to StandIdle,
			// which starts the count again.
			if (StandTimeoutElapsed > StandTimeoutDuration)
			{
				State = DriverState.StandTimeout;
			}
		}

		private void UpdateTransform()
		{
			// Update driver position & rotation
			if (Vehicle && Rigidbody.isKinematic)
			{
				var anchorTransform = Vehicle.DriverAnchor.GetComponent<Transform>();

				// The rotation is reset to the anchor's every frame before the tilt is applied, so
				// Rotate does not accumulate.
				Transform.position = anchorTransform.position;
				Transform.rotation = anchorTransform.rotation;

				Rotate(VehicleThetaCurrent);
			}
		}

		private void UpdateVehicleAccelDecel()
		{
			// Warp entry and the choice between decel and stop depend on whether the scene is
			// stopping or stopped at its destination.
			var isDrivingAtDestination = false;

			switch (Scene.State)
			{
				case DrivingState.StoppingAtDestination:
				case DrivingState.StoppedAtDestination:
				isDrivingAtDestination = true;
				break;
			}

			if (Mux && Mux.Animator && Vehicle && Vehicle.Motor)
			{
				// Magnitudes are used so the same thresholds work in either direction; both
				// thresholds are 15 × 0.2 = 3 degrees.
				var vehicleThetaCurrent = Mathf.Abs(VehicleThetaCurrent);
				var vehicleThetaTarget = Mathf.Abs(VehicleThetaTarget);

				var vehicleThetaAccelThreshold = VehicleThetaMax * 0.2f;
				var vehicleThetaDecelThreshold = VehicleThetaMax * 0.2f;
				
				if (State == DriverState.VehicleDecel || State == DriverState.VehicleIdle)
				{
					// From idle or decel, the driver speeds up only when the current and target
					// tilt are both at least 3 degrees, the motor is on gas or neutral, and the
					// trip is not at its destination.
					if (vehicleThetaCurrent >= vehicleThetaAccelThreshold && vehicleThetaTarget >= vehicleThetaAccelThreshold && !isDrivingAtDestination)
					{
						switch (Vehicle.Motor.State)
						{
							case VehicleMotorState.Gas:
							case VehicleMotorState.Neutral:
								State = DriverState.VehicleAccel;
							break;
						}
					}
				}

				if (State == DriverState.VehicleAccel || State == DriverState.VehicleIdle)
				{
					// Braking with a target tilt of 3 degrees or more starts a halt, or
					// VehicleStop when at the destination.
					if (vehicleThetaTarget >= vehicleThetaDecelThreshold)
					{
						switch (Vehicle.Motor.State)
						{
							case VehicleMotorState.Brake:
								State = isDrivingAtDestination ? DriverState.VehicleStop : DriverState.VehicleDecel;
							break;

						}
					}
				}

				// Accel falls back to idle once both tilts are below 3 degrees; decel waits until
				// the target is almost zero.
				if (State == DriverState.VehicleAccel &&
				    vehicleThetaTarget < vehicleThetaAccelThreshold &&
				    vehicleThetaCurrent < vehicleThetaAccelThreshold)
				{
					State = DriverState.VehicleIdle;
				}

				if (State == DriverState.VehicleDecel &&
				    vehicleThetaTarget < 0.001f &&
				    vehicleThetaCurrent < vehicleThetaDecelThreshold)
				{
					State = DriverState.VehicleIdle;
				}

				// Warp Speed

				if (State == DriverState.VehicleWarpSpeed)
				{
					// The timer counts only outside warp, so a new warp needs 2 s away from warp.
					WarpSpeedTimeoutElapsed = 0;
				}
				else
				{
					WarpSpeedTimeoutElapsed += Time.deltaTime;
				}

				// An average speed above 8 starts warp, and warp ends when the speed falls below 9
				// while the warp loop plays. Entry also waits for the fast loop to be playing, so
				// the FastToWarpSpeed transition starts from it.
				var warpSpeedEnterThreshold = 8.0f;
				var warpSpeedExitThreshold = 9.0f;

				if (State == DriverState.VehicleAccel)
				{
					var isWarpSpeedTimeoutComplete = WarpSpeedTimeoutElapsed >= WarpSpeedTimeoutDuration;
					var isAverageVelocityEnoughToWarp = AverageVelocity.magnitude > warpSpeedEnterThreshold;
					var isFastLooping = Mux.Animator == Mux.GetAnimator("VehicleFastLoop");

					var shouldStartWarping = isWarpSpeedTimeoutComplete && isAverageVelocityEnoughToWarp && isFastLooping;

					if (shouldStartWarping)
					{
						switch (Vehicle.Motor.State)
						{
							case VehicleMotorState.Gas:
							case VehicleMotorState.Neutral:
							State = DriverState.VehicleWarpSpeed;
							break;
						}
					}
				}

				if (State == DriverState.VehicleWarpSpeed)
				{
					var shouldStopWarping = AverageVelocity.magnitude < warpSpeedExitThreshold && Mux.Animator == Mux.GetAnimator("VehicleWarpSpeedLoop");
					if (shouldStopWarping)
					{
						State = DriverState.VehicleAccel;
					}
				}
			}
		}

		private void UpdateVehicleJump()
		{
			if (Vehicle)
			{
				// A recent wheel contact resets the timer to zero. Below 0.25 average road
				// altitude the timer is held at or below zero, and it counts up only above that
				// height; 0.2 s there fires VehicleJump.
				var wheelMetrics = new VehicleWheelMetrics(Vehicle);
				var anyWheelRecentlyCollidedWithRoad = Vehicle.AnyWheelRecentlyCollidedWithRoad;
				var wheelsAreClearOfGround = wheelMetrics.AverageRoadAltitude < 0.25f;

				if (anyWheelRecentlyCollidedWithRoad)
				{
					VehicleJumpTimeoutElapsed = 0;
				}
				// We lower the immunity once we clear the ground but keep sitting above 
				else if (wheelsAreClearOfGround)
				{
					VehicleJumpTimeoutElapsed = Mathf.Min(VehicleJumpTimeoutElapsed, 0);
				}
				else
				{
					VehicleJumpTimeoutElapsed += Time.deltaTime;
				}

				if (VehicleJumpTimeoutElapsed >= VehicleJumpTimeoutDuration)
				{
					// Negative infinity blocks another jump until a wheel touches the road again
					// and resets the timer; Mathf.Min keeps the value there in the meantime.
					VehicleJumpTimeoutElapsed = float.NegativeInfinity;

					State = DriverState.VehicleJump;
				}
			}
		 }

		private void UpdateVehicleTheta()
		{
			// Get Vehicle Metrics
			if (Vehicle && Vehicle.Motor && Vehicle.RigidbodyDrag)
			{
				// Example with MaxWheelSpeed 10.5: an average speed of 5.5 moving right gives (5.5
				// − 0.5) / 10 = 0.5 and a target of 7.5 degrees, and moving left gives −7.5. A
				// speed of 0.5 or less gives 0, and speeds at or above the maximum clamp to ±15.
				var maxVehicleSpeed = Vehicle.MaxWheelSpeed;
				var idleVehicleSpeed = 0.5f;

				var motorInput = Vehicle.Motor.Input;
				var markerSpeed = AverageVelocity.magnitude * Mathf.Sign(AverageVelocity.x);
				var markerSpeedClamped01Normalized = Mathf.Clamp((Mathf.Abs(markerSpeed) - idleVehicleSpeed) / (maxVehicleSpeed - idleVehicleSpeed), 0.0f, 1.0f) * Mathf.Sign(markerSpeed);

				// When braking and not dragged, the tilt follows the motor input instead of speed,
				// and drops to zero once the marker speed is under 0.01.
				var shouldRotateTowardsFullMotorInput = !Vehicle.RigidbodyDrag.IsDragging && Vehicle.Motor.State == VehicleMotorState.Brake;

				if (shouldRotateTowardsFullMotorInput && Mathf.Abs(markerSpeed) < 0.01f)
				{
					VehicleThetaTarget = 0.0f;
				}
				else if (shouldRotateTowardsFullMotorInput)
				{
					VehicleThetaTarget = VehicleThetaMax * motorInput;
				}
				else
				{
					VehicleThetaTarget = VehicleThetaMax * markerSpeedClamped01Normalized;
				}
			}
			else
			{
				VehicleThetaTarget = 0.0f;
			}

			// Moves a fifth of the remaining gap each frame: from 0 toward 7.5 it goes 1.5, 2.7,
			// 3.66. Without a vehicle the target is zero, so the tilt eases back to upright.
			VehicleThetaCurrent = Mathf.Lerp(VehicleThetaCurrent, VehicleThetaTarget, 0.2f);
		}

		private void UpdateVehicleTimeout()
		{
			// Interrupt if we are in a bored state
			if (State == DriverState.VehicleTimeout)
			{
				// Only animations whose name contains Bored are cut short, by dragging or by a
				// vehicle speed above 0.1; other timeout animations end through
				// OnMeshAnimatorStop.
				var isBored = Mux.Animator && Mux.Animator.name.Contains("Bored");

				if (isBored)
				{
					var isVehicleDragging = Vehicle && Vehicle.RigidbodyDrag && Vehicle.RigidbodyDrag.IsDragging;
					var isVehicleMoving = Vehicle && Vehicle.Rigidbody && Vehicle.Rigidbody.velocity.magnitude > 0.1f;

					if (isVehicleDragging || isVehicleMoving)
					{
						State = DriverState.VehicleIdle;
					}
				}
			}

			// Same pattern as the stand timeout: 5 s in VehicleIdle with the VehicleIdle animation
			// playing.
			if (Vehicle != null && State == DriverState.VehicleIdle && Mux.Animator == Mux.GetAnimator("VehicleIdle"))
			{
				VehicleTimeoutElapsed += Time.deltaTime;
			}
			else
			{
				VehicleTimeoutElapsed = 0;
			}

			if (VehicleTimeoutElapsed > VehicleTimeoutDuration)
			{
				State = DriverState.VehicleTimeout;
			}
		}

		#endregion

		#region MonoBehaviour Methods (Physics)

		public void OnDragBegan2D(RigidbodyDrag2D drag)
		{
			AudioSet.Play("Pick Up");

			TriggerBounce();

			// DisconnectFromVehicle does nothing when the driver is not connected, so a free
			// driver goes straight to StandDrag.
			DisconnectFromVehicle(Vehicle);

			State = DriverState.StandDrag;
		}

		public void OnDragMoved2D(RigidbodyDrag2D drag)
		{

		}

		public void OnDragEnded2D(RigidbodyDrag2D drag)
		{
			// A tap throws the driver into the scene vehicle with no position or velocity test. A
			// real drag ends on the road, in a fall, or in the vehicle if CheckVehicleDrop accepts
			// the release.
			if (IsTap(drag.Touch))
			{
				ThrowIntoSceneVehicle();
			}
			else
			{
				// Set state before checking vehicle drop so check can change if
				// we are going to enter vehicle.
				if (IsCollidingWithRoad)
				{
					State = DriverState.StandIdle;

					AudioSet.Play("Drop Ground");

					TriggerSquish();
				}
				else
				{
					State = DriverState.StandDrop;
				}

				CheckVehicleDrop();
			}
		}

		public void OnDragCancelled2D(RigidbodyDrag2D drag)
		{
			// Same outcome as a drag end on the road or in the air, but a cancelled drag never
			// tries the vehicle drop.
			if (IsCollidingWithRoad)
			{
				State = DriverState.StandIdle;

				AudioSet.Play("Drop Ground");
				TriggerSquish();
			}
			else
			{
				State = DriverState.StandDrop;
			}
		}

		private void OnCollisionEnter2D(Collision2D collision)
		{
			// Road contacts are tracked per collider in a set, so repeated enters on the same
			// collider count once.
			if (collision.gameObject.layer == LayerMask.NameToLayer("Road"))
			{
				RoadColliders.Add(collision.collider);
				RemoveNullRoadColliders();

				// Landing from a fall plays the sound and squish here; the switch to StandIdle
				// waits for the StandDrop animation to finish in OnMeshAnimatorStop.
				if (State == DriverState.StandDrop)
				{
					AudioSet.Play("Drop Ground");

					TriggerSquish();
				}
			}
		}

		private void OnCollisionExit2D(Collision2D collision)
		{
			if (RoadColliders.Contains(collision.collider))
			{
				RoadColliders.Remove(collision.collider);
				RemoveNullRoadColliders();
			}
		}

		/// <summary>
		/// Removes null road colliders which can happen if collider triggers exit from scene change
		/// </summary>
		private void RemoveNullRoadColliders()
		{
			// Uses Unity's overloaded equality, so destroyed colliders count as null.
			RoadColliders.RemoveWhere(delegate (Collider2D collider) { return collider == null; });
		}

		#endregion

		#region Methods (Public)

		public void OnRestoreSavedTrip(DrivingController scene)
		{
			// Connecting sets VehicleIdle, which Start keeps if this runs before it.
			ConnectToVehicle(scene.Vehicle);

			RigidbodyDrag.enabled = false;
		}

		public void OnVehicleDidChange(IVehicle oldVehicle, IVehicle newVehicle)
		{
			// Disconnect and reconnect to vehicle if views are changed
			if (Vehicle && Vehicle == oldVehicle as VehicleController)
			{
				// Only a driver riding the old vehicle is moved over; its handlers are removed
				// from the old motor and wheels and added to the new ones.
				DisconnectFromVehicle(oldVehicle as VehicleController);
				ConnectToVehicle(newVehicle as VehicleController);
			}
		}

		public void OnVehicleMotorStateDidChange(VehicleMotor motor, VehicleMotorState oldState, VehicleMotorState newState)
		{
			// Driving handled in LateUpdate so driver is always affected
			// regardless of a player button state.
		}

		public void OnVehicleWheelCollisionEnter(VehicleWheel wheel, Collision2D collision)
		{
			// A relative speed above 10 on any wheel hit counts as a crash, which plays the dizzy
			// animation and vibrates the device.
			if (collision.relativeVelocity.magnitude > 10.0f)
			{
				State = DriverState.VehicleCrash;
			}
		}

		public void OnVehicleWheelCollisionExit(VehicleWheel wheel, Collision2D collision)
		{

		}

		#endregion

		#region Methods (Private)

		private void OnMeshAnimatorJump(MeshAnimator animator)
		{
			// Fires when the VehicleHalt animation reaches frame index 10; stopping there while
			// the vehicle still moves faster than 0.1 holds the skid pose.
			if (animator == Mux.GetAnimator("VehicleHalt") && animator.CurrentIndex == 10)
			{
				// Stop at the 10th frame of the animation if car is moving - avoids the
				// appearance of back and forthness while animating a skid stop.
				if (Vehicle.Rigidbody.velocity.magnitude > 0.1f)
				{
					animator.Stop();
				}
			}
		}

		private void OnMeshAnimatorPlay(MeshAnimator animator)
		{

		}

		private void OnMeshAnimatorStop(MeshAnimator animator)
		{
			// Only animations that ran to completion advance anything; an early stop, such as the
			// VehicleHalt one, returns here.
			if (!animator.IsComplete)
				return;

			var animatorIn = GetInAnimator(animator); 
			var animatorLoop = GetLoopAnimator(animator);
			var animatorOut = GetOutAnimator(animator);

			// An In animation chains to its Loop and returns, leaving the state untouched; an Out
			// animation hands over to the standing or riding idle. Example: when VehicleBoredIn
			// completes, GetLoopAnimator strips In and asks the Mux for VehicleBoredLoop.
			if (animatorIn && animatorIn == animator && animatorLoop != null)
			{
				Mux.Play(animatorLoop, 0);
				return;
			}
			else if (animatorOut && animatorOut == animator)
			{
				if (State.IsStanding())
				{
					Mux.Play(Mux.GetAnimator("StandIdle"), 0);
				}
				else
				{
					Mux.Play(Mux.GetAnimator("VehicleIdle"), 0);
				}
			}

			// Warp transitions end in the loop for the same direction, which is taken from Reverse
			// in the finished animator's name.
			if (animator == Mux.GetAnimator("VehicleFastToWarpSpeed"))
			{
				Mux.Play(GetAnimator("VehicleWarpSpeed", GetDirection(animator), "Loop"), 0);
			}
			else if (animator == Mux.GetAnimator("VehicleWarpSpeedToFast"))
			{
				Mux.Play(GetAnimator("VehicleFast", GetDirection(animator), "Loop"), 0);
			}

			// One-shot states return to their idle once their animation completes; the arrival
			// chain advances according to which exit animator finished.
			switch (State)
			{
				case DriverState.StandDrop:
				case DriverState.StandTimeout:
				State = DriverState.StandIdle;
				break;

				case DriverState.VehicleCrash:
				case DriverState.VehicleDrop:
				case DriverState.VehicleJump:
				case DriverState.VehicleTimeout:
				case DriverState.VehicleCupcake:
				State = DriverState.VehicleIdle;
				break;

				case DriverState.ArrivalExitVehicle:
				if (Mux.GetAnimator("CarExitStart") == animator)
				{
					ArrivalAnimator = Mux.GetAnimator("CarExitRise");
					Mux.Play(ArrivalAnimator);
				}
				else if (Mux.GetAnimator("CarExitLand") == animator)
				{
					State = DriverState.ArrivalGreeting;
				}
				break;
			}
		}

		private void OnStateWillChange(DriverState oldState, DriverState newState)
		{
			
		}

		private void OnStateDidChange(DriverState oldState, DriverState newState)
		{

			// Each state plays its animation from frame 0. States with no case, such as Unknown
			// and VehicleStop, leave the animation unchanged.
			switch (newState)
			{
				case DriverState.StandDrag:
				AudioSet.Play("Pick Up");
				Mux.Play(Mux.GetAnimator("StandDrag"), 0);
				break;

				case DriverState.StandDrop:
				Mux.Play(Mux.GetAnimator("StandDrop"), 0);
				break;

				case DriverState.StandIdle:
				Mux.Play(Mux.GetAnimator("StandIdle"), 0);
				break;

				case DriverState.StandTimeout:
				StandTimeoutAnimator = StandTimeoutAnimatorPool.NextAnimator;
				Mux.Play(StandTimeoutAnimator, 0);
				break;

				case DriverState.VehicleDrop:
				Mux.Play(Mux.GetAnimator("VehicleDropIn"), 0);
				break;

				case DriverState.VehicleCrash:
				VehicleCrashAnimator = VehicleCrashAnimatorPool.NextAnimator;
				Mux.Play(VehicleCrashAnimator, 0);

				// Vibrate device from crashing into ground
				Handheld.Vibrate();
				break;

				case DriverState.VehicleIdle:
				// Going idle from an animation with an Out variant plays that variant first: for
				// example, VehicleBoredLoop gives VehicleBoredOut if the Mux has it, and its
				// completion then plays VehicleIdle through OnMeshAnimatorStop.
				var animatorOut = GetOutAnimator(Mux.Animator);
				var animatorIdle = (animatorOut) ? animatorOut : Mux.GetAnimator("VehicleIdle");

				Mux.Play(animatorIdle, 0);
				break;

				case DriverState.VehicleJump:
				VehicleJumpAnimator = VehicleJumpAnimatorPool.NextAnimator;
				Mux.Play(VehicleJumpAnimator, 0);
				break;

				case DriverState.VehicleTimeout:
				VehicleTimeoutAnimator = VehicleTimeoutAnimatorPool.NextAnimator;
				// If the pool gives a Loop animation, its In variant plays first and
				// OnMeshAnimatorStop chains into the loop.
				var animatorTimeoutIn = GetInAnimator(VehicleTimeoutAnimator);
				var animatorTimeout = (animatorTimeoutIn) ? animatorTimeoutIn : VehicleTimeoutAnimator;

				Mux.Play(animatorTimeout, 0);
				break;

				case DriverState.VehicleAccel:
				MeshAnimator animatorFast;

				// From warp speed the WarpSpeedToFast transition plays; otherwise the fast
				// animation starts in the direction of the vehicle's x velocity, using the Reverse
				// variant for negative x.
				if (oldState == DriverState.VehicleWarpSpeed)
				{
					animatorFast = GetAnimator("VehicleWarpSpeedToFast", 1, string.Empty);
				}
				else
				{
					animatorFast = GetAnimator("VehicleFast", (int)Mathf.Sign(Vehicle.Rigidbody.velocity.x), "In");
				}

				Mux.Play(animatorFast, 0);
				break;

				case DriverState.VehicleDecel:
				var animatorHalt = GetAnimator("VehicleHalt", (int)Mathf.Sign(Vehicle.Rigidbody.velocity.x), "In");

				Mux.Play(animatorHalt, 0);
				break;

				case DriverState.VehicleWarpSpeed:
				MeshAnimator animatorWarp;

				// The transition plays only when coming from VehicleAccel; its completion starts
				// VehicleWarpSpeedLoop.
				if (oldState == DriverState.VehicleAccel)
				{
					animatorWarp = GetAnimator("VehicleFastToWarpSpeed", 1, string.Empty);
				}
				else
				{
					animatorWarp = GetAnimator("VehicleWarpSpeed", 1, "In");
				}

				Mux.Play(animatorWarp, 0);
				break;

				case DriverState.VehicleCupcake:
				var animatorCupcake = Mux.GetAnimator("CarCupcake");

				Mux.Play(animatorCupcake, 0);
				break;

				case DriverState.ArrivalExitVehicle:
				// Rotating by minus the current z angle turns the driver upright about the point
				// below its centre before it climbs out.
				Rotate(-Transform.eulerAngles.z);

				ArrivalAnimator = Mux.GetAnimator("CarExitStart");
				Mux.Play(ArrivalAnimator);
				break;

				case DriverState.ArrivalGreeting:
				ArrivalAnimator = ArrivalGreetingAnimatorPool.NextAnimator;
				Mux.Play(ArrivalAnimator);

				if (OnArrivedAtDestination != null)
				{
					OnArrivedAtDestination(this);
				}
				break;
			}
		}

		/// <summary>
		/// Returns true and starts VehicleDrop when a released, free driver is over the scene
		/// vehicle and moving acceptably; the driver's velocity is then replaced by the throw
		/// velocity from its current position to the anchor.
		/// </summary>
		private bool CheckVehicleDrop()
		{
			// Try to get in vehicle
			if (!Vehicle &&
				SceneVehicle &&
				SceneVehicle.DriverAnchor)
			{
				var anchorTransform = SceneVehicle.DriverAnchor.GetComponent<Transform>();
				var driverTransform = Transform;
				var driverPosition = (Vector2)driverTransform.position;
				var velocity = GetThrowVelocity(driverTransform.position, anchorTransform.position, 0.5f);

				if (CheckVehicleDropPosition(SceneVehicle, driverPosition) &&
					CheckVehicleDropVelocity(velocity))
				{
					Rigidbody.velocity = velocity;
					State = DriverState.VehicleDrop;
					
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true if the driver's bounds contains the vehicle at the specified
		/// position (adjusted with some override values).
		/// </summary>
		private bool CheckVehicleDropPosition(VehicleController vehicle, Vector2 position)
		{
			if (Mux && Mux.Animator)
			{
				var driverBounds = Mux.Animator.Bounds;
				// Both boxes get one unit of depth, the vehicle box moves to the driver's z, and
				// the vehicle box grows 100 units in height, so the test is in effect a horizontal
				// overlap with the vehicle.
				driverBounds.size += Vector3.forward;

				var vehicleBounds = vehicle.Bounds;
				vehicleBounds.center = new Vector3(vehicleBounds.center.x, vehicleBounds.center.y, driverBounds.center.z);
				vehicleBounds.size += Vector3.up * 100.0f;
				vehicleBounds.size += Vector3.forward;

				// Check that vehicle bounds intersect driver animator bounds
				return driverBounds.Intersects(vehicleBounds);
			}

			return false;
		}

		/// <summary>
		/// Returns true if the driver's vehicle drop velocity is acceptable.
		/// </summary>
		private bool CheckVehicleDropVelocity(Vector2 velocity)
		{
			// Example: a driver x velocity of 2 with a throw x velocity of 1.2 passes, −2 with the
			// same throw fails, and any x velocity under 0.5 in size passes.
			var driverRigidbodyVelocity = Rigidbody.velocity;

			// Check that driver has low enough velocity before falling into vehicle
			if (Mathf.Abs(driverRigidbodyVelocity.x) < 0.5f)
			{
				return true;
			}

			// Check that driver velocity have the same-ish direction and not extremely fast
			if (Mathf.Abs(driverRigidbodyVelocity.x) < 3.0f && Mathf.Sign(velocity.x) == Mathf.Sign(driverRigidbodyVelocity.x))
			{
				return true;
			}

			return false;
		}

		private MeshAnimator GetAnimator(string name, int direction, string type)
		{

			// Strips one trailing In, Loop or Out, with an optional Reverse before it, then
			// rebuilds the name: VehicleFastReverseIn with direction 1 and type Loop gives
			// VehicleFastLoop. A name without such a suffix, such as VehicleFastToWarpSpeed,
			// passes through and stays unchanged when the type is empty.
			var nameWithoutInLoopOut = Regex.Replace(name, "(Reverse)?(In|Loop|Out)$", string.Empty);
			var directionIfReverse = direction < 0 ? "Reverse" : string.Empty;

			return Mux.GetAnimator(string.Format("{0}{1}{2}", nameWithoutInLoopOut, directionIfReverse, type));
		}

		private MeshAnimator GetAnimator(MeshAnimator animator, int direction, string type)
		{
			// A null animator yields an empty base name, so the lookup is for the bare suffix.
			return GetAnimator((animator) ? animator.name : string.Empty, direction, type);
		}

		private MeshAnimator GetInAnimator(MeshAnimator animator)
		{
			return GetInAnimator(animator, GetDirection(animator));
		}

		private MeshAnimator GetInAnimator(MeshAnimator animator, int direction)
		{
			return GetAnimator(animator, direction, "In");
		}

		private MeshAnimator GetLoopAnimator(MeshAnimator animator)
		{
			return GetLoopAnimator(animator, GetDirection(animator));
		}

		private MeshAnimator GetLoopAnimator(MeshAnimator animator, int direction)
		{
			return GetAnimator(animator, direction, "Loop");
		}

		private MeshAnimator GetOutAnimator(MeshAnimator animator)
		{
			return GetOutAnimator(animator, GetDirection(animator));
		}

		private MeshAnimator GetOutAnimator(MeshAnimator animator, int direction)
		{
			return GetAnimator(animator, direction, "Out");
		}

		private int GetDirection(MeshAnimator animator)
		{
			// Direction is −1 for any name containing Reverse and 1 otherwise.
			return (animator && animator.name.Contains("Reverse")) ? -1 : 1;
		}

		public void ConnectToVehicle(VehicleController vehicle)
		{
			// Kinematic is set first so UpdateVelocity and UpdateTransform treat the driver as
			// riding; the state changes before Vehicle is assigned.
			Rigidbody.isKinematic = true;
			State = DriverState.VehicleIdle;

			Vehicle = vehicle;

			if (Vehicle)
			{
				if (Vehicle.Motor)
				{
					// Each connect adds these handlers, and DisconnectFromVehicle removes them.
					Vehicle.Motor.OnVehicleMotorStateDidChange += OnVehicleMotorStateDidChange;
				}

				if (Vehicle.Wheels != null)
				{
					foreach (var wheel in Vehicle.Wheels)
					{
						wheel.OnVehicleWheelCollisionEnter += OnVehicleWheelCollisionEnter;
						wheel.OnVehicleWheelCollisionExit += OnVehicleWheelCollisionExit;
					}
				}
			}

			if (OnConnectedToVehicle != null)
			{
				OnConnectedToVehicle(this);
			}
		}

		public void DisconnectFromVehicle(VehicleController vehicle)
		{
			// Works on the current Vehicle and does nothing when there is none.
			if (Vehicle)
			{
				if (Vehicle.Motor)
				{
					Vehicle.Motor.OnVehicleMotorStateDidChange -= OnVehicleMotorStateDidChange;
				}

				if (Vehicle.Wheels != null)
				{
					foreach (var wheel in Vehicle.Wheels)
					{
						wheel.OnVehicleWheelCollisionEnter -= OnVehicleWheelCollisionEnter;
						wheel.OnVehicleWheelCollisionExit -= OnVehicleWheelCollisionExit;
					}
				}

				Rigidbody.isKinematic = false;
				RigidbodyDrag.enabled = true;
				// A driver still being dragged goes to StandDrag, otherwise to StandIdle.
				State = (RigidbodyDrag.IsDragging) ? DriverState.StandDrag : DriverState.StandIdle;
				Vehicle = null;

				if (OnDisconnectedFromVehicle != null)
				{
					OnDisconnectedFromVehicle(this);
				}
			}
		}

		public void Arrival(Vector3 targetPosition, DriverEventHandler onArrived)
		{
			if (Vehicle)
			{
				// The first assignment uprights the driver and plays the exit start while it is
				// still riding. DisconnectFromVehicle then resets the state to a standing one, so
				// ArrivalExitVehicle is set again afterwards.
				State = DriverState.ArrivalExitVehicle;
				DisconnectFromVehicle(Vehicle);
				State = DriverState.ArrivalExitVehicle;

				// Disable manual driving
				RigidbodyDrag.enabled = false;

				if (OnDisconnectedFromVehicle != null)
				{
					OnDisconnectedFromVehicle(this);
				}

				// The caller's handler is added to OnArrivedAtDestination and called when the
				// greeting starts.
				if (onArrived != null)
				{
					OnArrivedAtDestination += onArrived;
				}

				// A clearance of 1.0 makes the jump out peak a full unit above the higher end.
				Rigidbody.velocity = GetThrowVelocity(transform.position, targetPosition, 1.0f);
			}
		}

		/// <summary>
		/// Calculates the average velocity of a specified velocity data.
		/// </summary>
		private Vector2 CalculateAverageVelocity(List<Vector2> data)
		{
			// Plain mean of the window: sum the samples, then divide each component by the count.
			var value = Vector2.zero;

			foreach (var element in data)
			{
				value += element;
			}

			value.x = value.x / data.Count;
			value.y = value.y / data.Count;

			return value;
		}

		/// <summary>
		/// Resets the average velocity data
		/// </summary>
		private void ClearAverageVelocity()
		{
			AverageVelocityData = null;
			AverageVelocity = Vector2.zero;
		}

		/// <summary>
		/// Gets position nearest exiting driver's bounds from the driver's bounds which is off camera.
		/// </summary>
		/// <returns>The nearest <see cref="Vector3"/>.</returns>
		private Vector3 GetNearestOffCameraPosition(Bounds cameraBounds, Bounds driverBounds, Vector3 driverOffset)
		{
			// The x is one driver width outside the camera, on the side of the driver's centre.
			// The y puts the bottom of the bounds on the road, and adding driverOffset turns the
			// centre back into a transform position.
			var nearestPosition = driverBounds.center;

			// Set x
			if (driverBounds.center.x > cameraBounds.center.x)
			{
				nearestPosition.x = cameraBounds.max.x + driverBounds.size.x;
			}
			else
			{
				nearestPosition.x = cameraBounds.min.x - driverBounds.size.x;
			}

			// Set y
			nearestPosition.y = GetRoadPositionAt(nearestPosition.x).y + driverBounds.extents.y;

			// Return nearest position plus driver offset
			return nearestPosition + driverOffset;
		}

		/// <summary>
		/// Gets position nearest the driver's bounds which is on camera.
		/// </summary>
		/// <returns>The nearest <see cref="Vector3"/>.</returns>
		private Vector3 GetNearestOnCameraPosition(Bounds cameraBounds, Bounds driverBounds, Vector3 driverOffset)
		{
			// Mirror of the off-camera position: one driver width inside the same camera edge, on
			// the road.
			var nearestPosition = driverBounds.center;

			// Set x
			if (driverBounds.center.x > cameraBounds.center.x)
			{
				nearestPosition.x = cameraBounds.max.x - driverBounds.size.x;
			}
			else
			{
				nearestPosition.x = cameraBounds.min.x + driverBounds.size.x;
			}

			// Set y
			nearestPosition.y = GetRoadPositionAt(nearestPosition.x).y + driverBounds.extents.y;

			// Return nearest position plus driver offset
			return nearestPosition + driverOffset;
		}

		/// <summary>
		/// Gets the road's position at a specified x coordinate.
		/// </summary>
		/// <param name="x">The x component.</param>
		private Vector2 GetRoadPositionAt(float x)
		{
			// Casts straight down from y 1000 against the Road layer only; a miss returns negative
			// infinity for y.
			var hit = Physics2D.Raycast(new Vector2(x, 1000.0f), new Vector2(0.0f, -1), float.PositiveInfinity, 1 << LayerMask.NameToLayer("Road"));

			return (hit.collider) ? hit.point : new Vector2(x, float.NegativeInfinity);
		}

		/// <summary>
		/// Gets velocity to throw a rigidbody from the current to specified target position.
		/// </summary>
		private Vector2 GetThrowVelocity(Vector2 current, Vector2 target, float clearance)
		{
			// ac is the height of the peak above the start: the clearance if the target is lower,
			// or the rise plus the clearance if it is higher, so the peak is always the clearance
			// above the higher point.
			var dx = target.x - current.x;
			var dy = target.y - current.y;

			// Calculate adjust height for throw
			var ac = clearance - Mathf.Min(-dy, 0.0f);

			// Calculate y velocity
			var g = Mathf.Abs(Physics2D.gravity.y);
			// Launch speed needed to rise by ac; ty1 is the time to the peak and ty2 the time to
			// fall ac − dy down to the target.
			var vy = Mathf.Sqrt(2.0f*g*ac);

			// Calculate y time
			var ty1 = vy / g;
			var ty2 = Mathf.Sqrt(2.0f*(ac - dy) / g);
			var ty = ty1 + ty2;

			// Calculate x velocity
			var vx = dx / ty;

			// Worked with g = 10, start (0,0), target (2,−1) and clearance 0.5: ac = 0.5, vy ≈
			// 3.16, ty1 ≈ 0.32, ty2 = √0.3 ≈ 0.55, so vx ≈ 2 / 0.86 ≈ 2.31.
			return new Vector2(vx, vy);
		}

		/// <summary>
		/// Determines whether the specified touch is a tap.
		/// </summary>
		private bool IsTap(PelneTra.Touch touch)
		{
			// The touch's total moved pixels are laid out horizontally from its position, so their
			// length can be measured in world units at the driver's depth.
			var rightPosition = (Vector2)ScreenToWorldPoint(touch.Position + Vector2.right * touch.DistanceMovedInPixels);
			var previousPosition = (Vector2)ScreenToWorldPoint(touch.PreviousPosition);
			var currentPosition = (Vector2)ScreenToWorldPoint(touch.Position);
			var distanceToPrevious = (previousPosition - currentPosition).magnitude;
			var distanceToRight = (rightPosition - currentPosition).magnitude;
			
			// A tap moved under 0.1 units in its last step and under 0.3 units in total.
			return distanceToPrevious < 0.1f && distanceToRight < 0.3f;
		}

		/// <summary>
		/// Converts a screen point to world point using the main camera assuming the screen point
		/// exists on the same plane as the driver.
		/// </summary>
		private Vector3 ScreenToWorldPoint(Vector3 screenPoint)
		{
			var worldPoint = screenPoint;
			// The screen point's z is set to the distance from the camera to the driver's plane,
			// so ScreenToWorldPoint lands on that plane.
			worldPoint.z = Transform.position.z - Camera.transform.position.z;
			worldPoint = Camera.ScreenToWorldPoint(worldPoint);

			return worldPoint;
		}

		private bool ThrowIntoSceneVehicle()
		{
			if (!Vehicle &&
				SceneVehicle &&
				SceneVehicle.DriverAnchor)
			{
				var anchorTransform = SceneVehicle.DriverAnchor.GetComponent<Transform>();
				var driverTransform = Transform;

				// Uses a clearance of 0.75, higher than the 0.5 used for a released drag; no
				// checks are made on the driver's position or speed.
				var throwVelocity = GetThrowVelocity(driverTransform.position, anchorTransform.position, 0.75f);

				Rigidbody.velocity = throwVelocity;
				State = DriverState.VehicleDrop;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Rotates the driver by a specified number of degrees.
		/// </summary>
		/// <param name="deltaDegrees">Delta degrees.</param>
		private void Rotate(float deltaDegrees)
		{
			var center = Transform.TransformPoint(Vector3.down * 0.3f); // Roughly driver's south to assume driver is resting on 'ground'

			Transform.RotateAround(center, Vector3.forward, deltaDegrees);
		}

		#endregion

		#region Animators and Scale Behaviours

		/// <summary>
		/// Each is false until its behaviour has been created, so the stop methods never create
		/// components.
		/// </summary>
		private bool IsBouncing { get { return m_Bounce && m_Bounce.enabled; } }
		private bool IsPulsing { get { return m_Pulse && m_Pulse.enabled; } }
		private bool IsSquishing { get { return m_Squish && m_Squish.enabled; } }

		private void InitScaleBehaviours()
		{
			Bounce.Init();
			Bounce.enabled = false;

			Pulse.Init();
			Pulse.enabled = false;

			Squish.Init();
			Squish.enabled = false;
		}

		private void StopScaleBehaviours()
		{
			StopBounce();
			StopPulse();
			StopSquish();
		}

		private void StopBounce()
		{
			if (IsBouncing)
			{
				// Stopping also restores the initial scale; Squish uses its own Stop instead.
				Bounce.enabled = false;
				Bounce.transform.localScale = Bounce.InitialScale;
			}
		}

		private void StopPulse()
		{
			if (IsPulsing)
			{
				Pulse.enabled = false;
				Pulse.transform.localScale = Pulse.InitialScale;
			}
		}

		private void StopSquish()
		{
			if (IsSquishing)
			{
				Squish.Stop();
			}
		}

		private void TriggerBounce()
		{
			// Stop other scale stuff
			StopPulse();
			// Bounce, Pulse and Squish never run together: each trigger first stops the other two.
			StopSquish();

			Bounce.Trigger();
		}

		private void TriggerPulse()
		{
			// Stop other scale stuff
			StopBounce();
			StopSquish();

			Pulse.enabled = true;
		}

		private void TriggerSquish()
		{
			// Stop other scale stuff
			StopBounce();
			StopPulse();

			if (Mux && Mux.Animator)
			{
				var bounds = Mux.Animator.Bounds;
				var position = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);

				// Passes the bottom centre of the current animation's bounds, in the Squish
				// object's local space, as LocalBottom.
				Squish.LocalBottom = Squish.transform.InverseTransformPoint(position);
			}

			Squish.Trigger();
		}

		#region Special Handled Animators

		public void DoCupcake()
		{
			// Passing through Unknown forces a real change, so a repeated cupcake replays
			// CarCupcake from the start; Unknown itself plays nothing.
			if (State == DriverState.VehicleCupcake)
			{
				State = DriverState.Unknown;
			}

			State = DriverState.VehicleCupcake;
		}
		#endregion

		#endregion
	}
}
