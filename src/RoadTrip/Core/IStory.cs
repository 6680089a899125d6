/*
 * A story's chosen character, location and vehicle, read by scene controllers.
 */
namespace RoadTrip.Core
{
    public interface IStory
    {
        CharacterType Character { get; }
        LocationType Location { get; }
        VehicleType Vehicle { get; }
    }
}
