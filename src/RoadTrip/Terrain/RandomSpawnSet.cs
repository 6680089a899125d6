/*
 * Holds a list of SpawnableConfig entries and picks one at random, weighted by each entry's
 * RandomWeight. Only entries whose CanSpawn is true take part. OnNewTrip and OnNewTile pass the
 * reset on to every entry's spawn counters, and OnEnable runs the trip reset. Picking does not
 * call OnSpawn, so a pick leaves the chosen entry's counts unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RoadTrip.Terrain
{
    public class RandomSpawnSet : ScriptableObject
    {
        [SerializeField]
        private List<SpawnableConfig> m_spawnConfigs = new List<SpawnableConfig>();
        
        public List<SpawnableConfig> SpawnConfigs
        {
            get
            {
                return m_spawnConfigs;
            }
        }
        
        /// <summary>
        /// Recomputed on every read, so it reflects the entries' current CanSpawn state.
        /// </summary>
        public int TotalWeight
        {
            get
            {
                var weight = 0;
                
                foreach (var spawnConfig in this.SpawnConfigs)
                {
                    if (spawnConfig.CanSpawn)
                    {
                        weight += spawnConfig.RandomWeight;
                    }
                }
                
                return weight;
            }
        }

        #region Unity Methods

        private void OnEnable()
        {
            this.OnNewTrip();
        }

        #endregion

        public void OnNewTrip()
        {
            foreach (var spawnConfig in this.SpawnConfigs)
            {
                spawnConfig.OnNewTrip();
            }
        }

        public void OnNewTile()
        {
            foreach (var spawnConfig in this.SpawnConfigs)
            {
                spawnConfig.OnNewTile();
            }
        }

        public SpawnableConfig GetRandomPrefabToSpawn(System.Random rnd)
        {
            var weight = TotalWeight;

            // Zero means no entry can currently spawn, either because all are capped or because
            // none has a positive weight.
            if (weight == 0)
            {
                Debug.LogWarning(string.Format("Tile Set '{0}' has no more valid tiles to spawn", this.name), this);
                return null;
            }
            
            var value = TripBuilder.RandomRange(rnd, 1, weight + 1);
            var subtotal = 0;
            
            foreach (var spawnConfig in this.SpawnConfigs)
            {
                if (spawnConfig.CanSpawn)
                {
                    subtotal += spawnConfig.RandomWeight;
                    
                    // Walks the running total of the entries that can spawn. With weights 100 and
                    // 50, a value of 1–100 selects the first entry and 101–150 the second.
                    if (value <= subtotal)
                    {
                        return spawnConfig;
                    }
                }
            }
            
            return null;
        }
    }
}
