/*
 * Reports a LocationType set in the inspector, so LocationMultiplexer can enable or disable this
 * object by that type.
 */
using PelneTra;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace RoadTrip.PitStop.Fuel
{
    public class LocationTypeSelector : MonoBehaviour, ILocation
    {
        [SerializeField]
        protected LocationType m_locationType;

        #region Properties

        public LocationType LocationType
        {
            get
            {
                return m_locationType;
            }
        }

        #endregion
    }
}
