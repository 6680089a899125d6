/*
 * Marker animation flip: None by default, otherwise Horizontal or Vertical.
 */
namespace MelvoRo
{
    public enum MarkerAnimationFlip
    {
        None,
        Horizontal,
        Vertical
    }
}
