/*
 * Settings group config with a priority, a title key and localized titles; every field is marked
 * NonSerialized.
 */
using System;
using System.Collections.Generic;


namespace TalsaVio.Content
{
    public struct iOSSettingsGroupConfig
    {
        [NonSerialized]
        public int Priority;
        [NonSerialized]
        public string TitleKey;
        [NonSerialized]
        public Dictionary<string, string> TitleLocalization;
    }
}
