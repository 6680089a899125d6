/*
 * Tile set that chooses tile prefabs by weighted random from its TileConfig list. Each config may
 * carry a per-trip cap, enforced through its SpawnCount. OnGenerateStart sets every count to zero,
 * and GetPrefabToSpawn raises the count of whichever config it returns. Configs without a prefab,
 * with no positive weight, or at their cap take no part in the draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RoadTrip.Terrain
{
    public class StandardTileSet : TileSet
    {
        [SerializeField]
        private List<TileConfig> m_tileConfigs;
        
        public List<TileConfig> TileConfigs
        {
            get
            {
                return m_tileConfigs;
            }
        }
        
        public int TotalWeight
        {
            get
            {
                var weight = 0;
                
                foreach (var tileConfig in this.TileConfigs)
                {
                    if (tileConfig.CanSpawn)
                    {
                        weight += tileConfig.RandomWeight;
                    }
                }
                
                return weight;
            }
        }
        
        /// <summary>
        /// Clears the counts so that per-trip caps start fresh for each generation run.
        /// </summary>
        public override void OnGenerateStart()
        {
            foreach (var tileConfig in this.TileConfigs)
            {
                tileConfig.SpawnCount = 0;
            }
        }
        
        public override GameObject GetPrefabToSpawn(System.Random rnd)
        {
            // Weights are summed before drawing, so that configs blocked by their cap are left out
            // of the range.
            int weight = TotalWeight;
            
            if (weight == 0)
            {
                Debug.LogWarning(string.Format("Tile Set '{0}' has no more valid tiles to spawn", this.name), this);
                return null;
            }
            
            // For configs weighted 100 and 50, the value falls between 1 and 150. A value of 120
            // passes the first subtotal of 100 and stops at the second subtotal of 150.
            int value = TripBuilder.RandomRange(rnd, 1, weight + 1);
            var subtotal = 0;
            
            foreach (var tileConfig in this.TileConfigs)
            {
                if (tileConfig.CanSpawn)
                {
                    subtotal += tileConfig.RandomWeight;
                    
                    if (value <= subtotal)
                    {
                        // Counting here, at the pick, is what lets CanSpawn shut a config out once
                        // it reaches its MaximumSpawnsPerTrip.
                        tileConfig.SpawnCount++;
                        return tileConfig.Prefab;
                    }
                }
            }
            
            return null;
        }
    }

    /// <summary>
    /// Per-prefab settings for StandardTileSet: a weight, an optional per-trip cap where a negative
    /// value means unlimited, and a running spawn count.
    /// </summary>
    [Serializable]
    public class TileConfig
    {
        [SerializeField]
        private GameObject m_prefab;
        
        [SerializeField]
        private int m_randomWeight = 100;
        
        [SerializeField]
        [PositiveInteger("Unlimited")]
        private int m_maximumSpawnsPerTrip = -1;
        
        public GameObject Prefab
        {
            get
            {
                return m_prefab;
            }
        }
        
        public int RandomWeight
        {
            get
            {
                return m_randomWeight;
            }
        }
        
        public int MaximumSpawnsPerTrip
        {
            get
            {
                return m_maximumSpawnsPerTrip;
            }
        }

        public bool CanSpawnInfinite
        {
            get
            {
                return MaximumSpawnsPerTrip < 0;
            }
        }

        /// <summary>
        /// Not serialized. It is set to zero by OnGenerateStart and raised by GetPrefabToSpawn.
        /// </summary>
        public int SpawnCount { get; set; }

        public bool CanSpawn
        {
            get
            {
                // Unity's object-to-bool conversion makes a config with an unassigned prefab
                // ineligible, so such an entry is never returned.
                return this.Prefab && RandomWeight > 0 && (CanSpawnInfinite || SpawnCount < MaximumSpawnsPerTrip);
            }
        }
    }
}
