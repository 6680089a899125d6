using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The driving camera.
	/// </summary>
	public class CameraController : MonoBehaviour {
		public void UpdatePosition(bool animated) {
		}
	}
}
