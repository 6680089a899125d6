/*
 * Coordinates a 2D vehicle's child parts (body, wheels, axles, motor, drag handler) and keeps it
 * on the road and in view during each physics step. Child components are looked up on first access
 * and cached. On enable it subscribes to the scene's driver and suitcase events, puts the vehicle
 * back at its start with zero velocity, registers itself as Current, and waits for the road bounds
 * before computing its horizontal drivable range. Each FixedUpdate refreshes the wheel contact
 * flags and then clamps position, limits velocity, applies hill boost and corrects flips, so the
 * later steps read this step's flags.
 */
using System.Collections;
using System.Collections.Generic;
using RoadTrip.Physics;
using RoadTrip.Terrain;
using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// Implements the drag limit and observer interfaces so a RigidbodyDrag2D can constrain where
	/// this vehicle is pulled and report when drags start and stop.
	/// </summary>
	public class VehicleController : MonoBehaviour, IRigidbodyDragLimitOffsetFromCenterOfMass2D, IRigidbodyDragLimitTouchPosition2D, IRigidbodyDragObserver2D, IVehicle {
		[System.NonSerialized] protected VehicleAudio m_Audio;
		[System.NonSerialized] protected VehicleAxle[] m_Axles;
		[System.NonSerialized] protected VehicleBody m_Body;
		[System.NonSerialized] protected DriverAnchor m_DriverAnchor;
		[System.NonSerialized] protected Transform m_EffectsContainer;
		[System.NonSerialized] protected VehicleMotor m_Motor;
		[System.NonSerialized] protected VehicleMusic m_Music;
		[System.NonSerialized] protected Rigidbody2D m_Rigidbody;
		[System.NonSerialized] protected RigidbodyDrag2D m_RigidbodyDrag;
		[System.NonSerialized] protected DrivingController m_Scene;
		[System.NonSerialized] protected SquishScaleBehaviour m_Squish;
		[System.NonSerialized] protected SuitcaseAnchor m_SuitcaseAnchor;
		[System.NonSerialized] protected HashSet<Touch> m_Touches;
		[System.NonSerialized] protected Transform m_Transform;
		[System.NonSerialized] protected VehicleTrunk m_Trunk;
		[UnityEngine.SerializeField] protected VehicleType m_Type;
		[UnityEngine.SerializeField] protected FuelType m_FuelType;
		[System.NonSerialized] protected VehicleWheel[] m_Wheels;
		/// <summary>
		/// Scales how far a dragged touch may sit horizontally from the camera centre in
		/// LimitTouchPosition; it is set to TouchScaleMax when a drag begins and eased toward
		/// TouchScaleMin on each move.
		/// </summary>
		private float TouchScale;
		private float TouchScaleMax = 1f;
		private float TouchScaleMin = 0.2f;

		/// <summary>
		/// Recomputed at the start of every FixedUpdate: it is true when at least one wheel reports
		/// road contact in that step.
		/// </summary>
		public bool AnyWheelIsCollidingWithRoad {
			get;
			protected set;
		}

		public bool AnyWheelRecentlyCollidedWithRoad {
			get;
			protected set;
		}

		/// <summary>
		/// Captured in Awake and written back in every OnEnable, so re-enabling the vehicle returns
		/// it to where it first woke.
		/// </summary>
		public Vector3 AwakePosition {
			get;
			protected set;
		}

		public VehicleAudio Audio {
			get {
				if (m_Audio == null) {
					m_Audio = this.GetComponentInChildren<VehicleAudio>();
				}
				return m_Audio;
			}
		}

		public VehicleAxle[] Axles {
			get {
				if (m_Axles == null) {
					m_Axles = this.GetComponentsInChildren<VehicleAxle>(true);
				}
				return m_Axles;
			}
		}

		public VehicleBody Body {
			get {
				if (m_Body == null) {
					m_Body = this.GetComponentInChildren<VehicleBody>();
				}
				return m_Body;
			}
		}

		public Bounds Bounds {
			get {
				// The body animator's bounds grown to enclose every wheel's; the clamping code
				// uses its extents as the vehicle's half size.
				Bounds bounds = this.Body.Animator.Bounds;
				foreach (VehicleWheel wheel in this.Wheels) {
					bounds.Encapsulate(wheel.Animator.Bounds);
				}
				return bounds;
			}
		}

		public Camera Camera {
			// The double negation uses Unity's object-to-bool conversion, so a missing or
			// destroyed drag component yields null.
			get { return (!!this.RigidbodyDrag) ? this.RigidbodyDrag.Camera : null; }
		}

		/// <summary>
		/// Incremented on each drag begin; nothing here decreases it.
		/// </summary>
		public int DragCount {
			get;
			protected set;
		}

		/// <summary>
		/// Stays a zero-size Bounds until CalculateDrivableAreaAsync finishes; ClampPosition and
		/// PreventFlip do nothing while its size is below 0.001.
		/// </summary>
		public Bounds DrivableArea {
			get;
			protected set;
		}

		public DriverController Driver {
			get;
			protected set;
		}

		public DriverAnchor DriverAnchor {
			get {
				if (m_DriverAnchor == null) {
					m_DriverAnchor = this.GetComponentInChildren<DriverAnchor>();
				}
				return m_DriverAnchor;
			}
		}

		public Transform EffectsContainer {
			get {
				// The ?? operator ignores Unity's destroyed-object check, but the test below
				// catches that case and builds a new container as a sibling under the same parent;
				// a vehicle with no parent cannot take this path.
				this.m_EffectsContainer = this.m_EffectsContainer ?? this.Transform.parent.Find("EffectsContainer");
				if (!this.m_EffectsContainer) {
					this.m_EffectsContainer = new GameObject("EffectsContainer").GetComponent<Transform>();
					this.m_EffectsContainer.parent = this.Transform.parent;
				}
				return this.m_EffectsContainer;
			}
		}

		public bool IsVisible {
			get {
				// Inactive children are excluded; the result is true as soon as any renderer is
				// seen by any camera.
				Renderer[] renderers = this.GetComponentsInChildren<Renderer>();
				foreach (Renderer renderer in renderers) {
					if (renderer.isVisible) {
						return true;
					}
				}
				return false;
			}
		}

		public float MaxWheelSpeed {
			get {
				// With no wheels the loop never runs and the result stays negative infinity.
				float maxSpeed = float.NegativeInfinity;
				foreach (VehicleWheel wheel in this.Wheels) {
					maxSpeed = Mathf.Max(maxSpeed, wheel.MotorSpeedMax);
				}
				return maxSpeed;
			}
		}

		public VehicleMotor Motor {
			get {
				if (m_Motor == null) {
					m_Motor = this.GetComponent<VehicleMotor>();
				}
				return m_Motor;
			}
		}

		public VehicleMusic Music {
			get {
				this.m_Music = this.m_Music ?? this.GetComponentInChildren<VehicleMusic>();
				return this.m_Music;
			}
		}

		public Rigidbody2D Rigidbody {
			get {
				if (m_Rigidbody == null) {
					m_Rigidbody = this.GetComponent<Rigidbody2D>();
				}
				return m_Rigidbody;
			}
		}

		public RigidbodyDrag2D RigidbodyDrag {
			get {
				if (m_RigidbodyDrag == null) {
					m_RigidbodyDrag = this.GetComponent<RigidbodyDrag2D>();
				}
				return m_RigidbodyDrag;
			}
		}

		public SquishScaleBehaviour Squish {
			get {
				if (m_Squish == null) {
					// Read before AddComponent so LocalBottom is based on the vehicle's size at
					// first access.
					Bounds bounds = this.Bounds;

					m_Squish = this.gameObject.AddComponent<SquishScaleBehaviour>();
					m_Squish.AmplitudeInPercent = 15f;
					m_Squish.DurationInFrames = 30;
					m_Squish.Damping = 0.30f;
					m_Squish.Strength = 0.20f;
					// Bottom centre of the bounds in local space; for bounds centred at (2, 1, 0)
					// with min.y 0.5, the world point (2, 0.5, 0) is converted.
					m_Squish.LocalBottom = Transform.InverseTransformPoint(new Vector3(bounds.center.x, bounds.min.y, bounds.center.z));
				}
				return m_Squish;
			}
		}

		public SuitcaseController Suitcase {
			get;
			protected set;
		}

		public SuitcaseAnchor SuitcaseAnchor {
			get {
				if (m_SuitcaseAnchor == null) {
					m_SuitcaseAnchor = this.GetComponentInChildren<SuitcaseAnchor>();
				}
				return m_SuitcaseAnchor;
			}
		}

		public Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}

		public VehicleTrunk Trunk {
			get {
				if (m_Trunk == null) {
					m_Trunk = this.GetComponentInChildren<VehicleTrunk>();
				}
				return m_Trunk;
			}
		}

		public VehicleType Type {
			get { return this.m_Type; }
		}

		public FuelType FuelType {
			get { return this.m_FuelType; }
		}

		public DrivingController Scene {
			get {
				if (m_Scene == null) {
					m_Scene = this.GetComponentInParent<DrivingController>();
				}
				return m_Scene;
			}
		}

		public VehicleWheel[] Wheels {
			get {
				if (m_Wheels == null) {
					// Passing true also collects inactive wheels.
					m_Wheels = this.GetComponentsInChildren<VehicleWheel>(true);
				}
				return m_Wheels;
			}
		}

		/// <summary>
		/// Gets the current instance of VehicleController that's initialized.
		/// </summary>
		/// <value>The current.</value>
		public static VehicleController Current {
			get;
			protected set;
		}

		// Methods

		void Awake() {
			this.AwakePosition = this.GetComponent<Transform>().position;
		}

		void FixedUpdate() {
			// Cleared first so the flags only reflect wheels that report contact in this step.
			this.AnyWheelIsCollidingWithRoad = false;
			this.AnyWheelRecentlyCollidedWithRoad = false;
			if (this.Wheels != null) {
				foreach (VehicleWheel wheel in this.Wheels) {
					if (wheel.IsCollidingWithRoad) {
						this.AnyWheelIsCollidingWithRoad = true;
					}
					if (wheel.RecentlyCollidedWithRoad) {
						this.AnyWheelRecentlyCollidedWithRoad = true;
					}
				}
			}
			// ClampVelocity and HillBoost read AnyWheelIsCollidingWithRoad, so they must run after
			// the loop above.
			this.ClampPosition();
			this.ClampVelocity();
			this.HillBoost();
			this.PreventFlip();
		}

		void OnDisable() {
			// Unsubscribes the same four handlers that OnEnable added, so repeated enable and
			// disable cycles do not stack callbacks.
			DrivingController scene = this.Scene;
			if (scene) {
				scene.Driver.OnConnectedToVehicle -= this.OnDriverConnected;
				scene.Driver.OnDisconnectedFromVehicle -= this.OnDriverDisconnected;
				scene.Suitcase.OnConnectedToVehicle -= this.OnSuitcaseConnected;
				scene.Suitcase.OnDisconnectedFromVehicle -= this.OnSuitcaseDisconnected;
			}
			// Clears Current only if it still points here, so a vehicle enabled later keeps its
			// registration.
			if (VehicleController.Current == this) {
				VehicleController.Current = null;
			}
		}

		void OnEnable() {
			DrivingController scene = this.GetComponentInParent<DrivingController>();
			if (scene) {
				scene.Driver.OnConnectedToVehicle += this.OnDriverConnected;
				scene.Driver.OnDisconnectedFromVehicle += this.OnDriverDisconnected;
				scene.Suitcase.OnConnectedToVehicle += this.OnSuitcaseConnected;
				scene.Suitcase.OnDisconnectedFromVehicle += this.OnSuitcaseDisconnected;
			}
			// Every child body, including inactive ones, loses its speed and spin so nothing
			// carries motion into the reset position.
			this.GetComponent<Transform>().position = this.AwakePosition;
			foreach (Rigidbody2D rigidbody in this.GetComponentsInChildren<Rigidbody2D>(true)) {
				rigidbody.angularVelocity = 0;
				rigidbody.velocity = Vector3.zero;
			}
			this.Squish.Init();
			// Squish is initialised now but stays disabled until a driver or suitcase connects and
			// calls Trigger.
			this.Squish.enabled = false;
			VehicleController.Current = this;
			this.StartCoroutine(this.CalculateDrivableAreaAsync());
		}

		void Start() {
			this.CheckTouchEnabled();
		}

		IEnumerator CalculateDrivableAreaAsync() {
			// Polls once per frame until a trip builder exists and reports road bounds with a
			// non-zero size.
			while (!TripBuilder.Current || TripBuilder.Current.RoadBounds.size.magnitude == 0) {
				yield return null;
			}
			DrivableArea = CalculateDrivableArea();
		}

		Bounds CalculateDrivableArea() {
			Bounds vehicleBounds = this.Bounds;
			Bounds bounds = TripBuilder.Current.RoadBounds;
			// Offset from the vehicle's visual centre to its pivot, so the limits apply to
			// transform.position rather than to the bounds centre.
			Vector3 centerOffset = this.transform.position - vehicleBounds.center;

			// Example: road x from 0 to 100, vehicle half width 2, pivot 0.5 left of the bounds
			// centre gives min = 0 + 2 - 0.5 = 1.5 and max = 100 - 2 - 0.5 = 97.5.
			float min = bounds.min.x + vehicleBounds.extents.x + centerOffset.x;
			float max = bounds.max.x - vehicleBounds.extents.x + centerOffset.x;
			Bounds drivableArea = new Bounds();
			// Only x is meaningful; the y and z of both corners are zero.
			drivableArea.SetMinMax(Vector3.right * min, Vector3.right * max);
			return drivableArea;
		}

		/// <summary>
		/// Scales input down to 0 when pushing toward an edge of DrivableArea; a zero input or
		/// motion away from the edge returns 1.
		/// </summary>
		public float GetDrivableAreaMultiplier(float input) {
			Bounds area = this.DrivableArea;
			Vector3 position = this.Transform.position;
			Vector3 a;
			Vector3 b;
			float multiplier = 1.0f;

			a = area.min + Vector3.right * 0.01f;
			b = a + Vector3.right * 0.2f;
			if (position.x < b.x && input < 0f) {
				// Example: area.min.x 1.5 gives a 1.51 and b 1.71; at x 1.61 with negative input
				// the multiplier is 0.1 / 0.2 = 0.5.
				multiplier = (position.x - a.x) / (b.x - a.x);
				multiplier = Mathf.Clamp(multiplier, 0f, 1f);
				return multiplier;
			}

			a = area.max + Vector3.left * 0.2f;
			b = area.max + Vector3.left * 0.01f;
			if (position.x > a.x && input > 0f) {
				// This ramp spans 0.19 units and is inverted, so it reads 1 at a and 0 at b.
				multiplier = (position.x - a.x) / (b.x - a.x);
				multiplier = Mathf.Clamp(multiplier, 0f, 1f);
				multiplier = 1.0f - multiplier;
				return multiplier;
			}

			return 1f;
		}

		public void OnDriverConnected(DriverController driver) {
			this.Driver = driver;
			this.Squish.Trigger();
			this.CheckTouchEnabled();
		}

		public void OnDriverDisconnected(DriverController driver) {
			this.Driver = null;
			this.CheckTouchEnabled();
		}

		public void OnSuitcaseConnected(SuitcaseController suitcase) {
			this.Suitcase = suitcase;
			this.Squish.Trigger();
			this.CheckTouchEnabled();
		}

		public void OnSuitcaseDisconnected(SuitcaseController suitcase) {
			this.Suitcase = null;
			this.CheckTouchEnabled();

		}

		public void OnDragBegan2D(RigidbodyDrag2D drag) {
			this.DragCount += 1;
			// Each new drag restarts at full scale so the first touch position is not pulled
			// toward the centre.
			this.TouchScale = this.TouchScaleMax;
		}

		public void OnDragMoved2D(RigidbodyDrag2D drag) {
			// Eases 10% of the way to the minimum per move event: 1 becomes 0.92, then 0.848, and
			// so on.
			this.TouchScale = Mathf.Lerp(this.TouchScale, this.TouchScaleMin, 0.1f);
		}

		public void OnDragEnded2D(RigidbodyDrag2D drag) {
			// On release, each active child body is capped at speed 10 so a fast drag does not
			// fling the vehicle; direction is kept.
			foreach (Rigidbody2D rigidbody in this.GetComponentsInChildren<Rigidbody2D>()) {
				Vector2 velocity = rigidbody.velocity;
				if (velocity.magnitude > 10f) {
					velocity = Vector2.ClampMagnitude(velocity, 10f);
				}
				rigidbody.velocity = velocity;
			}
		}

		public void OnDragCancelled2D(RigidbodyDrag2D drag) {
			this.OnDragEnded2D(drag);
		}

		public Vector2 LimitOffsetFromCenterOfMass(RigidbodyDrag2D drag, Vector2 offsetFromCenterOfMass) {
			// Keeps the drag anchor within 0.2 units of the centre of mass.
			return Vector2.ClampMagnitude(offsetFromCenterOfMass, 0.2f);
		}

		public Vector3 LimitTouchPosition(RigidbodyDrag2D drag, Vector3 touchPosition) {
			Bounds bounds = this.Bounds;
			Bounds frustrum = this.Scene.Camera.BoundsAtZ(this.Transform.position.z);
			Bounds road = TripBuilder.Current.RoadBounds;
			// Offset from the visual centre to the drag anchor, so the limits below constrain the
			// anchor and keep the vehicle's box inside them.
			Vector3 centerOffset = RigidbodyDrag.Transform.TransformPoint(RigidbodyDrag.Offset) - bounds.center;

			// Example: frustum centre x 10, drag offset 0, touch x 14 and TouchScale 0.5 give 10 +
			// 4 * 0.5 = 12.
			touchPosition.x = frustrum.center.x + drag.Offset.x + (touchPosition.x - frustrum.center.x - drag.Offset.x) * TouchScale;
			touchPosition.x = Mathf.Clamp(touchPosition.x, frustrum.min.x + bounds.extents.x + centerOffset.x, frustrum.max.x - bounds.extents.x + centerOffset.x);
			// The road clamp runs after the camera clamp, so it prevails when the two ranges
			// disagree.
			touchPosition.x = Mathf.Clamp(touchPosition.x, road.min.x + bounds.extents.x + centerOffset.x, road.max.x - bounds.extents.x + centerOffset.x);
            touchPosition.y = Mathf.Min(touchPosition.y, frustrum.max.y - bounds.extents.y + centerOffset.y);
			
			// Find the wheel that's closest to the touch position
			float closestWheelDistance = float.PositiveInfinity;
			VehicleWheel closestWheel = null;
			foreach(VehicleWheel wheel in Wheels) {
				float distance = (touchPosition - wheel.Transform.position).magnitude;
				if(distance < closestWheelDistance) {
					closestWheel = wheel;
					closestWheelDistance = distance;
				}
			}
			
			// Clamp y position so it doesn't drop onto the road.
			if(!!closestWheel.Road.collider) {
				// Keeps the touch at least half a wheel radius above the nearest wheel's road hit
				// point, but only when that wheel has a road collider.
				touchPosition.y = Mathf.Max(touchPosition.y, closestWheel.Road.point.y + closestWheel.Collider.radius * 0.5f);
			}

			return touchPosition;
		}

		void CheckTouchEnabled() {
			// Input is accepted only while both a driver and a suitcase are connected; losing
			// either turns off the motor and dragging.
			bool enabled = !!this.Driver && !!this.Suitcase;
			this.Motor.enabled = enabled;
			this.RigidbodyDrag.enabled = enabled;
		}

		void ClampPosition() {
			Bounds area = this.DrivableArea;
			if (area.size.magnitude < 0.001f) {
				return;
			}

			Rigidbody2D rigidbody = this.Rigidbody;
			Transform transform = this.Transform;
			Vector3 position = transform.position;
			Vector3 velocity = rigidbody.velocity;
			// Besides moving the vehicle back onto the edge, any velocity still pointing outward
			// is zeroed so it does not keep pressing out.
			if (position.x < area.min.x) {
				position.x = area.min.x;
				velocity.x = Mathf.Max(velocity.x, 0f);
				rigidbody.velocity = velocity;
				transform.position = position;
			}
			if (position.x > area.max.x) {
				position.x = area.max.x;
				velocity.x = Mathf.Min(velocity.x, 0f);
				rigidbody.velocity = velocity;
				transform.position = position;
			}
		}

		void ClampVelocity() {
			// Horizontal motion is removed while the driver is getting in or out.
			if (this.Scene.State == DrivingState.GettingOut || this.Scene.State == DrivingState.GettingIn) {
				Vector3 velocity = this.Rigidbody.velocity;
				velocity.x = 0;
				this.Rigidbody.velocity = velocity;
			}

			if (!this.RigidbodyDrag.IsDragging) {
				Bounds frustrum = this.Scene.Camera.BoundsAtZ(this.Transform.position.z);
				Bounds bounds = this.Bounds;
				// True when the vehicle's bottom is more than 0.5 units higher than the top of the
				// view.
				bool isBelowFrustrum = bounds.min.y > frustrum.max.y + 0.5f;
				bool isColliding = this.AnyWheelIsCollidingWithRoad;
				foreach (Rigidbody2D rigidbody in this.GetComponentsInChildren<Rigidbody2D>()) {
					Vector2 velocity = rigidbody.velocity;
					// When no wheel touches the road, speeds above 10 decay by 2% per physics
					// step.
					if (!isColliding && velocity.magnitude > 10f) {
						velocity *= 0.98f;
					}
					// if the vehicle is above the frustrum, limit its upward y velocity
					if (isBelowFrustrum && velocity.y > 0f) {
						velocity.y = 0f;
					}
					rigidbody.velocity = velocity;
				}
			}
		}

		void HillBoost() {
			float input = this.Motor.Input;
			Vector2 roadVector = this.Body.RoadVector;
			float angle = Vector2.Angle(Vector2.right, roadVector);
			float minAngle = 10f;
			float maxAngle = 45f;
			// 0 at 10 degrees or less and 1 at 45 or more; at 27.5 degrees it is 0.5, so full
			// input gives an impulse of 5 times the road vector.
			float percent = Mathf.Clamp((angle - minAngle) / (maxAngle - minAngle), 0f, 1f);
			float strength = 10f;
			Vector2 force = roadVector * strength * percent * input;
			// The impulse is applied only when it points upward, a wheel is on the road and no
			// drag is active.
			if (force.y > 0f && this.AnyWheelIsCollidingWithRoad && !this.RigidbodyDrag.IsDragging) {
				this.Rigidbody.AddForce(force, ForceMode2D.Impulse);
			}
		}

		void PreventFlip() {
			if (this.DrivableArea.size.magnitude < 0.001f) {
				return;
			}

			VehicleWheelMetrics wheelMetrics = new VehicleWheelMetrics(this);
			float averageAltitude = wheelMetrics.AverageRoadAltitude;
			float maxAltitude = 1.5f;
			float minAltitude = 0.3f;
			// Blends from road-relative tilt near the road (altitude 0.3 or less) to
			// world-relative tilt in the air (1.5 or more); at 0.9 each counts half.
			float altitudePercent = Mathf.Clamp((averageAltitude - minAltitude) / (maxAltitude - minAltitude), 0f, 1f);
			float bodyAngle = this.Body.DegreesRelativeToRoad;
			float zeroAngle = this.Body.DegreesRelativeToZero;
			float lerpBodyAngle = Mathf.Lerp(bodyAngle, zeroAngle, altitudePercent);
			float maxBodyAngle = 30f;
			float minBodyAngle = 5f;
			// Correction strength rises from 0 at 5 degrees to 0.7 at 30; at 17.5 degrees it is
			// 0.35.
			float anglePercent = Mathf.Clamp((Mathf.Abs(lerpBodyAngle) - minBodyAngle) / (maxBodyAngle - minBodyAngle), 0f, 1f);
			float maxStrength = 0.7f;
			float minStrength = 0f;
			float strength = Mathf.Lerp(minStrength, maxStrength, anglePercent);
			// Angular velocity is assigned rather than added, so it undoes strength times the tilt
			// in one step: 17.5 degrees at strength 0.35 and a 0.02 s step gives -306.25 deg/s,
			// turning 6.125 degrees back; below 5 degrees it sets the spin to zero.
			this.Rigidbody.angularVelocity = lerpBodyAngle / Time.fixedDeltaTime * strength * -1f;
		}

		public void SetPosition(Vector2 position) {
			transform.position = new Vector3(position.x, position.y, transform.position.z);
			// Aligns the vehicle's right axis with the body's road vector so it lands level with
			// the road.
			transform.right = Body.RoadVector;
				
			// This is here in the rare case the vehicle is colliding with the road when it respawns.
			// Because then it can go flying really fast when the road starts in.
			Rigidbody.velocity = Vector2.zero;
			Rigidbody.angularVelocity = 0;
				
			// Axles and wheels are separate bodies, so each needs its own reset; each is expected
			// to have a Rigidbody2D.
			foreach(var axle in Axles) {
				axle.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				axle.GetComponent<Rigidbody2D>().angularVelocity = 0;
			}
				
			foreach(var wheel in Wheels) {
				wheel.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
				wheel.GetComponent<Rigidbody2D>().angularVelocity = 0;
			}
		}
			
		public Vector2 GetPosition() {
			// The z coordinate is dropped.
			return transform.position;
		}
	}
}
