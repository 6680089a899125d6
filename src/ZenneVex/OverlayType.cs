/*
 * Overlay kinds: None by default, plus left and right notch variants, each with and without a safe
 * area.
 */
namespace ZenneVex
{
    public enum OverlayType
    {
        None,
        iPhoneX_Notch_Left,
        iPhoneX_Notch_Left_SafeArea,
        iPhoneX_Notch_Right,
        iPhoneX_Notch_Right_SafeArea
    }
}
