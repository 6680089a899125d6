using UnityEngine;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// Cupcake has a trigger field that damps and squishes
	/// the car passing through it
	/// </summary>
	public class Cupcake : MonoBehaviour {

		[SerializeField]
		protected UnityEngine.LayerMask m_vehicleLayerMask;
		public UnityEngine.LayerMask LayerMaskVehicle {
			get {return m_vehicleLayerMask;}
			protected set {m_vehicleLayerMask = value;}
		}

		[Range(0, 1)][SerializeField][Tooltip("Prevents the vehicle from bouncing too hard. Too high and the bounce may never happen.")]
		protected float m_collisionDamping;
		public float CollisionDamping {
			get {return m_collisionDamping;}
			protected set {m_collisionDamping = value;}
		}

		private Transform m_transform;
		public Transform Transform {get{ if (!m_transform) m_transform = GetComponent<Transform>(); return m_transform; }}

		private Collider2D m_collider;
		public Collider2D Collider { get { if (m_collider == null) m_collider = GetComponent<Collider2D>(); return m_collider; } protected set { m_collider = value; } }

		[SerializeField]
		protected GameObject m_scaleRoot;
		/// <summary>
		/// Falls back to this object's own transform when no scale root is assigned.
		/// </summary>
		public Transform ScaleRoot { get { return (m_scaleRoot ? m_scaleRoot.GetComponent<Transform>() : Transform); } }

		private SquishScaleBehaviour m_squish;
		public SquishScaleBehaviour Squish
		{
			get
			{
				if (m_squish == null)
				{
					m_squish = ScaleRoot.GetComponent<SquishScaleBehaviour>();
					if (m_squish == null)
					{
						// These defaults apply only when ScaleRoot has no SquishScaleBehaviour of
						// its own. The 30 here becomes MaxSquish in Start.
						m_squish = ScaleRoot.gameObject.AddComponent<SquishScaleBehaviour>();
					    m_squish.AmplitudeInPercent = 30;
					    m_squish.Strength = 0.05f;
					    m_squish.Damping = 0.1f;
					    m_squish.DurationInFrames = 120;
					}
				}
				return m_squish;
			}
			protected set { m_squish = value; }
		}

		private ParticleSystem m_particles;
		public ParticleSystem Particles
		{
			get
			{
				if (m_particles == null)
				{
					m_particles = GetComponentInChildren<ParticleSystem>();
				}
				return m_particles;
			}
			protected set { m_particles = value; }
		}

		private float MaxSquish { get; set; }

		protected JalteTra.AudioSet m_AudioSet;
		public JalteTra.AudioSet AudioSet { get{ m_AudioSet = m_AudioSet ?? GetComponentInChildren<JalteTra.AudioSet>(); return m_AudioSet; } }


		protected bool ValidEntry { get; set; }
		protected Vector3 LastDriverPosition { get; set; }
		protected bool DriverInTrigger { get; set; }


		public void Reset()
		{
			LayerMaskVehicle = LayerMask.GetMask(new string[]{"VehicleBody"});
			CollisionDamping = 0.1f;
		}

		private Quaternion ParticleBaseRotation { get; set; }
		
		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start () {
			Squish.enabled = false;
			// Read once here because DoSquish overwrites AmplitudeInPercent on every entry.
			// Reading it later would give the last scaled value, not the maximum.
			MaxSquish = Squish.AmplitudeInPercent;
			if (Particles)
			{
				ParticleBaseRotation = Particles.transform.localRotation;
			}
		}

		/// <summary>
		/// Raises the trigger enter2 d event.
		/// </summary>
		/// <param name="col">Col.</param>
		private void OnTriggerEnter2D(Collider2D col)
		{
			// Just check against vehicle layer so we can have interaction with mulitple bodies
			if (!CheckVehicleLayerMask(col.gameObject.layer)) return;

			Rigidbody2D body = col.attachedRigidbody;
			// Removes a CollisionDamping share of the body's velocity in one physics step. With
			// damping 0.1, a velocity of 10 drops to 9.
			body.AddForce(body.mass * body.velocity * -CollisionDamping / Time.fixedDeltaTime);
			// Full squish at a speed of 5 or more. At 2.5 with MaxSquish 30, the amplitude is
			// ceil(30 * 0.5) = 15.
			DoSquish(Mathf.Clamp01(body.velocity.magnitude / 5));
			AudioSet.Play("Squish");

			// Each entry resets tracking. The driver must reach a deep point during Stay before
			// the exit counts.
			Transform t = VehicleController.Current.Driver.Transform;
			LastDriverPosition = t.position;
			ValidEntry = false;
			DriverInTrigger = false;
		}
		
		/// <summary>
		/// Raises the trigger stay2 d event.
		/// </summary>
		/// <param name="col">Col.</param>
		private void OnTriggerStay2D(Collider2D col)
		{
			// Just check against vehicle layer so we can have interaction with mulitple bodies
			if (!CheckVehicleLayerMask(col.gameObject.layer)) return;

			// Check to see if transform is inside collider
			Transform t = VehicleController.Current.Driver.Transform;
			bool overlaps = Collider.OverlapPoint(t.position);
			if (!ValidEntry && overlaps && IsDeepEnoughInCupcake(t.position))
			{
				ValidEntry = true;
			}
			// Must come after IsDeepEnoughInCupcake, which compares against the previous frame's
			// position.
			LastDriverPosition = t.position;
			// The driver point can leave the collider while the vehicle body is still in the
			// trigger. The effect applies once per valid entry, then the latch clears.
			if (!overlaps)
			{
				if (ValidEntry)
				{
					ApplyCupcakeToJinja();
				}
				ValidEntry = false;
			}
		}


        /// <summary>
		/// Raises the trigger exit2 d event.
		/// </summary>
		/// <param name="col">Col.</param>
		private void OnTriggerExit2D(Collider2D col)
		{
			// Just check against vehicle layer so we can have interaction with mulitple bodies
			if (!CheckVehicleLayerMask(col.gameObject.layer)) return;
			
			DriverInTrigger = false;
		}

		/// <summary>
		/// Applies the cupcake to jinja.
		/// </summary>
		private void ApplyCupcakeToJinja()
		{
			if (VehicleController.Current && VehicleController.Current.Driver)
			{
				DriverController driver = VehicleController.Current.Driver;
				driver.DoCupcake();

				// Emit effects
				if (Particles)
				{
					Transform t = Particles.transform;
					Vector3 position = t.position;
					// Only x and y follow the driver, so the particle system keeps its own z.
					position.x = driver.Transform.position.x;
					position.y = driver.Transform.position.y;
					t.position = position;

					float vx = VehicleController.Current.Rigidbody.velocity.x;
					// Restored before the optional flip so the 180 degree turns don't build up
					// across emissions.
					t.localRotation = ParticleBaseRotation;
					if (vx < 0)
					{
						t.Rotate(Vector3.up, 180, Space.World);
					}
					// Count grows with horizontal speed. vx = -3 emits 30, vx = 0 emits none.
					Particles.Emit(Mathf.CeilToInt(10 * Mathf.Abs(vx)));
				}
			}
		}
		
		public bool CheckVehicleLayerMask(int layer)
		{
			// Tests the layer's bit in the mask. Layer 8 checks bit 1 << 8 = 256.
			return (1 << layer & LayerMaskVehicle.value) != 0;
		}

		private void DoSquish(float scale)
		{
			Squish.AmplitudeInPercent = Mathf.CeilToInt(MaxSquish * scale);
			Squish.Trigger();
		}

		/// <summary>
		/// Determines whether this instance is deep enough in cupcake the specified driverPosition.
		/// </summary>
		/// <returns><c>true</c> if this instance is deep enough in cupcake the specified driverPosition; otherwise, <c>false</c>.</returns>
		/// <param name="driverPosition">Driver position.</param>
		private bool IsDeepEnoughInCupcake(Vector3 driverPosition)
		{
			// Get local x
			Vector3 point = Transform.InverseTransformPoint(driverPosition);
			// Within 0.125 local units of the centre on x counts as deep.
			if (Mathf.Abs(point.x) < 0.125f) return true;

			// Compare to last frame local xa
			Vector3 lastPoint = Transform.InverseTransformPoint(LastDriverPosition);
			// A negative product means the driver crossed local x = 0 since last frame. This
			// catches speeds that skip the central band.
			if (Mathf.Sign(point.x * lastPoint.x) < 0) return true;

			return false;
		}
	}
}
