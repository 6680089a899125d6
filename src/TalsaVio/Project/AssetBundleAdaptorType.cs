/*
 * Serializable asset bundle adaptor kinds, with Unknown as the zero default.
 */
using System;


namespace TalsaVio.Project
{
    [Serializable]
    public enum AssetBundleAdaptorType
    {
        Unknown,
        StreamingAssets,
        OnDemandResources,
        AssetBundleServer
    }
}
