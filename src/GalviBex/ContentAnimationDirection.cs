/*
 * Content animation direction: None by default, then Right, Down, Left and Up.
 */
namespace GalviBex
{
    public enum ContentAnimationDirection
    {
        None,
        Right,
        Down,
        Left,
        Up
    }
}
