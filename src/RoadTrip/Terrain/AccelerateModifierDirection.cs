/*
 * Accelerate modifier direction: None by default, otherwise Any, Left or Right.
 */
namespace RoadTrip.Terrain
{
    public enum AccelerateModifierDirection
    {
        None,
        Any,
        Left,
        Right
    }
}
