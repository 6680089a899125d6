/*
 * Map scene phases; Unknown is the zero value, so unset fields read Unknown.
 */
namespace RoadTrip.Map
{
    public enum SceneState
    {
        Unknown,
        Appear,
        Ready,
        Complete
    }
}
