/*
 * Service modes: Disabled by default, otherwise Development, Staging or Production.
 */
namespace GalviBex
{
    public enum ServiceMode
    {
        Disabled,
        Development,
        Staging,
        Production
    }
}
