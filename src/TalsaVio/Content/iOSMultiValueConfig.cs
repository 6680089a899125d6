/*
 * Multi-value setting config with a title key, localized titles and nested value maps; every field
 * is marked NonSerialized.
 */
using System;
using System.Collections.Generic;


namespace TalsaVio.Content
{
    public struct iOSMultiValueConfig
    {
        [NonSerialized]
        public string TitleKey;
        [NonSerialized]
        public Dictionary<string, string> TitleLocalization;
        [NonSerialized]
        public Dictionary<string, Dictionary<string, string>> Values;
    }
}
