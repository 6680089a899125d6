/*
 * Tracks the body's tilt against the road and turns short touches on its collider into a tapped
 * event. Each physics step recomputes the road direction from the wheels' ramp or road hits and
 * the vehicle's facing from its rotation, which the two angle properties then compare. While
 * enabled it is registered with the touch dispatcher; OnTouchBegan accepts only touches that start
 * inside the collider, and when such a touch ends or is cancelled with little movement
 * OnVehicleBodyTapped fires.
 */
using MelvoRo;
using System;
using System.Collections.Generic;
using PelneTra;
using UnityEngine;
using Touch = PelneTra.Touch;

namespace RoadTrip.Driving 
{
	public class VehicleBody : MonoBehaviour, ISingleTouchObserver
	{
		#region Fields
		[NonSerialized]
		protected MeshAnimator m_Animator;
		[NonSerialized]
		protected Camera m_Camera;
		[NonSerialized]
		protected Transform m_Transform;
		[NonSerialized]
		protected VehicleController m_Vehicle;
		#endregion // Fields



		#region Events
		public delegate void VehicleBodyCallback(VehicleBody body);
		public event VehicleBodyCallback OnVehicleBodyTapped;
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
		/// Found among all children of the hierarchy root, not only this object's children.
		/// </summary>
		public Camera Camera {
			get {
				if (this.m_Camera == null) {
					this.m_Camera = this.GetComponent<Transform>().root.GetComponentInChildren<Camera>();
				}
				return this.m_Camera;
			}
		}

		/// <summary>
		/// Signed angle from road to facing; the cross-product sign is negated so a
		/// counterclockwise tilt is positive, e.g. facing rotated 30 degrees counterclockwise from
		/// the road gives +30.
		/// </summary>
		public float DegreesRelativeToRoad {
			get {
				Vector2 vehicleVec = this.VehicleVector;
				Vector2 roadVec = this.RoadVector;
				// Flipping the road to point rightward gives the same angle whichever way the
				// wheel hits are ordered.
				roadVec *= (roadVec.x < 0.0f ? -1 : 1);
				float vehicleSign = Mathf.Sign(vehicleVec.x * roadVec.y - vehicleVec.y * roadVec.x) * -1;
				float angle = Vector2.Angle(roadVec, vehicleVec);
				return angle * vehicleSign;
			}
		}
		
		public float DegreesRelativeToZero {
			get {
				Vector2 vehicleVec = this.VehicleVector;
				Vector2 roadVec = Vector3.right;
				float vehicleSign = Mathf.Sign(vehicleVec.x * roadVec.y - vehicleVec.y * roadVec.x) * -1;
				float angle = Vector2.Angle(roadVec, vehicleVec);
				return angle * vehicleSign;
			}
		}

		public Vector2 RoadVector { get; protected set; }

		public Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}

		public VehicleController Vehicle {
			get {
				if (this.m_Vehicle == null) {
					this.m_Vehicle = this.GetComponentInParent<VehicleController>();
				}
				return this.m_Vehicle;
			}
		}

		public Transform VehicleTransform {
			get {
				return this.Vehicle.Transform;
			}
		}

		public Vector2 VehicleVector { get; protected set; }

		/// <summary>
		/// Bottom-front and bottom-rear corners of the collider bounds, stored in local space by
		/// Start.
		/// </summary>
		private Vector3 LocalFrontPoint { get; set; }

		private Vector3 LocalRearPoint { get; set; }
		#endregion // Properties



		#region MonoBehaviour Functions
		/// <summary>
		/// Refreshed each physics step so the angle properties read the latest wheel hits.
		/// </summary>
		private void FixedUpdate()
		{
			this.RoadVector = this.CalculateRoadVector();
			this.VehicleVector = this.CalculateVehicleVector();
		}

		private void OnDisable()
		{
			if (TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Remove(this);
			}
		}

		private void OnEnable()
		{
			if (TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Add(this, 10, false);
			}
		}

		private void Start()
		{
			Collider2D collider = this.GetComponent<Collider2D>();
			Vector3 worldFrontPoint = new Vector3(collider.bounds.max.x, collider.bounds.min.y, collider.bounds.center.z);
			Vector3 worldRearPoint = new Vector3(collider.bounds.min.x, collider.bounds.min.y, collider.bounds.center.z);
			Transform transform = this.GetComponent<Transform>();
			this.LocalFrontPoint = transform.InverseTransformPoint(worldFrontPoint);
			this.LocalRearPoint = transform.InverseTransformPoint(worldRearPoint);
		}
		#endregion // MonoBehaviour Functions



