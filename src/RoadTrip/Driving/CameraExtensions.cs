using UnityEngine;

namespace RoadTrip.Driving {
	public static class CameraExtensions {
		/// <summary>
		/// The box the camera sees at a depth.
		/// </summary>
		public static Bounds BoundsAtZ(this Camera camera, float z) {
			return new Bounds();
		}
	}
}
