/*
 * Holds the player's current character, location and vehicle in one persistent singleton and
 * announces each change. Setting a property to a different value raises its will-change event,
 * stores the value, then raises its did-change event; assigning the same value raises nothing.
 * Instance finds or creates the manager on demand and keeps a created one across scene loads,
 * while Awake destroys any other copy. While enabled it also registers as a touch observer that
 * declines every touch, and it builds three popup lists from enum names on first access.
 */
using System.Collections.Generic;
using SolsaRel.Scenes;
using PelneTra;
using UnityEngine;

namespace RoadTrip.Core
{
    public class StoryManager : MonoBehaviour, IStory, ISingleTouchObserver
    {
        #region Delegates
        public delegate void StoryCallback(IStory story);
        #endregion

        #region Events
        public event StoryCallback OnCharacterDidChange;
        public event StoryCallback OnCharacterWillChange;
        public event StoryCallback OnLocationDidChange;
        public event StoryCallback OnLocationWillChange;
        public event StoryCallback OnVehicleDidChange;
        public event StoryCallback OnVehicleWillChange;
        #endregion

        #region Static Properties
        public static StoryManager Instance
        {
            get
            {
                // Outside play mode or once quitting, the stored reference is returned as is, so
                // no manager is searched for or spawned during shutdown.
                if (!Application.isPlaying || State == StoryManagerState.Quit)
                {
                    return s_Instance;
                }

                if (s_Instance == null)
                {
                    // Falls back first to a manager already in the loaded scenes, then to a new
                    // GameObject named StoryManager.
                    s_Instance = FindObjectOfType(typeof(StoryManager)) as StoryManager;
                }

                if (s_Instance == null)
                {
                    s_Instance = new GameObject().AddComponent<StoryManager>();
                    s_Instance.name = "StoryManager";
                    DontDestroyOnLoad(s_Instance.gameObject);
                }

                return s_Instance;
            }
        }
        /// <summary>
        /// Set only by OnApplicationQuit; being static it stays Quit for the rest of the run.
        /// </summary>
        private static StoryManagerState State { get; set; }
        #endregion

        #region Public Properties
        /// <summary>
        /// The player's current Character
        /// </summary>
        public CharacterType Character
        {
            get
            {
                return m_Character;
            }
            set
            {
                // The equality check keeps events from firing for a repeat value, so setting
                // Unknown while already Unknown calls no handlers.
                if (m_Character != value)
                {
                    CharacterWillChange();

                    m_Character = value;

                    CharacterDidChange();
                }
            }
        }

        /// <summary>
        /// The player's current Location
        /// </summary>
        public LocationType Location
        {
            get
            {
                return m_Location;
            }
            set
            {
                if (m_Location != value)
                {
                    LocationWillChange();

                    m_Location = value;

                    LocationDidChange();
                }
            }
        }

        /// <summary>
        /// The player's current Vehicle
        /// </summary>
        public VehicleType Vehicle
        {
            get
            {
                return m_Vehicle;
            }
            set
            {
                if (m_Vehicle != value)
                {
                    VehicleWillChange();

                    m_Vehicle = value;

                    VehicleDidChange();
                }
            }
        }
        #endregion

        #region Property Members
        private Popup VehiclePopup
        {
            get
            {
                if (m_VehiclePopup == null)
                {
                    // GUI.skin may only be read inside OnGUI, so these popup properties must first
                    // be accessed from there.
                    GUIStyle listButtonStyle = new GUIStyle(GUI.skin.button);
                    listButtonStyle.margin = new RectOffset(0, 0, 0, 0);
                    listButtonStyle.fixedHeight = 30;

                    // Placed 130 pixels in from the right edge, 10 down, 110 by 30; the
                    // destination and character popups use 260 and 390 so the three sit in a row.
                    m_VehiclePopup = new Popup(new Rect(Screen.width - 130, 10, 110, 30), new GUIContent(Vehicle.ToString()), EnumToGUIContent<VehicleType>(), listButtonStyle);
                    // The enum's int value is used as the list position, which lines up only when
                    // values run 0, 1, 2 and so on, matching the value order of Enum.GetNames.
                    m_VehiclePopup.SelectedIndex = (int)Vehicle;
                }
                return m_VehiclePopup;
            }
        }

