/*
 * Analytics observer that has a priority and receives named events with an info dictionary.
 */
using System.Collections.Generic;


namespace TalsaVio.Analytics
{
    public interface IAnalyticsObserver
    {
        int Priority { get; }

        void OnTrackEvent( string eventName, Dictionary<string, object> eventInfo );
    }
}
