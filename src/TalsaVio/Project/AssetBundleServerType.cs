/*
 * Serializable server tiers: Unknown by default, then Development, Staging or Production.
 */
using System;


namespace TalsaVio.Project
{
    [Serializable]
    public enum AssetBundleServerType
    {
        Unknown,
        Development,
        Staging,
        Production
    }
}
