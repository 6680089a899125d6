/*
 * Lists two rev types; Motor, the zero value, is the default.
 */
namespace RoadTrip.Driving {
	public enum VehicleAudioRevType {
		Motor,
		Drag
	}
}
