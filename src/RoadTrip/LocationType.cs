/*
 * Locations an ILocation reports; NONE, the zero value, is the default.
 */
namespace RoadTrip
{
    public enum LocationType
    {
        NONE,
        Japan,
        Canada,
        Egypt,
        France
    }
}
