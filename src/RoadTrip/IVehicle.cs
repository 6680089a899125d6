/*
 * Lets code read a vehicle's VehicleType and FuelType through one interface.
 */
namespace RoadTrip
{
    public interface IVehicle
    {
        VehicleType Type { get; }
        FuelType FuelType { get; }
    }
}
