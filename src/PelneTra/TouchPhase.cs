/*
 * Touch phases: Began, Moved, Stationary, then Ended or Cancelled.
 */
namespace PelneTra
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Cancelled
    }
}
