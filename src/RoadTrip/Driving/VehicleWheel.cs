using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// One wheel of a vehicle.
	/// </summary>
	public class VehicleWheel : MonoBehaviour {
		public delegate void VehicleWheelCollisionDelegate(VehicleWheel wheel, Collision2D collision);

		public event VehicleWheelCollisionDelegate OnVehicleWheelCollisionEnter;
		public event VehicleWheelCollisionDelegate OnVehicleWheelCollisionExit;

		public bool IsCollidingWithRoad { get; protected set; }
		public bool RecentlyCollidedWithRoad { get; protected set; }
		public bool CanDecelerate { get; protected set; }
		public bool ShouldDecelerate { get; protected set; }
		public float SlipRatioDecel { get; protected set; }
		public float MotorSpeedMax { get; protected set; }
		public RaycastHit2D Road { get; protected set; }
		public RaycastHit2D StuntRamp { get; protected set; }
		public MelvoRo.MeshAnimator Animator { get { return null; } }
		public Transform Transform { get { return null; } }
		public CircleCollider2D Collider { get { return null; } }
	}
}
