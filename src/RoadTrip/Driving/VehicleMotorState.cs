/*
 * Motor states read by VehicleWheel.Drive; Off, the zero value, brakes fully.
 */
namespace RoadTrip.Driving {
	public enum VehicleMotorState {
		Off,
		Neutral,
		Gas,
		Brake
	}
}
