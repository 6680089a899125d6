/*
 * Stages of the driving scene; Start sets GettingIn or Driving.
 */
namespace RoadTrip.Driving {
	public enum DrivingState {
		Unknown,
		GettingIn,
		Driving,
		StoppingAtPitstop,
		StoppingAtDestination,
		StoppedAtDestination,
		GettingOut,
		MeetingFriend,
		Postcard
	}
}
