using System.Collections;
using MelvoRo;
using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// One wheel of a vehicle. On the road, the motor's gas drives the vehicle along the road up to the
	/// wheel's top speed, the brake slows it (locking the wheel as hard as it is pressed) and in neutral it
	/// rolls to a gentle stop. After each physics step the wheel looks down for the road under it, rests the
	/// vehicle on the road where it touches (so that a vehicle on its wheels takes the road's slope), and
	/// tells its listeners when it lands on the road and when it leaves it.
	/// </summary>
	public class VehicleWheel : MonoBehaviour {
		#region Fields
		/// <summary>
		/// The fastest the motor drives the vehicle along the road.
		/// </summary>
		[SerializeField] protected float m_MotorSpeedMax = 8f;

		/// <summary>
		/// How quickly the motor brings the vehicle up to the speed the gas asks for.
		/// </summary>
		[SerializeField] protected float m_MotorAcceleration = 6f;

		/// <summary>
		/// How quickly the brake, pressed fully, stops the vehicle.
		/// </summary>
		[SerializeField] protected float m_BrakeDeceleration = 11f;

		/// <summary>
		/// How quickly the vehicle rolls to a stop in neutral.
		/// </summary>
		[SerializeField] protected float m_RollingDeceleration = 1.5f;

		/// <summary>
		/// How far below the wheel the road is looked for.
		/// </summary>
		[SerializeField] protected float m_RoadSearchDistance = 10f;

		/// <summary>
		/// How long after leaving the road the wheel still counts as having touched it.
		/// </summary>
		[SerializeField] protected float m_RecentCollisionDuration = 0.1f;

		[System.NonSerialized] protected MeshAnimator m_Animator;
		[System.NonSerialized] protected float m_Brake;
		[System.NonSerialized] protected Vector3 m_AxlePosition;
		[System.NonSerialized] protected CircleCollider2D m_Collider;
		[System.NonSerialized] protected float m_FallSpeed;
		[System.NonSerialized] protected float m_LastRoadCollisionTime = float.NegativeInfinity;
		[System.NonSerialized] protected Rigidbody2D m_Rigidbody;
		[System.NonSerialized] protected Collider2D m_RoadCollider;
		[System.NonSerialized] protected int m_RoadMask;
		[System.NonSerialized] protected float m_RimSpeed;
		[System.NonSerialized] protected Transform m_Transform;
		[System.NonSerialized] protected VehicleController m_Vehicle;

		/// <summary>
		/// How far the wheel may be off the road and still be touching it.
		/// </summary>
		private const float ContactTolerance = 0.01f;
		#endregion // Fields



		#region Events
		public delegate void VehicleWheelCollisionDelegate(VehicleWheel wheel, Collision2D collision);

		public event VehicleWheelCollisionDelegate OnVehicleWheelCollisionEnter;
		public event VehicleWheelCollisionDelegate OnVehicleWheelCollisionExit;
		#endregion // Events



		#region Properties
		public MeshAnimator Animator {
			get {
				if (this.m_Animator == null) {
					this.m_Animator = this.GetComponent<MeshAnimator>();
				}
				return this.m_Animator;
			}
		}

		/// <summary>
		/// Whether there is speed to take off, with the wheel on the road to take it off.
		/// </summary>
		public bool CanDecelerate { get; protected set; }

		public CircleCollider2D Collider {
			get {
				if (this.m_Collider == null) {
					this.m_Collider = this.GetComponent<CircleCollider2D>();
				}
				return this.m_Collider;
			}
		}

		public bool IsCollidingWithRoad { get; protected set; }

		public float MotorSpeedMax {
			get { return this.m_MotorSpeedMax; }
		}

		public bool RecentlyCollidedWithRoad { get; protected set; }

		/// <summary>
		/// The road under the wheel, found by a ray straight down; no collider when there is none.
		/// </summary>
		public RaycastHit2D Road { get; protected set; }

		/// <summary>
		/// Whether the motor is slowing the vehicle down: braking, rolling or driving against the motion.
		/// </summary>
		public bool ShouldDecelerate { get; protected set; }

		/// <summary>
		/// How much slower than the road the rim turns while the wheel decelerates: 0 rolling, -1 locked.
		/// </summary>
		public float SlipRatioDecel { get; protected set; }

		/// <summary>
		/// The road under the wheel when it is a stunt ramp; no collider otherwise.
		/// </summary>
		public RaycastHit2D StuntRamp { get; protected set; }

		public Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}

		private VehicleController Vehicle {
			get {
				if (this.m_Vehicle == null) {
					this.m_Vehicle = this.GetComponentInParent<VehicleController>();
				}
				return this.m_Vehicle;
			}
		}

		private Rigidbody2D Rigidbody {
			get {
				if (this.m_Rigidbody == null) {
					this.m_Rigidbody = this.GetComponent<Rigidbody2D>();
				}
				return this.m_Rigidbody;
			}
		}

		/// <summary>
		/// The road's upward normal under the vehicle.
		/// </summary>
		private Vector2 RoadNormal {
			get {
				Vector2 road = this.Vehicle.Body ? this.Vehicle.Body.RoadVector : Vector2.right;
				Vector2 normal = road.sqrMagnitude > 0f ? new Vector2(-road.y, road.x) : Vector2.up;
				return normal.y < 0f ? -normal : normal;
			}
		}

		private int RoadMask {
			get {
				if (this.m_RoadMask == 0) {
					this.m_RoadMask = LayerMask.GetMask("Road");
				}
				return this.m_RoadMask;
			}
		}
		#endregion // Properties



		#region MonoBehaviour Functions
		private void Awake() {
			this.m_AxlePosition = this.Transform.localPosition;
		}

		private void FixedUpdate() {
			this.Drive();
		}

		private void OnDisable() {
			this.StopAllCoroutines();
		}

		private void OnEnable() {
			this.StartCoroutine(this.HoldOnRoadAsync());
		}

		private void OnCollisionEnter2D(Collision2D collision) {
			if (collision.gameObject.layer != LayerMask.NameToLayer("Road")) {
				return;
			}
			this.m_RoadCollider = collision.collider;
			this.m_LastRoadCollisionTime = Time.fixedTime;
			this.IsCollidingWithRoad = true;
			this.RecentlyCollidedWithRoad = true;
			if (this.OnVehicleWheelCollisionEnter != null) {
				this.OnVehicleWheelCollisionEnter(this, collision);
			}
		}

		private void OnCollisionExit2D(Collision2D collision) {
			if (collision.gameObject.layer != LayerMask.NameToLayer("Road")) {
				return;
			}
			this.m_RoadCollider = null;
			this.IsCollidingWithRoad = false;
			if (this.OnVehicleWheelCollisionExit != null) {
				this.OnVehicleWheelCollisionExit(this, collision);
			}
		}
		#endregion // MonoBehaviour Functions



		#region Driving
		/// <summary>
		/// Turns the motor's state and input into the vehicle's speed along the road, each wheel on the
		/// road doing its share, and spins the wheel.
		/// </summary>
		private void Drive() {
			VehicleController vehicle = this.Vehicle;
			VehicleMotor motor = vehicle.Motor;
			Rigidbody2D body = vehicle.Rigidbody;
			Vector2 normal = this.RoadNormal;
			Vector2 tangent = new Vector2(normal.y, -normal.x);
			float speed = Vector2.Dot(body.velocity, tangent);
			float input = motor ? motor.Input : 0f;

			float target = 0f;
			float rate = this.m_RollingDeceleration;
			float brake = 0f;
			switch (motor ? motor.State : VehicleMotorState.Off) {
				case VehicleMotorState.Gas:
					target = input * this.m_MotorSpeedMax * this.GetDrivableAreaMultiplier(input);
					rate = this.m_MotorAcceleration;
					break;
				case VehicleMotorState.Brake:
					brake = Mathf.Abs(input);
					rate = this.m_BrakeDeceleration * brake;
					break;
				case VehicleMotorState.Off:
					// A parked vehicle keeps its brake on.
					brake = 1f;
					rate = this.m_BrakeDeceleration;
					break;
			}

			this.m_Brake = brake;
			float change = Mathf.MoveTowards(speed, target, rate * Time.fixedDeltaTime) - speed;
			this.CanDecelerate = this.IsCollidingWithRoad && Mathf.Abs(speed) > 0.01f;
			this.ShouldDecelerate = Mathf.Abs(target) < Mathf.Abs(speed) || target * speed < 0f;
			if (this.IsCollidingWithRoad) {
				body.AddForce(tangent * change * body.mass / vehicle.Wheels.Length, ForceMode2D.Impulse);
				this.m_RimSpeed = speed * (1f - brake);
			} else {
				this.m_RimSpeed = Mathf.MoveTowards(this.m_RimSpeed, target, rate * Time.fixedDeltaTime);
			}
			this.SlipRatioDecel = this.CanDecelerate && this.ShouldDecelerate ? (this.m_RimSpeed - speed) / speed : 0f;
			this.Rigidbody.angularVelocity = -this.m_RimSpeed / this.Collider.radius * Mathf.Rad2Deg;
		}

		/// <summary>
		/// The share of the motor left near the ends of the drivable area; all of it until the trip has
		/// given the vehicle its drivable area.
		/// </summary>
		private float GetDrivableAreaMultiplier(float input) {
			if (this.Vehicle.DrivableArea.size.magnitude < 0.001f) {
				return 1f;
			}
			return this.Vehicle.GetDrivableAreaMultiplier(input);
		}
		#endregion // Driving



		#region Road
		private IEnumerator HoldOnRoadAsync() {
			while (true) {
				yield return new WaitForFixedUpdate();
				this.HoldOnRoad();
			}
		}

		/// <summary>
		/// Puts the wheel back on its axle and finds the road under it. Where the wheel has sunk into the road
		/// it rests the vehicle on it and stops it moving into the road; off the road, it lets its end of the
		/// vehicle fall while another wheel holds the vehicle up. Then it reports landing and leaving.
		/// </summary>
		private void HoldOnRoad() {
			Transform transform = this.Transform;
			transform.localPosition = this.m_AxlePosition;
			this.Rigidbody.velocity = Vector2.zero;

			float radius = this.Collider.radius;
			Vector2 center = transform.position;
			float lift = radius * 2f;
			RaycastHit2D road = Physics2D.Raycast(center + Vector2.up * lift, -Vector2.up, lift + this.m_RoadSearchDistance, this.RoadMask);
			this.Road = road;
			this.StuntRamp = road.collider && road.collider.GetComponent<RoadTrip.StuntRamp>() ? road : new RaycastHit2D();

			float depth = road.collider ? road.point.y - (center.y - radius) : float.NegativeInfinity;
			bool isTouching = depth > -ContactTolerance;
			Rigidbody2D body = this.Vehicle.Rigidbody;
			Vector2 normal = this.RoadNormal;
			float normalSpeed = Vector2.Dot(body.velocity, normal);
			if (isTouching) {
				float lever = center.x - this.Vehicle.Transform.position.x;
				this.RestOnRoad(depth, lever);
				body.velocity -= normal * Mathf.Min(normalSpeed, 0f);
				Vector2 tangent = new Vector2(normal.y, -normal.x);
				float slide = Vector2.Dot(body.velocity, tangent);
				if (Mathf.Abs(slide) < this.m_BrakeDeceleration * this.m_Brake * Time.fixedDeltaTime) {
					// Once the brake can stop the vehicle within a step, the braked wheel's grip on the road holds it still.
					body.velocity -= tangent * slide;
				}
				if (body.angularVelocity * lever < 0f) {
					body.angularVelocity = 0f;
				}
				this.m_RoadCollider = road.collider;
				this.m_LastRoadCollisionTime = Time.fixedTime;
			}
			float fallSpeed = this.m_FallSpeed;
			this.m_FallSpeed = 0f;
			if (!isTouching && road.collider) {
				this.m_FallSpeed = this.FallTowardRoad(-depth, fallSpeed);
			}
			this.RecentlyCollidedWithRoad = isTouching || Time.fixedTime - this.m_LastRoadCollisionTime <= this.m_RecentCollisionDuration;

			if (isTouching && !this.IsCollidingWithRoad) {
				ContactPoint2D contact = new ContactPoint2D { point = road.point, normal = normal };
				this.OnCollisionEnter2D(new Collision2D(road.collider, normal * (fallSpeed - normalSpeed), contact));
			} else if (!isTouching && this.IsCollidingWithRoad && this.m_RoadCollider) {
				this.OnCollisionExit2D(new Collision2D(this.m_RoadCollider, normal * -normalSpeed));
			} else if (!isTouching) {
				this.IsCollidingWithRoad = false;
			}
		}

		/// <summary>
		/// Lifts the vehicle by the depth the wheel has sunk into the road: half by raising the vehicle and
		/// half by turning it about its centre, so that a vehicle with a wheel at each end takes the road's slope.
		/// </summary>
		private void RestOnRoad(float depth, float lever) {
			if (depth <= 0f) {
				return;
			}
			Transform vehicle = this.Vehicle.Transform;
			if (Mathf.Abs(lever) < 0.05f) {
				vehicle.position += Vector3.up * depth;
				return;
			}
			vehicle.position += Vector3.up * depth * 0.5f;
			float degrees = Mathf.Atan2(depth * 0.5f * Mathf.Sign(lever), Mathf.Abs(lever)) * Mathf.Rad2Deg;
			vehicle.RotateAround(vehicle.position, Vector3.forward, degrees);
		}
		/// <summary>
		/// Turns the vehicle about a wheel on the road so that this wheel's end falls toward the road as if
		/// dropped, faster the longer it falls, and no further than the road. Gives the speed it falls at.
		/// </summary>
		private float FallTowardRoad(float gap, float fallSpeed) {
			VehicleWheel holder = null;
			foreach (VehicleWheel wheel in this.Vehicle.Wheels) {
				if (wheel != this && wheel.IsCollidingWithRoad) {
					holder = wheel;
				}
			}
			if (!holder) {
				return 0f;
			}
			Vector3 pivot = holder.Transform.position;
			float arm = this.Transform.position.x - pivot.x;
			if (Mathf.Abs(arm) < 0.05f) {
				return 0f;
			}
			fallSpeed += Physics2D.gravity.magnitude * this.Vehicle.Rigidbody.gravityScale * Time.fixedDeltaTime;
			float drop = Mathf.Min(fallSpeed * Time.fixedDeltaTime, gap);
			float degrees = -Mathf.Atan2(drop * Mathf.Sign(arm), Mathf.Abs(arm)) * Mathf.Rad2Deg;
			this.Vehicle.Transform.RotateAround(pivot, Vector3.forward, degrees);
			return fallSpeed;
		}
		#endregion // Road
	}
}
