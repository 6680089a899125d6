// The driving scene as its scene file would make it: the scene's controller, the camera following the
// vehicle, the trip, a vehicle of each type of which the story's is shown, and Jinja and her suitcase
// standing on the road in front of it.
using System;
using System.Linq;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.Terrain;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class DrivingScene
    {
        /// <summary>Where the pit stop stands along the road.</summary>
        public const float PitStopX = 30f;

        public static void Build()
        {
            GameObject root = new GameObject("Driving");
            root.SetActive(false);
            Prefabs.Story(root);
            DrivingController controller = root.AddComponent<DrivingController>();
            Prefabs.Camera(root.transform).gameObject.AddComponent<CameraController>();
            // The trip is laid from a set seed: it starts with two flat tiles, where the vehicle waits.
            TripBuilder trip = TripPrefabs.Trips(root.transform, "Road Trip").GetComponentInChildren<TripBuilder>(true);
            Art.Set(trip, "m_randomSeed", 1);
            RoadsidePrefabs.Clouds(trip.transform);

            GameObject vehicles = Art.Child(root.transform, "Vehicles");
            vehicles.AddComponent<VehicleMultiplexer>();
            foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>().Skip(1))
            {
                VehicleController vehicle = VehiclePrefab.Build(vehicles.transform, type);
                vehicle.transform.position = new Vector3(2f, 0.5f, 0f);
                if (type == VehicleType.Truck) RoadsidePrefabs.IceCream(vehicle.transform);
                if (type == VehicleType.Bike) RoadsidePrefabs.Bubbles(vehicle.transform);
            }
            DriverController driver = DriverPrefab.Build(root.transform);
            driver.transform.position = new Vector3(4.5f, 1.5f, 0f);
            SuitcaseController suitcase = DriverPrefab.Suitcase(root.transform);
            suitcase.transform.position = new Vector3(6f, 1.5f, 0f);

            Watch.Add(root, "driving", () => controller.State);
            Watch.Add(root, "driver", () => driver.State + " (" + driver.Mux.Animator.name + ") " + (driver.Vehicle ? "in the vehicle" : "at " + Place(driver.transform.position)));
            Watch.Add(root, "suitcase", () => suitcase.State + " " + (suitcase.Vehicle ? "in the trunk" : "at " + Place(suitcase.transform.position)) + (suitcase.ScaleTransform.localScale == Vector3.zero ? ", shrunk away" : ""));
            Watch.Add(root, "vehicle", () => controller.Vehicle.Motor.State + " near x " + Mathf.RoundToInt(controller.Vehicle.transform.position.x / 5f) * 5);
            root.SetActive(true);

            // The destination stands on the road three units before its end, once the trip has laid it.
            Bounds road = TripBuilder.Current.RoadBounds;
            Vector2 top = new Vector2(road.max.x - 3f, road.max.y + 1f);
            DestinationPrefab.Build(root.transform, Physics2D.Raycast(top, -Vector2.up, float.PositiveInfinity, 1 << RoadTrip.LayerMask.NameToLayer("Road")).point, Program.Reference("map"));
            PitStopPrefabs.Sensor(root.transform, DrivingRoadside.OnRoad(PitStopX), Program.Reference("fuel"));
            PitStopPrefabs.Rosie(root.transform, DrivingRoadside.OnRoad(PitStopX + 3f));
            DrivingRoadside.Place(root.transform);
        }

        /// <summary>A position to the nearest unit.</summary>
        private static string Place(Vector3 position)
        {
            return "(" + Mathf.RoundToInt(position.x) + ", " + Mathf.RoundToInt(position.y) + ")";
        }

        /// <summary>A finger put down at one point of the world, moved to another, held there a moment, so that what it holds comes to rest, and lifted.</summary>
        public static void Drag(Vector3 from, Vector3 to)
        {
            Program.Print("drag from " + Place(from) + " to " + Place(to));
            Program.Drag(from, to, 0.5f, 0.3f);
        }

        /// <summary>A finger held near the bottom of the screen at a share of its width for the seconds given.</summary>
        public static void Hold(float across, float seconds)
        {
            Program.Print("hold at " + across.ToString("P0") + " of the screen's width for " + seconds + "s");
            Vector2 position = new Vector2(across * Screen.width, 40f);
            EngineLoop.SetTouch(1, position, UnityEngine.TouchPhase.Began);
            EngineLoop.Run(seconds);
            EngineLoop.SetTouch(1, position, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
        }

        /// <summary>
        /// Once Jinja and the suitcase have landed, taps Jinja into her seat, drags the suitcase over the
        /// vehicle and drops it into the trunk, then drives right, brakes, waits until Jinja is bored,
        /// drives on to the pit stop and taps its sign.
        /// </summary>
        public static void Play()
        {
            DrivingController scene = UnityEngine.Object.FindObjectOfType<DrivingController>();
            EngineLoop.Run(1f);

            Program.Tap(Camera.main.WorldToScreenPoint(scene.Driver.Mux.Animator.Bounds.center));
            EngineLoop.RunUntil(() => scene.Driver.Vehicle);
            EngineLoop.Run(0.5f);

            Drag(scene.Suitcase.Mux.Animator.Bounds.center, scene.Vehicle.Trunk.transform.position + Vector3.up * 1.5f);
            EngineLoop.RunUntil(() => scene.State == DrivingState.Driving);
            EngineLoop.Run(2f);

            Hold(0.9f, 2f);
            Hold(0.1f, 1.5f);
            EngineLoop.RunUntil(() => scene.Driver.State == DriverState.VehicleTimeout, 10f);
            DrivingRoadside.TapCloudMonster();
            EngineLoop.Run(1f);

            Program.Print("drive on to the pit stop");
            Vector2 gas = new Vector2(0.9f * Screen.width, 40f);
            EngineLoop.SetTouch(1, gas, UnityEngine.TouchPhase.Began);
            EngineLoop.RunUntil(() => scene.Vehicle.transform.position.x > PitStopX - 4f);
            EngineLoop.SetTouch(1, gas, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
            Hold(0.1f, 1f);
            EngineLoop.RunUntil(() => scene.GetComponentInChildren<PitStop.PitStopSensor>().TouchArea.enabled, 10f);
            Program.Print("the pit stop's sign pulses: tap it");
            Program.Tap(Camera.main.WorldToScreenPoint(scene.GetComponentInChildren<PitStop.PitStopSensor>().transform.Find("Sign").position));
            Program.WaitForNavigation();
        }

        /// <summary>
        /// Back from the pit stop on the saved trip, drives on to the destination, where the autopilot
        /// parks the vehicle, and runs the arrival until the game has gone on to the next scene.
        /// </summary>
        public static void Arrive()
        {
            DrivingController scene = UnityEngine.Object.FindObjectOfType<DrivingController>();
            EngineLoop.Run(1f);
            Program.Print("drive on to the destination");
            Vector2 gas = new Vector2(0.9f * Screen.width, 40f);
            EngineLoop.SetTouch(1, gas, UnityEngine.TouchPhase.Began);
            EngineLoop.RunUntil(() => scene.State == DrivingState.StoppingAtDestination, 60f);
            EngineLoop.SetTouch(1, gas, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
            Program.WaitForNavigation();
        }
    }
}