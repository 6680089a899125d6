/*
 * Serializable server entry that maps a Platform and a server type to a URL string.
 */
using UnityEngine;

using RenvoLia;


namespace TalsaVio.Project
{ 
    [System.Serializable]
    public struct AssetBundleServerInfo
    {
        [SerializeField]
        public Platform Platform;
        [SerializeField]
        public AssetBundleServerType ServerType;
        [SerializeField]
        public string Url;
    }
}
