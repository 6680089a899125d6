/*
 * Serializable deployment kinds: Unknown by default, then Local or Remote.
 */
using System;


namespace TalsaVio.Project
{
    [Serializable]
    public enum AssetBundleDeploymentType
    {
        Unknown,
        Local,
        Remote
    }
}
