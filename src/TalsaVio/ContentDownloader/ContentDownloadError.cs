/*
 * Serializable download error codes; None is the zero default, and internet and Wi-Fi each have a
 * No and a Lost variant.
 */
using System;


namespace TalsaVio.ContentDownloader
{
    [Serializable]
    public enum ContentDownloadError
    {
        None,
        InsufficientDiskSpace,
        RunOutOfDiskSpace,
        NoInternet,
        NoWifi,
        LostInternet,
        LostWifi,
        UnknownError
    }
}
