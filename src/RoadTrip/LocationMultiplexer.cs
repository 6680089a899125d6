/*
 * Chooses which child location object is enabled, comparing each child's ILocation.LocationType
 * with a requested type. On enable it selects the story manager's current location if a story
 * manager exists. Afterwards Activate sets the selection. Reading LocationType re-runs the
 * selection whenever the enabled child no longer agrees with the stored type. Only Activate writes
 * the stored type and the active location, and it always writes both together.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace RoadTrip
{
    public class LocationMultiplexer : MonoBehaviour
    {
        [NonSerialized]
        protected LocationType m_locationType;

        [NonSerialized]
        protected ILocation m_activeLocation;

        #region Properties

        public LocationType LocationType
        {
            get
            {
                // Because of this call, merely reading the type can change which child objects are
                // enabled.
                this.ActivateIfNeeded(m_locationType);
                return m_locationType;
            }
        }

        public ILocation ActiveLocation
        {
            get
            {
                return m_activeLocation;
            }
        }

        #endregion

        #region MonoBehaviour

        void OnEnable()
        {
            if (Core.StoryManager.Instance)
            {
                this.Activate(Core.StoryManager.Instance.Location);
            }
        }

        #endregion

        #region Public

        public void Activate(LocationType type)
        {
            ILocation active = null;

            // Inactive children are included so a hidden location can be turned back on. Every
            // matching child is enabled and the last match becomes the active location. If nothing
            // matches, the active location is null.
            foreach (ILocation child in this.GetComponentsInChildren(typeof(ILocation), true))
            {
                MonoBehaviour childObj = child as MonoBehaviour;
                if (child.LocationType == type)
                {
                    childObj.gameObject.SetActive(true);
                    active = child;
                }
                else
                {
                    childObj.gameObject.SetActive(false);
                }
            }

            m_locationType = type;
            m_activeLocation = active;
        }

        public void ActivateIfNeeded(LocationType type)
        {
            if(this.ActivateIsNeeded(type))
            {
                this.Activate(type);
            }
        }

        public Boolean ActivateIsNeeded(LocationType type)
        {
            if( m_locationType != type )
            {
                return true;
            }

            if( m_activeLocation != null && m_activeLocation.LocationType != type )
            {
                return true;
            }

            // A request for NONE while some location is still active means that location must be
            // switched off.
            if( m_activeLocation != null && type == LocationType.NONE )
            {
                return true;
            }

            if( m_activeLocation == null && type != LocationType.NONE )
            {
                return true;
            }

            return false;
        }

        public ILocation Find(LocationType type)
        {
            // Returns the first match, active or not, and enables or disables nothing.
            foreach (ILocation child in this.GetComponentsInChildren(typeof(ILocation), true))
            {
                if (child.LocationType == type)
                {
                    return child;
                }
            }

            return null;
        }

        #endregion
    }
}
