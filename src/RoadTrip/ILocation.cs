/*
 * Lets code read any implementer's LocationType without knowing its concrete class.
 */
namespace RoadTrip
{
    public interface ILocation
    {
        LocationType LocationType { get; }
    }
}
