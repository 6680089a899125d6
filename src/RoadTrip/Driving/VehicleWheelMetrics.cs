namespace RoadTrip.Driving {
	/// <summary>
	/// Measures a vehicle's wheels against the road.
	/// </summary>
	public class VehicleWheelMetrics {
		public VehicleWheelMetrics(VehicleController vehicle) {
		}

		public float AverageRoadAltitude { get; private set; }
	}
}
