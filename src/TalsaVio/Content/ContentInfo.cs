using UnityEngine;


namespace TalsaVio.Content
{
    /// <summary>
    /// The asset that describes one piece of content: its layers, and what it does
    /// when the project navigator activates or deactivates it.
    /// </summary>
    public class ContentInfo : ScriptableObject
    {
        #region Fields
        [SerializeField]
        private TagManager m_TagManager;
        #endregion

        #region Properties
        public TagManager TagManager
        {
            get { return m_TagManager ?? (m_TagManager = new TagManager()); }
        }
        #endregion

        #region ProjectNavigatorEventListener Methods
        /// <summary>
        /// Called when the project navigator leaves this content; content that keeps
        /// objects alive across its scenes lets them go here.
        /// </summary>
        public virtual void OnProjectNavigatorDidDeactivateContent()
        { }
        #endregion
    }
}
