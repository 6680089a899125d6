using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Builds the trip the vehicle drives. The trip is saved when the driver stops at a pit stop,
    /// so that it can be built again on the way back, and forgotten when a new trip begins.
    /// </summary>
    public class TripBuilder : MonoBehaviour
    {
        #region Static Properties

        /// <summary>
        /// Whether a trip has been saved to come back to.
        /// </summary>
        public static bool HasSavedTrip { get; private set; }

        /// <summary>
        /// Where the vehicle goes back on the saved trip.
        /// </summary>
        public static Vector2 SavedReturnPosition { get; private set; }

        #endregion

        #region Static Methods

        public static void ClearSavedTrip()
        {
            HasSavedTrip = false;
            SavedReturnPosition = Vector2.zero;
        }

        public static bool SaveTrip(Vector2 returnPosition)
        {
            SavedReturnPosition = returnPosition;
            HasSavedTrip = true;
            return true;
        }

        #endregion
    }
}