		#region ISingleTouchObserver Implementation
		/// <summary>
		/// Returns true only when the touch starts over this collider.
		/// </summary>
		public bool OnTouchBegan(Touch touch)
		{
			Vector3 worldPoint = touch.Position;
			worldPoint.z = this.transform.position.z - this.Camera.transform.position.z;
			worldPoint = this.Camera.ScreenToWorldPoint(worldPoint);

			Collider2D collider = this.GetComponent<Collider2D>();
			if (collider.OverlapPoint(worldPoint)) {
				return true;
			}

			return false;
		}

		public void OnTouchMoved(Touch touch)
		{
		}

		public void OnTouchEnded(Touch touch)
		{
			if (this.IsTap(touch) && this.OnVehicleBodyTapped != null) {
				this.OnVehicleBodyTapped.Invoke(this);
			}
		}

		/// <summary>
		/// A cancelled touch is still checked as a possible tap.
		/// </summary>
		public void OnTouchCancelled(Touch touch)
		{
			this.OnTouchEnded(touch);
		}

		/// <summary>
		/// A tap moved under 0.1 world units in its last step and under 0.3 units in total,
		/// measuring DistanceMovedInPixels as a horizontal screen offset.
		/// </summary>
		private bool IsTap(Touch touch)
		{
			Vector3 rightPosition = this.ScreenToWorldPoint(touch.Position + Vector2.right * touch.DistanceMovedInPixels);
			Vector3 previousPosition = this.ScreenToWorldPoint(touch.PreviousPosition);
			Vector3 currentPosition = this.ScreenToWorldPoint(touch.Position);
			float distanceMoved = (currentPosition - previousPosition).magnitude;
			float distanceMovedSinceStart = (currentPosition - rightPosition).magnitude;
			return distanceMoved < 0.1f && distanceMovedSinceStart < 0.3f;
		}

		private Vector3 ScreenToWorldPoint(Vector3 screenPoint) {
			Vector3 worldPoint = screenPoint;
			worldPoint.z = this.Transform.position.z - Camera.transform.position.z;
			worldPoint = Camera.ScreenToWorldPoint(worldPoint);
			return worldPoint;
		}
		#endregion // ISingleTouchObserver Implementation



		/// <summary>
		/// Ramp hits win when every wheel has one, then road hits when every wheel has one, else
		/// flat right. The summed differences telescope to the last hit minus the first: hits (0,0)
		/// and (2,1) give (0.89, 0.45); one wheel or none gives the zero vector.
		/// </summary>
		private Vector2 CalculateRoadVector() {
			bool allWheelsAreColliding = true;
			bool allWheelsAreRamping = true;
			List<Vector2> roadRayHits = new List<Vector2>();
			List<Vector2> rampRayHits = new List<Vector2>();
			foreach (VehicleWheel wheel in this.Vehicle.Wheels) {
				RaycastHit2D rampHit = wheel.StuntRamp;
				if (rampHit.collider) {
					rampRayHits.Add(rampHit.point);
				} else {
					rampRayHits.Add(Vector2.zero);
					allWheelsAreRamping = false;
				}

				RaycastHit2D roadHit = wheel.Road;
				if (roadHit.collider) {
					roadRayHits.Add(roadHit.point);
				} else {
					roadRayHits.Add(Vector2.zero);
					allWheelsAreColliding = false;
				}
			}
			
			if (allWheelsAreRamping) {
				Vector2 ramp = Vector2.zero;
				for (int i = 1; i < rampRayHits.Count; i++) {
					ramp += rampRayHits[i] - rampRayHits[i - 1];
				}
				return ramp.normalized;
			} else if (allWheelsAreColliding) {
				Vector2 road = Vector2.zero;
				for (int i = 1; i < roadRayHits.Count; i++) {
					road += roadRayHits[i] - roadRayHits[i - 1];
				}
				return road.normalized;
			}
			return Vector2.right;
		}
		
		/// <summary>
		/// Rotates the right vector by the vehicle's local rotation, giving its facing direction.
		/// </summary>
		private Vector2 CalculateVehicleVector() {
			return Quaternion.Euler(this.VehicleTransform.localEulerAngles) * Vector3.right;
		}
	}
}
