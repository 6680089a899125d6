/*
 * Decides whether a touch counts as a tap. It measures, on the reference object's depth plane, how
 * far the touch moved since the last frame and how far it moved in total.
 */
namespace RoadTrip.Packing
{
	using UnityEngine;

	using PelneTra;

	public static class TouchExtensions
	{
		public static bool IsTap(this PelneTra.Touch touch, Camera camera, Transform referenceObject)
		{
			// The total distance in pixels is turned into world units by offsetting the current
			// screen point horizontally by it.
			Vector2 targetPosition = (Vector2)ScreenToWorldPoint(camera, referenceObject, touch.Position + Vector2.right * touch.DistanceMovedInPixels);
			Vector2 previousPosition = (Vector2)ScreenToWorldPoint(camera, referenceObject, touch.PreviousPosition);
			Vector2 currentPosition = (Vector2)ScreenToWorldPoint(camera, referenceObject, touch.Position);
			float distanceSqr = (previousPosition - currentPosition).sqrMagnitude;
			float movedDistanceSqr = (targetPosition - currentPosition).sqrMagnitude;
			// Both limits are squared: under 0.1 world units since the last frame and under 0.3
			// units in total.
			return distanceSqr < 0.01f && movedDistanceSqr < 0.09f;
		}

		private static Vector3 ScreenToWorldPoint(Camera camera, Transform referenceObject, Vector3 screenPoint)
		{
			Vector3 worldPoint = screenPoint;
			worldPoint.z = referenceObject.position.z - camera.transform.position.z;
			worldPoint = camera.ScreenToWorldPoint(worldPoint);
			return worldPoint;
		}
	}
}
