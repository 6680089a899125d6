using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Builds the trip the vehicle drives. The trip is saved when the driver stops at a pit stop,
    /// so that it can be built again on the way back, and forgotten when a new trip begins.
    /// </summary>
    public class TripBuilder : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// The most vertices a generated mesh may hold.
        /// </summary>
        private const int MaxVertsPerMesh = 65000;

        #endregion

        #region Inspector Variables

        [SerializeField]
        private TileSet m_tileSet;

        [SerializeField]
        private int m_tileCount = 10;

        /// <summary>
        /// The seed of the trip; zero picks a new trip each time.
        /// </summary>
        [SerializeField]
        private int m_randomSeed;

        #endregion

        #region Run-time Variables

        private static readonly List<TripBuilder> s_enabledBuilders = new List<TripBuilder>();

        private static int s_savedSeed;

        private readonly List<Tile> m_tiles = new List<Tile>();

        private GameObject m_generatedTrip;

        private int m_seed;

        #endregion

        #region Static Properties

        /// <summary>
        /// Whether a trip has been saved to come back to.
        /// </summary>
        public static bool HasSavedTrip { get; private set; }

        /// <summary>
        /// Where the vehicle goes back on the saved trip.
        /// </summary>
        public static Vector2 SavedReturnPosition { get; private set; }

        /// <summary>
        /// The trip builder that is on, whose trip is being driven.
        /// </summary>
        public static TripBuilder Current { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// The box around the road of the trip, empty until the trip is built.
        /// </summary>
        public Bounds RoadBounds { get; private set; }

        #endregion

        #region Static Methods

        /// <summary>
        /// A random number generator for the seed, picking a new seed when it is zero.
        /// </summary>
        public static System.Random GetRandom(ref int seed)
        {
            if (seed == 0)
            {
                seed = UnityEngine.Random.Range(1, int.MaxValue);
            }
            return new System.Random(seed);
        }

        /// <summary>
        /// A number from min, included, to max, excluded.
        /// </summary>
        public static int RandomRange(System.Random random, int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>
        /// A number from min to max.
        /// </summary>
        public static float RandomRange(System.Random random, float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        public static void ClearSavedTrip()
        {
            HasSavedTrip = false;
            SavedReturnPosition = Vector2.zero;
            s_savedSeed = 0;
        }

        /// <summary>
        /// Keeps the seed of the current trip and where to come back to; false if there is no trip to keep.
        /// </summary>
        public static bool SaveTrip(Vector2 returnPosition)
        {
            SavedReturnPosition = returnPosition;
            HasSavedTrip = true;
            s_savedSeed = Current ? Current.m_seed : 0;
            return s_savedSeed != 0;
        }

        #endregion

        #region MonoBehaviour

        private void OnEnable()
        {
            s_enabledBuilders.Add(this);
            Current = this;

            if (!m_generatedTrip)
            {
                GenerateTrip();
            }
        }

        private void OnDisable()
        {
            s_enabledBuilders.Remove(this);

            if (Current == this)
            {
                Current = s_enabledBuilders.Count > 0 ? s_enabledBuilders[s_enabledBuilders.Count - 1] : null;
            }
        }

        #endregion

        #region Methods

        public void DeleteGeneratedTrip()
        {
            foreach (ITripBuilder builder in GetComponentsInChildren<ITripBuilder>(true))
            {
                builder.DeleteGeneratedTile();
            }

            if (m_generatedTrip)
            {
                // Gone at once, though destroyed at the end of the frame
                m_generatedTrip.SetActive(false);
                Destroy(m_generatedTrip);
            }

            m_generatedTrip = null;
            m_tiles.Clear();
            RoadBounds = new Bounds();
        }

        /// <summary>
        /// The tile's place in the trip, from zero at the start; -1 if it is not part of the trip.
        /// </summary>
        public int GetTileId(Tile tile)
        {
            return m_tiles.IndexOf(tile);
        }

        /// <summary>
        /// How far along the trip the tile starts and ends; returns the distance of the whole trip.
        /// </summary>
        public float GetDistances(int tileId, out float minDist, out float maxDist)
        {
            minDist = maxDist = 0f;
            float tripDistance = 0f;

            for (int i = 0; i < m_tiles.Count; i++)
            {
                float distance = m_tiles[i].PrimaryCurve.Distance;

                if (i == tileId)
                {
                    minDist = tripDistance;
                    maxDist = tripDistance + distance;
                }

                tripDistance += distance;
            }

            return tripDistance;
        }

        public Bounds GetTripCurveBoundsSecondary()
        {
            return GetCurveBounds(false);
        }

        /// <summary>
        /// Lays the tiles of the trip one after the other from here, each starting where the last one ends,
        /// builds their meshes and colliders, then has everything that spawns on the trip spawn with its own seed.
        /// A saved trip is built again from its seed.
        /// </summary>
        private void GenerateTrip()
        {
            int seed = HasSavedTrip && s_savedSeed != 0 ? s_savedSeed : m_randomSeed;
            System.Random rnd = GetRandom(ref seed);
            m_seed = seed;

            m_generatedTrip = new GameObject("Generated Trip");
            m_generatedTrip.transform.SetParent(transform, false);

            m_tileSet.OnGenerateStart();
            Vector2 end = transform.position;

            for (int i = 0; i < m_tileCount; i++)
            {
                GameObject prefab = m_tileSet.GetPrefabToSpawn(rnd);

                if (!prefab)
                {
                    break;
                }

                Tile tile = Instantiate(prefab, m_generatedTrip.transform).GetComponent<Tile>();
                TileCurve curve = tile.PrimaryCurve;
                tile.transform.position += (Vector3)(end - (Vector2)curve.transform.TransformPoint(curve.AnchorA));
                end = curve.transform.TransformPoint(curve.AnchorB);

                foreach (IGeneratedMesh generatedMesh in tile.GetComponentsInChildren<IGeneratedMesh>())
                {
                    generatedMesh.RegenerateMeshes(MaxVertsPerMesh);
                }

                m_tiles.Add(tile);
            }

            RoadBounds = GetCurveBounds(true);

            foreach (TileCurveSpawner spawner in GetComponentsInChildren<TileCurveSpawner>())
            {
                if (spawner.Spawnables)
                {
                    spawner.Spawnables.OnNewTrip();
                }
            }

            foreach (ITripBuilder builder in GetComponentsInChildren<ITripBuilder>())
            {
                builder.GenerateTile(RandomRange(rnd, 1, int.MaxValue), this);
            }
        }

        private Bounds GetCurveBounds(bool primary)
        {
            Bounds bounds = new Bounds(transform.position, Vector3.zero);

            for (int i = 0; i < m_tiles.Count; i++)
            {
                Bounds tileBounds = (primary ? m_tiles[i].PrimaryCurve : m_tiles[i].SecondaryCurve).CalculateBounds();

                if (i == 0)
                {
                    bounds = tileBounds;
                }
                else
                {
                    bounds.Encapsulate(tileBounds);
                }
            }

            return bounds;
        }

        #endregion
    }
}
