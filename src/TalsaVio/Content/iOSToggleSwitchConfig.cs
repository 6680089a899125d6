/*
 * Toggle switch config with a default value, a title key and localized titles; every field is
 * marked NonSerialized.
 */
using System;
using System.Collections.Generic;


namespace TalsaVio.Content
{
    public struct iOSToggleSwitchConfig
    {
        [NonSerialized]
        public bool DefaultValue;
        [NonSerialized]
        public string TitleKey;
        [NonSerialized]
        public Dictionary<string, string> TitleLocalization;
    }
}
