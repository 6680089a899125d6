using System;
using UnityEngine;


namespace TalsaVio.Content
{
    /// <summary>
    /// The content's own tag manager: its layer names, indexed by layer number.
    /// </summary>
    [Serializable]
    public class TagManager
    {
        #region Fields
        [SerializeField]
        private string[] m_Layers;
        #endregion

        #region Properties
        public string[] Layers
        {
            get { return m_Layers ?? (m_Layers = new string[0]); }
        }
        #endregion
    }
}
