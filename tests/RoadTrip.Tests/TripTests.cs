/*
 * Checks the trip builder, which lays tiles end to end from a seeded random source, spreads props
 * and a halfway landmark along them, and answers distance queries per tile. Layout flattens a trip
 * into names and positions, so builds can be compared for sameness by seed or by saved trip.
 * Further tests cover the controller that keeps one trip of several and puts the vehicle at its
 * start, the random helpers, and picking landmarks by share of trip distance.
 */
using System.Linq;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Terrain;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class TripTests : EngineTest
    {
        /// <summary>A vehicle parked where the scene puts it; its driving plays no part in the trip.</summary>
        private class ParkedVehicle : VehicleController
        {
            private void OnEnable() { }
            private void Start() { }
            private void FixedUpdate() { }
        }

        public TripTests()
        {
            // A trip saved by an earlier test would otherwise be rebuilt instead of a new one, as
            // the saved-trip test shows.
            TripBuilder.ClearSavedTrip();
        }

        /// <summary>Every tile, road and prop of the trip with where it stands.</summary>
        private static string[] Layout(TripBuilder trip)
        {
            // Three decimals absorb float noise while still catching any moved piece; the order
            // follows the hierarchy, so a change in order also fails.
            return trip.GetComponentsInChildren<Transform>().Select(t => string.Format("{0} {1:F3} {2:F3} {3:F3}", t.name, t.position.x, t.position.y, t.position.z)).ToArray();
        }

        private static float StartX(Tile tile) { return tile.PrimaryCurve.transform.TransformPoint(tile.PrimaryCurve.AnchorA).x; }

        private static float EndX(Tile tile) { return tile.PrimaryCurve.transform.TransformPoint(tile.PrimaryCurve.AnchorB).x; }

        [Fact]
        public void TheTripIsLaidFromItsTileSetWithPropsAlongEachTileTheLandmarkAtItsShareAndTheSameSeedGivesTheSameTrip()
        {
            TripBuilder trip = TripPrefabs.Builder(null, 1234);
            EngineLoop.Step();

            Tile[] tiles = trip.GetComponentsInChildren<Tile>();
            Assert.Equal(6, tiles.Length);
            Assert.Equal(0f, StartX(tiles[0]), 3);
            // Each tile's start must meet the previous tile's end, making one continuous road from
            // x = 0.
            for (int i = 1; i < tiles.Length; i++)
            {
                Vector3 end = tiles[i - 1].PrimaryCurve.transform.TransformPoint(tiles[i - 1].PrimaryCurve.AnchorB);
                Assert.Equal(end, tiles[i].PrimaryCurve.transform.TransformPoint(tiles[i].PrimaryCurve.AnchorA));
            }
            Assert.Equal(0f, trip.RoadBounds.min.x, 3);
            Assert.Equal(EndX(tiles[5]), trip.RoadBounds.max.x, 3);
            // A 20-unit cast down from y = 10, one unit before tile 2's end, on the Road layer
            // must hit a collider belonging to tile 2.
            RaycastHit2D road = Physics2D.Raycast(new Vector2(EndX(tiles[2]) - 1f, 10f), new Vector2(0f, -1f), 20f, 1 << LayerMask.NameToLayer("Road"));
            Assert.Equal(tiles[2], road.collider.GetComponentInParent<Tile>());

            foreach (Tile tile in tiles)
            {
                Transform props = tile.GetComponentInChildren<TileCurveSpawner>().SpawnedObjectRoot.transform;
                // Apart from the halfway sign, each tile holds at most 4 props, all within its own
                // x range.
                Assert.InRange(props.Cast<Transform>().Count(p => p.name != "Halfway Sign - 0.5"), 0, 4);
                Assert.All(props.Cast<Transform>(), p => Assert.InRange(p.position.x, StartX(tile), EndX(tile)));
            }
            Transform sign = trip.GetComponentsInChildren<Transform>().Single(t => t.name == "Halfway Sign - 0.5");
            Tile signTile = sign.GetComponentInParent<Tile>();
            // GetDistances returns the whole trip distance and gives the tile's start and end
            // distances; half the total must fall within the sign's tile.
            float tripDistance = trip.GetDistances(trip.GetTileId(signTile), out float min, out float max);
            Assert.InRange(0.5f * tripDistance, min, max);

            string[] layout = Layout(trip);
            // After a reset, building again with seed 1234 must give the same layout, entry for
            // entry.
            EngineLoop.Reset();
            TripBuilder again = TripPrefabs.Builder(null, 1234);
            EngineLoop.Step();
            Assert.Equal(layout, Layout(again));
        }

        [Fact]
        public void MultiTripControllerKeepsOneTripAndStartsTheVehicleAtItsStart()
        {
            GameObject vehicle = new GameObject("Vehicle");
            // Kept inactive until its body, art and collider are added, so it is enabled with all
            // of its parts.
            vehicle.SetActive(false);
            Rigidbody2D body = vehicle.AddComponent<Rigidbody2D>();
            body.isKinematic = true;
            body.velocity = new Vector2(3f, 0f);
            vehicle.AddComponent<ParkedVehicle>();
            GameObject bodyArt = Art.Child(vehicle.transform, "Body");
            bodyArt.AddComponent<BoxCollider2D>();
            bodyArt.AddComponent<VehicleBody>();
            vehicle.SetActive(true);
            new GameObject("Camera").AddComponent<CameraController>();
            MultiTripController.ActivateBonusLevel();

            MultiTripController trips = TripPrefabs.Trips(null, "Road Trip", "Bonus Trip");
            TripBuilder[] builders = trips.GetComponentsInChildren<TripBuilder>(true);
            EngineLoop.Step();

            // Only the second, bonus trip is built and current; the first stays inactive with no
            // tiles.
            Assert.False(builders[0].gameObject.activeSelf);
            Assert.Empty(builders[0].GetComponentsInChildren<Tile>(true));
            Assert.Same(builders[1], TripBuilder.Current);
            Assert.Equal(6, builders[1].GetComponentsInChildren<Tile>().Length);
            // The vehicle is moved to the road start at x = 0 and its velocity of 3 is cleared.
            Assert.Equal(Vector3.zero, vehicle.transform.position);
            Assert.Equal(vehicle.transform.position.x, TripBuilder.Current.RoadBounds.min.x, 3);
            Assert.Equal(Vector2.zero, body.velocity);
        }

        [Fact]
        public void RandomRangeKeepsToItsBoundsWithTheIntegerMaximumLeftOutAndASeedIsPickedWhenNoneIsGiven()
        {
            int seed = 0;
            // A seed of 0 asks for one to be picked and written back, so it comes back non-zero; a
            // given 42 is left as is.
            System.Random random = TripBuilder.GetRandom(ref seed);
            Assert.NotEqual(0, seed);
            // 200 draws between 0 and 2 give 0 and 1, both of them, and never 2; float draws stay
            // within -1 and 2.
            int[] flips = Enumerable.Range(0, 200).Select(i => TripBuilder.RandomRange(random, 0, 2)).ToArray();
            Assert.Equal(new[] { 0, 1 }, flips.Distinct().OrderBy(f => f));
            Assert.All(Enumerable.Range(0, 200), i => Assert.InRange(TripBuilder.RandomRange(random, -1f, 2f), -1f, 2f));

            int given = 42;
            TripBuilder.GetRandom(ref given);
            Assert.Equal(42, given);
        }

        [Fact]
        public void ASavedTripIsBuiltAgainTheSameUntilItIsCleared()
        {
            TripBuilder trip = TripPrefabs.Builder(null);
            EngineLoop.Step();
            Assert.True(TripBuilder.SaveTrip(new Vector2(12f, 1f)));
            string[] layout = Layout(trip);

            // DestroyImmediate removes the first trip at once, before the next one is built from
            // the save.
            Object.DestroyImmediate(trip.gameObject);
            TripBuilder back = TripPrefabs.Builder(null);
            EngineLoop.Step();
            Assert.Equal(layout, Layout(back));
            Assert.Equal(new Vector2(12f, 1f), TripBuilder.SavedReturnPosition);

            TripBuilder.ClearSavedTrip();
            TripBuilder next = TripPrefabs.Builder(null);
            EngineLoop.Step();
            Assert.NotEqual(layout, Layout(next));
        }

        [Fact]
        public void EachTileHoldsItsStretchOfTheTripAndALandmarkStandsInTheStretchHoldingItsShare()
        {
            TripBuilder trip = TripPrefabs.Builder(null, 99);
            EngineLoop.Step();

            Tile[] tiles = trip.GetComponentsInChildren<Tile>();
            float start = 0f;
            foreach (Tile tile in tiles)
            {
                trip.GetDistances(trip.GetTileId(tile), out float min, out float max);
                // Ranges run on from one another starting at 0, each as long as its tile's primary
                // curve; with -1 the returned total equals the last end and min is 0.
                Assert.Equal(start, min, 3);
                Assert.Equal(tile.PrimaryCurve.Distance, max - min, 3);
                start = max;
            }
            Assert.Equal(start, trip.GetDistances(-1, out float none, out float _), 3);
            Assert.Equal(0f, none);

            var set = ScriptableObject.CreateInstance<TripDistanceSpawnSet>();
            var halfway = new TripDistanceSpawnConfig { DistancePercentage = 0.5f };
            Art.Set(set, "m_spawnConfigs", new System.Collections.Generic.List<TripDistanceSpawnConfig> { halfway });
            // In a trip of 100 the halfway config falls at 50: the window from 40 to 50 leaves it
            // out and the one from 50 to 60 takes it, so each window's start counts and its end
            // does not.
            Assert.Empty(set.GetTripDistanceToSpawn(40f, 50f, 100f));
            Assert.Equal(new[] { halfway }, set.GetTripDistanceToSpawn(50f, 60f, 100f));
        }
    }
}
