/*
 * The kinds of character a story can have; Unknown is zero.
 */
namespace RoadTrip
{
    public enum CharacterType
    {
        Unknown,
        Bear,
        Bird,
        Cat,
        Dog
    }
}
