/*
 * Fuel kinds reported by IVehicle.FuelType; Gas, the zero value, is the default.
 */
namespace RoadTrip
{
    public enum FuelType
    {
        Gas,
        Premium,
        Diesel
    }
}
