// The trip of the driving scene as its prefabs and assets would make it: a tile set of three road tiles,
// each with its road, collider and props, a sign halfway along the trip, and the builder that lays them.
using System.Collections.Generic;
using RoadTrip.Terrain;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class TripPrefabs
    {
        /// <summary>The scene's trips held by a MultiTripController: the trip, on, and a bonus trip, off, if named.</summary>
        public static MultiTripController Trips(Transform parent, string trip, string bonusTrip = null)
        {
            GameObject go = Art.Child(parent, "Trips");
            go.SetActive(false);
            MultiTripController trips = go.AddComponent<MultiTripController>();
            var items = new List<MultiTripController.MultiTripItem> { new MultiTripController.MultiTripItem { m_tripBuilder = Builder(go.transform), m_description = trip } };
            if (bonusTrip != null)
            {
                TripBuilder bonus = Builder(go.transform);
                bonus.gameObject.SetActive(false);
                items.Add(new MultiTripController.MultiTripItem { m_tripBuilder = bonus, m_description = bonusTrip, m_isBonusLevel = true });
            }
            Art.Set(trips, "m_tripBuilders", items);
            go.SetActive(true);
            return trips;
        }

        /// <summary>A trip of six tiles from the tile set, laid from where the builder stands.</summary>
        public static TripBuilder Builder(Transform parent, int seed = 0)
        {
            GameObject go = Art.Child(parent, "Trip Builder");
            go.SetActive(false);
            TripBuilder builder = go.AddComponent<TripBuilder>();
            Art.Set(builder, "m_tileSet", TileSet(Art.Child(parent, "Trip Prefabs").transform));
            Art.Set(builder, "m_tileCount", 6);
            Art.Set(builder, "m_randomSeed", seed);
            go.SetActive(true);
            return builder;
        }

        /// <summary>Flat, uphill and downhill tiles, held under an inactive object as prefab files would be.</summary>
        public static StandardTileSet TileSet(Transform prefabs)
        {
            prefabs.gameObject.SetActive(false);
            RandomSpawnSet props = ScriptableObject.CreateInstance<RandomSpawnSet>();
            props.SpawnConfigs.Add(Spawnable(Art.Child(prefabs, "Tree"), 1f));
            props.SpawnConfigs.Add(Spawnable(Art.Child(prefabs, "Rock"), 0.5f));
            TripDistanceSpawnSet landmarks = ScriptableObject.CreateInstance<TripDistanceSpawnSet>();
            var sign = new TripDistanceSpawnConfig { Prefab = Art.Child(prefabs, "Halfway Sign"), DistancePercentage = 0.5f, Width = 1f };
            Art.Set(landmarks, "m_spawnConfigs", new List<TripDistanceSpawnConfig> { sign });

            var configs = new List<TileConfig>();
            foreach (var tile in new[] { Tile(prefabs, "Flat", 0f, props, landmarks), Tile(prefabs, "Uphill", 2f, props, landmarks), Tile(prefabs, "Downhill", -2f, props, landmarks) })
            {
                var config = new TileConfig();
                Art.Set(config, "m_prefab", tile.gameObject);
                configs.Add(config);
            }
            StandardTileSet tileSet = ScriptableObject.CreateInstance<StandardTileSet>();
            Art.Set(tileSet, "m_tileConfigs", configs);
            return tileSet;
        }

        /// <summary>A tile ten units long rising by the given height: its curve with the road, the road's collider and the props.</summary>
        public static Tile Tile(Transform prefabs, string name, float rise, RandomSpawnSet props, TripDistanceSpawnSet landmarks)
        {
            GameObject go = Art.Child(prefabs, name);
            Tile tile = go.AddComponent<Tile>();
            TileCurve curve = Art.Child(go.transform, "Foreground").AddComponent<TileCurve>();
            curve.AnchorA = new Vector2(-5f, 0f);
            curve.AnchorB = new Vector2(5f, rise);
            curve.Curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            tile.PrimaryCurve = curve;

            GameObject road = Art.Child(curve.transform, "Road");
            road.AddComponent<MeshFilter>();
            road.AddComponent<MeshRenderer>();
            road.AddComponent<Road>().Resolution = 4f;
            GameObject collider = Art.Child(curve.transform, "Collider");
            collider.layer = LayerMask.NameToLayer("Road");
            collider.AddComponent<EdgeCollider2D>();
            collider.AddComponent<TileCollider>().Resolution = 2f;

            TileCurveSpawner spawner = Art.Child(curve.transform, "Props").AddComponent<TileCurveSpawner>();
            Art.Set(spawner, "m_spawnSet", props);
            Art.Set(spawner, "m_tripDistanceSpawnSet", landmarks);
            Art.Set(spawner, "m_preventOverlapX", true);
            Art.Set(spawner, "m_spawnScaleRange", Vector2.one);
            spawner.SpawnCountMin = 2;
            spawner.SpawnCountMax = 4;
            spawner.SpawnRangeX = new Vector2(0f, 1f);
            spawner.SpawnOffsetRangeY = new Vector2(-1f, 0f);
            spawner.SpawnOffsetRangeZ = new Vector2(-0.2f, -0.01f);
            return tile;
        }

        private static SpawnableConfig Spawnable(GameObject prefab, float width)
        {
            var config = new SpawnableConfig();
            Art.Set(config, "m_prefab", prefab);
            Art.Set(config, "m_width", width);
            Art.Set(config, "m_allowRandomFlipX", true);
            return config;
        }
    }
}
