/*
 * Navigator error codes; None is the zero default, and the others cover Odr failures and low disk
 * space.
 */
namespace TalsaVio.Project
{
    public enum ProjectNavigatorError
    {
        None,
        OdrLoadingCancelled,
        OdrErrorNoWiFi,
        OdrErrorNoInternet,
        OdrErrorUnknown,
        LowDiskSpace
    }
}
