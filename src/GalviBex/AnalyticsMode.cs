/*
 * Analytics modes; Disabled is the zero value, so a default field reads Disabled.
 */
namespace GalviBex
{
    public enum AnalyticsMode
    {
        Disabled,
        Development,
        Production
    }
}
