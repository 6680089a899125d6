/*
 * Serializable resource map entry that holds a GUID, an asset bundle name, an asset path and a
 * resource path, the same four names as IResourceReference's properties.
 */
using System;
using UnityEngine;


namespace SolsaRel.Resources
{
    [Serializable]
    public struct ResourceMapValue
    {
        [SerializeField]
        public string Guid;
        [SerializeField]
        public string AssetBundleName;
        [SerializeField]
        public string AssetPath;
        [SerializeField]
        public string ResourcePath;
    }
}
