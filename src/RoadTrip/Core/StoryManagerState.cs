/*
 * States of the story manager; Unknown is the zero default.
 */
namespace RoadTrip.Core
{
    public enum StoryManagerState
    {
        Unknown,
        Quit
    }
}
