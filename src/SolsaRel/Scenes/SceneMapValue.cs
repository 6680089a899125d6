/*
 * Serializable scene map entry with a GUID, an asset bundle name and an asset path, but no
 * resource path.
 */
using System;
using UnityEngine;


namespace SolsaRel.Scenes
{
    [Serializable]
    public struct SceneMapValue
    {
        [SerializeField]
        public string   Guid;
        [SerializeField]
        public string   AssetBundleName;
        [SerializeField]
        public string   AssetPath;
    }
}
