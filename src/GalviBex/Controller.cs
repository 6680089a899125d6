using UnityEngine;

namespace GalviBex
{
    /// <summary>
    /// The app's controller, made by the app's own start scene before the game's scenes.
    /// </summary>
    public class Controller : MonoBehaviour
    {
        #region Static Properties
        public static Controller Instance { get; private set; }
        #endregion

        #region Properties
        public Native Native
        {
            get
            {
                m_Native = m_Native ?? new Native();
                return m_Native;
            }
        }
        #endregion

        #region Member Variables
        private Native m_Native;
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
        }
        #endregion
    }
}
