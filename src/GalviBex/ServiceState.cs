/*
 * Service status values: Unknown by default, then Loading, Complete or Error.
 */
namespace GalviBex
{
    public enum ServiceState
    {
        Unknown,
        Loading,
        Complete,
        Error
    }
}
