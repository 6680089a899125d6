/*
 * JinjaController states; each name is also its animator's name, found through ToString.
 */
namespace RoadTrip.Jinja
{
    public enum JinjaState
    {
        Out,
        In,
        Idle,
        Happy
    }
}
