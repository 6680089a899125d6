/*
 * Buoyant body that reports the area under a given water level and a buoyancy value.
 */
namespace RoadTrip.Physics
{
    public interface IBuoyant
    {
        float GetAreaUnder( float waterLevel );

        float Buoyancy { get; }
    }
}
