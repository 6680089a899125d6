using UnityEngine;

namespace RoadTrip.Core
{
    /// <summary>
    /// A drop-down list for the debug menu: a button that shows the list of choices.
    /// </summary>
    public class Popup
    {
        #region Public Properties
        public int SelectedIndex { get; set; }
        #endregion

        #region Member Variables
        protected Rect m_Position;
        protected GUIContent m_ButtonContent;
        protected GUIContent[] m_ListContent;
        protected GUIStyle m_ListStyle;
        #endregion

        #region Class Methods
        public Popup(Rect position, GUIContent buttonContent, GUIContent[] listContent, GUIStyle listStyle)
        {
            m_Position = position;
            m_ButtonContent = buttonContent;
            m_ListContent = listContent;
            m_ListStyle = listStyle;
        }
        #endregion
    }
}
