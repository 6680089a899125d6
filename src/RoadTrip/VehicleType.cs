/*
 * Vehicle kinds; None has the value zero, so it is the default.
 */
namespace RoadTrip
{
    public enum VehicleType
    {
        None,
        Car,
        Truck,
        Bike
    }
}
