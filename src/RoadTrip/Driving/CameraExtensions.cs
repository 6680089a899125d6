using UnityEngine;

namespace RoadTrip.Driving {
	public static class CameraExtensions {
		/// <summary>
		/// The box the camera sees at a depth: the view's corners at that z, one unit deep.
		/// </summary>
		public static Bounds BoundsAtZ(this Camera camera, float z) {
			float distance = z - camera.transform.position.z;
			Bounds bounds = new Bounds();
			bounds.min = camera.ViewportToWorldPoint(new Vector3(0, 0, distance));
			bounds.max = camera.ViewportToWorldPoint(new Vector3(1, 1, distance));
			bounds.size += Vector3.forward;
			return bounds;
		}
	}
}
