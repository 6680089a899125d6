using UnityEngine;

namespace ZenneVex
{
    /// <summary>
    /// The base of the device layout components: it scales its object for the device the game runs on,
    /// a phone (a wide screen) or a tablet, when it wakes and whenever Apply is called.
    /// </summary>
    public class LayoutComponent : MonoBehaviour
    {
        #region Fields
        [SerializeField] protected Vector3 m_PhoneScale = Vector3.one;
        [SerializeField] protected Vector3 m_TabletScale = Vector3.one;
        #endregion

        #region Properties
        /// <summary>
        /// Screens narrower than 3:2 are tablets' (4:3 and the like); the wider ones are phones'.
        /// </summary>
        protected static ScaleDevice Device
        {
            get
            {
                float longSide = Mathf.Max(Screen.width, Screen.height);
                float shortSide = Mathf.Min(Screen.width, Screen.height);
                return longSide < 1.5f * shortSide ? ScaleDevice.Tablet : ScaleDevice.Phone;
            }
        }
        #endregion

        #region MonoBehaviour
        private void Awake()
        {
            Apply();
        }
        #endregion

        #region Class Methods
        /// <summary>
        /// Lays the object out for the current device now.
        /// </summary>
        public virtual void Apply()
        {
            transform.localScale = Device == ScaleDevice.Tablet ? m_TabletScale : m_PhoneScale;
        }
        #endregion
    }
}
