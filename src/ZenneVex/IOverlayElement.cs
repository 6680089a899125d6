/*
 * Overlay element that reports its OverlayType and can be activated and deactivated.
 */
namespace ZenneVex
{
    public interface IOverlayElement
    {
        OverlayType OverlayType { get; }

        void Activate();
        void Deactivate();
    }
}
