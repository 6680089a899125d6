/*
 * An anti-aliasing level enum whose only member is High.
 */
namespace RoadTrip
{
    public enum DeviceUtilAntiAliasLevel
    {
        High
    }
}
