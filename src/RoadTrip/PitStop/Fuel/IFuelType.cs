namespace RoadTrip.PitStop.Fuel {
/// <summary>
/// Tags a child of a FuelTypeMultiplexer with the fuel it stands for,
/// so that only the children for the vehicle's fuel are shown.
/// </summary>
public interface IFuelType
{
	FuelType FuelType { get; }
}
}
