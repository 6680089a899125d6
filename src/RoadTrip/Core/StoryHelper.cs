/*
 * Seeds the StoryManager with story values set on this component in the Inspector. In Awake each
 * of character, location and vehicle is copied only while the manager still holds its empty value
 * (Unknown, NONE or None), so a value already set, for example by an earlier scene, is kept. The
 * properties only read and write the serialized fields.
 */
using UnityEngine;

namespace RoadTrip.Core
{
    public class StoryHelper : MonoBehaviour, IStory
    {
        #region Public Properties
        public CharacterType Character
        {
            get { return m_Character; }
            set { m_Character = value; }
        }

        public LocationType Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        public VehicleType Vehicle
        {
            get { return m_Vehicle; }
            set { m_Vehicle = value; }
        }
        #endregion

        #region Member Variables
        [SerializeField]
        protected CharacterType m_Character;
        [SerializeField]
        protected LocationType m_Location;
        [SerializeField]
        protected VehicleType m_Vehicle;
        #endregion

        #region MonoBehaviour Methods
        private void Awake()
        {
            if (StoryManager.Instance)
            {
                if (StoryManager.Instance.Character == CharacterType.Unknown)
                {
                    // Assigning through the manager's property raises its character will-change
                    // and did-change events, because the value differs from Unknown.
                    StoryManager.Instance.Character = Character;
                }
                if (StoryManager.Instance.Location == LocationType.NONE)
                {
                    StoryManager.Instance.Location = Location;
                }
                if (StoryManager.Instance.Vehicle == VehicleType.None)
                {
                    StoryManager.Instance.Vehicle = Vehicle;
                }
            }
        }
        #endregion
    }
}
