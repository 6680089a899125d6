namespace RoadTrip.Driving {
	public enum DriverState {
		Unknown,
		StandIdle,
		StandDrag,
		StandDrop,
		StandTimeout,
		VehicleDrop,
		VehicleIdle,
		VehicleAccel,
		VehicleDecel,
		VehicleStop,
		VehicleWarpSpeed,
		VehicleJump,
		VehicleCrash,
		VehicleTimeout,
		VehicleCupcake,
		ArrivalExitVehicle,
		ArrivalGreeting
	}

	public static class DriverStateExtensions {
		/// <summary>
		/// Whether the driver is standing beside the vehicle rather than in it.
		/// </summary>
		public static bool IsStanding(this DriverState state) {
			return state == DriverState.StandIdle || state == DriverState.StandDrag || state == DriverState.StandDrop || state == DriverState.StandTimeout;
		}
	}
}
