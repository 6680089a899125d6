namespace RoadTrip.Driving {
	/// <summary>
	/// Measures a vehicle's wheels against the road.
	/// </summary>
	public class VehicleWheelMetrics {
		public VehicleWheelMetrics(VehicleController vehicle) {
			float sum = 0f;
			int count = 0;
			foreach (VehicleWheel wheel in vehicle.Wheels) {
				if (wheel.Road.collider) {
					sum += wheel.Transform.position.y - wheel.Collider.radius - wheel.Road.point.y;
					count++;
				}
			}
			this.AverageRoadAltitude = count > 0 ? sum / count : float.PositiveInfinity;
		}

		/// <summary>
		/// The average height of the bottoms of the wheels above the road under them; infinite when
		/// there is no road under any wheel.
		/// </summary>
		public float AverageRoadAltitude { get; private set; }
	}
}
