/*
 * Lets code read any implementer's CharacterType without knowing its concrete class.
 */
namespace RoadTrip
{
    public interface ICharacter
    {
        CharacterType CharacterType { get; }
    }
}