        private Popup DestinationPopup
        {
            get
            {
                if (m_DestinationPopup == null)
                {
                    GUIStyle listButtonStyle = new GUIStyle(GUI.skin.button);
                    listButtonStyle.margin = new RectOffset(0, 0, 0, 0);
                    listButtonStyle.fixedHeight = 30;

                    m_DestinationPopup = new Popup(new Rect(Screen.width - 260, 10, 110, 30), new GUIContent(Location.ToString()), EnumToGUIContent<LocationType>(), listButtonStyle);
                    m_DestinationPopup.SelectedIndex = (int)Location;
                }
                return m_DestinationPopup;
            }
        }

        private Popup CharacterPopup
        {
            get
            {
                if (m_CharacterPopup == null)
                {
                    GUIStyle listButtonStyle = new GUIStyle(GUI.skin.button);
                    listButtonStyle.margin = new RectOffset(0, 0, 0, 0);
                    listButtonStyle.fixedHeight = 30;

                    m_CharacterPopup = new Popup(new Rect(Screen.width - 390, 10, 110, 30), new GUIContent(Character.ToString()), EnumToGUIContent<CharacterType>(), listButtonStyle);
                    m_CharacterPopup.SelectedIndex = (int)Character;
                }
                return m_CharacterPopup;
            }
        }
        #endregion

        #region Member Variables
        [SerializeField]
        protected CharacterType m_Character;
        [SerializeField]
        protected LocationType m_Location;
        [SerializeField]
        protected VehicleType m_Vehicle;

        [System.NonSerialized]
        protected Popup m_VehiclePopup;
        [System.NonSerialized]
        protected Popup m_DestinationPopup;
        [System.NonSerialized]
        protected Popup m_CharacterPopup;

        private static StoryManager s_Instance;
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            // Any copy other than the resolved singleton, such as one placed in a later-loaded
            // scene, destroys its GameObject and stops here.
            if (Instance != this)
            {
                DestroyObject(gameObject);
                return;
            }
        }

        private void OnApplicationQuit()
        {
            // From here Instance no longer creates managers, so objects disabled during shutdown
            // cannot spawn a new one.
            State = StoryManagerState.Quit;
        }

        private void OnEnable()
        {
            if (TouchDispatcher.Instance)
            {
                // Registers with 100 and true; OnTouchBegan always returns false, so the manager
                // never takes a touch.
                TouchDispatcher.Instance.Add(this, 100, true);
            }
        }

        private void OnDisable()
        {
            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }
        }
        #endregion

        #region Class Methods
        public void CharacterWillChange()
        {
            if (OnCharacterWillChange != null)
            {
                OnCharacterWillChange(this);
            }
        }

        public void CharacterDidChange()
        {
            if (OnCharacterDidChange != null)
            {
                OnCharacterDidChange(this);
            }
        }

        public void LocationWillChange()
        {
            if (OnLocationWillChange != null)
            {
                OnLocationWillChange(this);
            }
        }

        public void LocationDidChange()
        {
            if (OnLocationDidChange != null)
            {
                OnLocationDidChange(this);
            }
        }

        public void VehicleWillChange()
        {
            if (OnVehicleWillChange != null)
            {
                OnVehicleWillChange(this);
            }
        }

        public void VehicleDidChange()
        {
            if (OnVehicleDidChange != null)
            {
                OnVehicleDidChange(this);
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Clears the reference after destroying, so the next Instance access while playing finds
        /// or creates a new manager.
        /// </summary>
        public static void Destroy()
        {
            if (s_Instance != null)
            {
                Destroy(s_Instance.gameObject);
                s_Instance = null;
            }
        }
        #endregion

        #region ISingleTouchObserver Methods
        public bool OnTouchBegan(PelneTra.Touch touch)
        {
            return false;
        }

        public void OnTouchMoved(PelneTra.Touch touch)
        { }

        public void OnTouchEnded(PelneTra.Touch touch)
        { }

        public void OnTouchCancelled(PelneTra.Touch touch)
        { }
        #endregion

        #region Private methods
        /// <summary>
        /// One GUIContent per enum name, in the order Enum.GetNames returns them, sorted by
        /// underlying value.
        /// </summary>
        private GUIContent[] EnumToGUIContent<T>()
        {
            List<GUIContent> guiContents = new List<GUIContent>();
            string[] enumNames = System.Enum.GetNames(typeof(T));

            foreach (string enumString in enumNames)
            {
                guiContents.Add(new GUIContent(enumString));
            }

            return guiContents.ToArray();
        }
        #endregion

        public void Init()
        { }
    }
}
