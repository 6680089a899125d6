// Replacement for the CalterelLocalization library: a loaded localized asset.
using UnityEngine;

namespace CalterelLocalization
{
    public class LocalizedAsset
    {
        public LocalizedAsset(Object asset) { this.asset = asset; }

        public Object asset { get; }
    }
}
