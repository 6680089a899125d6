/*
 * Content states: Unknown by default, then TurnOn, On, TurnOff and Off.
 */
namespace GalviBex
{
    public enum ContentState
    {
        Unknown,
        TurnOn,
        On,
        TurnOff,
        Off,
    }
}
