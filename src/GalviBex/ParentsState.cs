/*
 * Parents status values: Unknown by default, then Loading, Complete or Error.
 */
namespace GalviBex
{
    public enum ParentsState
    {
        Unknown,
        Loading,
        Complete,
        Error
    }
}
