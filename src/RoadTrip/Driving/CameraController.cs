using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The driving camera. It follows the current vehicle, smoothly as the vehicle drives and at once
	/// when the vehicle has been put somewhere new, keeping the vehicle a little below the middle of the view.
	/// </summary>
	public class CameraController : MonoBehaviour {
		/// <summary>
		/// Where the camera looks, from the vehicle.
		/// </summary>
		[SerializeField] protected Vector2 m_Offset = new Vector2(0f, 2f);

		/// <summary>
		/// About how long the camera takes to catch up with the vehicle.
		/// </summary>
		[SerializeField] protected float m_SmoothTime = 0.3f;

		[System.NonSerialized] protected Transform m_Transform;
		[System.NonSerialized] protected Vector3 m_Velocity;

		private Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}

		void LateUpdate() {
			this.UpdatePosition(true);
		}

		public void UpdatePosition(bool animated) {
			VehicleController vehicle = VehicleController.Current;
			if (!vehicle) {
				return;
			}
			Vector3 position = this.Transform.position;
			Vector3 target = vehicle.Transform.position + (Vector3)this.m_Offset;
			target.z = position.z;
			if (animated) {
				position = Vector3.SmoothDamp(position, target, ref this.m_Velocity, this.m_SmoothTime);
			} else {
				position = target;
				this.m_Velocity = Vector3.zero;
			}
			this.Transform.position = position;
		}
	}
}
