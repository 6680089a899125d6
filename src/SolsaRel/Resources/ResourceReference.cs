using System;
using UnityEngine;


namespace SolsaRel.Resources
{
    /// <summary>
    /// A reference to an asset, kept by its Guid, its asset bundle and path, and
    /// its path under a Resources folder.
    /// </summary>
    [Serializable]
    public class ResourceReference : IResourceReference
    {
        [SerializeField]
        private string m_Guid;
        [SerializeField]
        private string m_AssetBundleName;
        [SerializeField]
        private string m_AssetPath;
        [SerializeField]
        private string m_ResourcePath;

        public string Guid
        {
            get { return m_Guid; }
        }

        public string AssetBundleName
        {
            get { return m_AssetBundleName; }
        }

        public string AssetPath
        {
            get { return m_AssetPath; }
        }

        public string ResourcePath
        {
            get { return m_ResourcePath; }
        }
    }
}
