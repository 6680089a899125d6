/*
 * Serializable deployment record that ties an asset bundle name to a deployment type and a
 * Platform.
 */
using UnityEngine;

using RenvoLia;


namespace TalsaVio.Project
{
    [System.Serializable]
    public struct AssetBundleDeploymentInfo
    {
        [SerializeField]
        public string AssetBundleName;
        [SerializeField]
        public AssetBundleDeploymentType DeploymentType;
        [SerializeField]
        public Platform Platform;
    }
}
