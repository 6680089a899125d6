/*
 * Serializable download states: Unknown, Refreshing, Queued, Downloading, then Complete or Error.
 */
using System;


namespace TalsaVio.ContentDownloader
{
    [Serializable]
    public enum ContentDownloadState
    {
        Unknown,
        Refreshing,
        Queued,
        Downloading,
        Complete,
        Error
    }
}
