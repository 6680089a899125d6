namespace RoadTrip.Driving {
	public enum SuitcaseState {
		Unknown,
		StandIdle,
		StandDrag,
		StandDrop,
		VehicleDrop,
		VehicleIdle
	}

	public static class SuitcaseStateExtensions {
		/// <summary>
		/// Whether the suitcase is on the ground beside the vehicle rather than in its trunk.
		/// </summary>
		public static bool IsStanding(this SuitcaseState state) {
			return state == SuitcaseState.StandIdle || state == SuitcaseState.StandDrag || state == SuitcaseState.StandDrop;
		}
	}
}
