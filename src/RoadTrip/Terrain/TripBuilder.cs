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

        public static TripBuilder Current { get; private set; }

        public Bounds RoadBounds { get; private set; }

        #region Static Methods

        public static System.Random GetRandom(ref int seed)
        {
            return new System.Random(seed);
        }

        public static int RandomRange(System.Random random, int min, int max)
        {
            return random.Next(min, max);
        }

        public static float RandomRange(System.Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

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

        public void DeleteGeneratedTrip()
        {
        }

        public int GetTileId(Tile tile)
        {
            return 0;
        }

        public float GetDistances(int tileId, out float minDist, out float maxDist)
        {
            minDist = maxDist = 0f;
            return 0f;
        }

        public Bounds GetTripCurveBoundsSecondary()
        {
            return new Bounds();
        }
    }
}
