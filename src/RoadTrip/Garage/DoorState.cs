/*
 * Names the states of a door, including its opening and closing moves.
 */
namespace RoadTrip.Garage
{
	public enum DoorState
	{
		/// <summary>
		/// As the first member, this is the default value of any DoorState.
		/// </summary>
		Uninitialized,
		Closed,
		Opening,
		Open,
		Closing
	}
}
