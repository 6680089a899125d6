using System;
using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// A landmark and where it stands on the trip.
    /// </summary>
    [Serializable]
    public class TripDistanceSpawnConfig
    {
        public GameObject Prefab;

        /// <summary>
        /// Its share of the trip's distance, from 0 at the start to 1 at the end.
        /// </summary>
        public float DistancePercentage;

        /// <summary>
        /// How wide it stands, in world units, kept free of other props.
        /// </summary>
        public float Width;
    }
}
