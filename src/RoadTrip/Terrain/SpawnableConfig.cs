/*
 * Serialized settings for one spawnable prefab: placement flags, a width, a random weight and
 * optional caps per trip and per tile. It also counts spawns and uses those counts to decide,
 * through CanSpawn, whether the entry may still be picked. OnNewTrip clears both counts, OnNewTile
 * clears only the tile count, and OnSpawn raises both.
 */
using System;
using UnityEngine;

namespace RoadTrip.Terrain
{
    [Serializable]
    public class SpawnableConfig
    {
        [SerializeField]
        private GameObject m_prefab;
        
        [SerializeField]
        private bool m_allowScaling;
        
        [SerializeField]
        private bool m_allowRandomFlipX;
        
        [SerializeField]
        private bool m_alignToCurve;

        [SerializeField]
        private float m_width;
        
        /// <summary>
        /// A weight of zero or less keeps the entry out of CanSpawn, and so out of any weighted
        /// pick.
        /// </summary>
        [SerializeField]
        private int m_randomWeight = 100;
        
        /// <summary>
        /// Any negative value means no cap. Zero means the entry can never spawn, because 0 &lt; 0
        /// is false.
        /// </summary>
        [SerializeField]
        [PositiveInteger("Unlimited")]
        private int m_maximumSpawnsPerTrip = - 1;

        /// <summary>
        /// Same rule as the trip cap, but the count is cleared on every OnNewTile.
        /// </summary>
        [SerializeField]
        [PositiveInteger("Unlimited")]
        private int m_maximumSpawnsPerTile = - 1;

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

        public int MaximumSpawnsPerTile
        {
            get
            {
                return m_maximumSpawnsPerTile;
            }
        }
        
        public bool AllowScaling
        {
            get
            {
                return m_allowScaling;
            }
        }
        
        public bool AllowRandomFlipX
        {
            get
            {
                return m_allowRandomFlipX;
            }
        }
        
        public bool AlignToCurve
        {
            get
            {
                return m_alignToCurve;
            }
        }

        public float Width
        {
            get
            {
                return m_width;
            }
        }

        /// <summary>
        /// True only when neither cap applies.
        /// </summary>
        public bool CanSpawnInfinite
        {
            get
            {
                return CanSpawnInfiniteTrip && CanSpawnInfiniteTile;
            }
        }

        public bool CanSpawnInfiniteTrip
        {
            get
            {
                return MaximumSpawnsPerTrip < 0;
            }
        }

        public bool CanSpawnInfiniteTile
        {
            get
            {
                return MaximumSpawnsPerTile < 0;
            }
        }

        /// <summary>
        /// Auto-properties are not serialized by Unity, so the counts start at zero and change only
        /// through OnNewTrip, OnNewTile and OnSpawn.
        /// </summary>
        protected int SpawnCountTrip { get; set; }
        protected int SpawnCountTile { get; set; }

        /// <summary>
        /// With a tile cap of 2, two OnSpawn calls make SpawnCountTile 2, and 2 &lt; 2 blocks the
        /// entry until OnNewTile. The trip cap still holds across tiles.
        /// </summary>
        public bool CanSpawn
        {
            get
            {
                return RandomWeight > 0 &&
                    (CanSpawnInfiniteTrip || SpawnCountTrip < MaximumSpawnsPerTrip) &&
                    (CanSpawnInfiniteTile || SpawnCountTile < MaximumSpawnsPerTile);
            }
        }

        public void OnNewTrip()
        {
            SpawnCountTrip = 0;
            SpawnCountTile = 0;
        }

        public void OnNewTile()
        {
            SpawnCountTile = 0;
        }

        public void OnSpawn()
        {
            SpawnCountTrip++;
            SpawnCountTile++;
        }
    }
}
