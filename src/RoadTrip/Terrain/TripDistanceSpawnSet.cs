using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Terrain
{
    public class TripDistanceSpawnSet : ScriptableObject
    {
        public List<TripDistanceSpawnConfig> GetTripDistanceToSpawn(float minDist, float maxDist, float tripDistance)
        {
            return new List<TripDistanceSpawnConfig>();
        }
    }
}
