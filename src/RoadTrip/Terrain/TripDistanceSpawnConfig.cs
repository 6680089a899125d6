using System;
using UnityEngine;

namespace RoadTrip.Terrain
{
    [Serializable]
    public class TripDistanceSpawnConfig
    {
        public GameObject Prefab;
        public float DistancePercentage;
        public float Width;
    }
}
