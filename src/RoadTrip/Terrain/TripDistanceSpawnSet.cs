using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Landmarks that stand at their share of the trip's distance, such as one halfway along.
    /// </summary>
    public class TripDistanceSpawnSet : ScriptableObject
    {
        [SerializeField]
        private List<TripDistanceSpawnConfig> m_spawnConfigs = new List<TripDistanceSpawnConfig>();

        /// <summary>
        /// The landmarks that stand from minDist, included, to maxDist, excluded unless it is the trip's end, along a trip of the given distance.
        /// </summary>
        public List<TripDistanceSpawnConfig> GetTripDistanceToSpawn(float minDist, float maxDist, float tripDistance)
        {
            var configs = new List<TripDistanceSpawnConfig>();

            foreach (var spawnConfig in m_spawnConfigs)
            {
                float distance = spawnConfig.DistancePercentage * tripDistance;

                // A landmark at exactly the trip's end (DistancePercentage 1, since 1 *
                // tripDistance equals tripDistance) would fail the exclusive maxDist of the last
                // window, so any window reaching tripDistance keeps it. For example, a window from
                // 900 to 1000 on a 1000 trip keeps it.
                if (distance >= minDist && (distance < maxDist || distance == tripDistance && maxDist >= tripDistance))
                {
                    configs.Add(spawnConfig);
                }
            }

            return configs;
        }
    }
}
