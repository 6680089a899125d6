/*
 * Tests of the driving vehicle, run on a simulated engine loop. Each test builds a scene with
 * Scene, then lets physics settle with EngineLoop.Run or Step. Most then seat the driver and
 * suitcase with GetIn and drive by synthetic touches or direct motor calls. They assert on motor
 * state, velocity, position, tilt and the sounds played. The constructor hooks
 * EngineLoop.SoundStarted so the name of every clip that starts is appended to m_Sounds in start
 * order, and tests clear that list before a span they check.
 */
using System.Collections.Generic;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Terrain;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class VehicleTests : EngineTest
    {
        /// <summary>
        /// Clip names in the order they started. xUnit makes a new instance per test, so each test
        /// begins with its own empty list.
        /// </summary>
        private readonly List<string> m_Sounds = new List<string>();

        public VehicleTests()
        {
            // The handler is attached before any scene is built, so sounds from building the scene
            // and its first steps are recorded too; the engine sound test relies on this for
            // "EngineIdle", "EngineRunning" and "Land".
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
        }

        /// <summary>
        /// The driving scene as far as the vehicle joins it: the scene and its following camera, a driver and
        /// a suitcase still to come, a road through the points that is all of the trip, and the vehicle at start.
        /// </summary>
        internal static VehicleController Scene(Vector2 start, params Vector2[] road)
        {
            GameObject root = new GameObject("Driving");
            // The root is kept inactive while its parts are added, so Unity does not run their
            // Awake until root.SetActive(true) at the end, when the road, vehicle and trip all
            // exist.
            root.SetActive(false);
            root.AddComponent<DrivingController>();
            Prefabs.Camera(root.transform).gameObject.AddComponent<CameraController>();
            // Both controllers start disabled; GetIn connects the driver and suitcase to the
            // vehicle by hand instead.
            Art.Child(root.transform, "Driver").AddComponent<DriverController>().enabled = false;
            Art.Child(root.transform, "Suitcase").AddComponent<SuitcaseController>().enabled = false;
            // With no points given, a flat road from x = -20 to x = 20 at y = 0 is used.
            EdgeCollider2D edge = RoadEdge.Build(root.transform, road.Length > 0 ? road : new[] { new Vector2(-20f, 0f), new Vector2(20f, 0f) });
            // The story's vehicle type is set to Car, matching the prefab built just below.
            Core.StoryManager.Instance.Vehicle = VehicleType.Car;
            GameObject vehicles = Art.Child(root.transform, "Vehicles");
            vehicles.AddComponent<VehicleMultiplexer>();
            VehicleController vehicle = VehiclePrefab.Build(vehicles.transform, VehicleType.Car);
            vehicle.transform.position = start;

            // The trip that the trip builder would lay: its road's bounds give the vehicle its drivable area.
            GameObject tripObject = new GameObject("Trip");
            tripObject.SetActive(false);
            TripBuilder trip = tripObject.AddComponent<TripBuilder>();
            // Both properties are set by reflection. Current is static, hence the null target. The
            // trip object is never activated, so TripBuilder's own Awake and Start do not run
            // here.
            typeof(TripBuilder).GetProperty(nameof(TripBuilder.Current)).SetValue(null, trip);
            // The road edge's bounds become the vehicle's DrivableArea; for the default road its
            // max.x is about 20.
            typeof(TripBuilder).GetProperty(nameof(TripBuilder.RoadBounds)).SetValue(trip, edge.bounds);

            root.SetActive(true);
            return vehicle;
        }

        /// <summary>The driver and the suitcase get in, as their controllers tell the vehicle, and the drive begins.</summary>
        internal static void GetIn(VehicleController vehicle)
        {
            // One engine step runs first, so the freshly activated scene has had a frame before
            // its driver and suitcase are read.
            EngineLoop.Step();
            vehicle.OnDriverConnected(vehicle.Scene.Driver);
            vehicle.OnSuitcaseConnected(vehicle.Scene.Suitcase);
            // The state changes to Driving only after both connections are made.
            vehicle.Scene.State = DrivingState.Driving;
        }

        /// <summary>A finger near the bottom of the screen, at a share of its width.</summary>
        private static void Touch(float across, UnityEngine.TouchPhase phase)
        {
            // Finger id 1 sits 40 pixels up the screen. In these tests 0.9 of the width gives Gas,
            // 0.1 gives Brake and 0.5 gives Neutral. Each call steps once, so the phase has been
            // seen when it returns.
            EngineLoop.SetTouch(1, new Vector2(across * Screen.width, 40f), phase);
            EngineLoop.Step();
        }

        /// <summary>
        /// Degrees from level. The tests accept -1 to 1 as upright, and 5.2 to 6.2 on the sloped
        /// road.
        /// </summary>
        private static float Tilt(VehicleController vehicle) { return vehicle.Body.DegreesRelativeToZero; }

        [Fact]
        public void TouchesDriveTheVehicleAlongTheRoadWithinItsAreaUprightAndATapOnItsBodyHonksAndSquishes()
        {
            // Starting half a unit above the flat road, the vehicle must be on it within half a
            // second, with its motor still off before anyone gets in.
            VehicleController vehicle = Scene(new Vector2(0f, 0.5f));
            EngineLoop.Run(0.5f);
            Assert.True(vehicle.AnyWheelIsCollidingWithRoad);
            Assert.False(vehicle.Motor.enabled);
            GetIn(vehicle);
            EngineLoop.Run(1.5f);
            Assert.Equal(VehicleMotorState.Neutral, vehicle.Motor.State);

            // Gas for one second must give an x speed of at least 4, but no more than
            // MaxWheelSpeed.
            Touch(0.9f, UnityEngine.TouchPhase.Began);
            Assert.Equal(VehicleMotorState.Gas, vehicle.Motor.State);
            EngineLoop.Run(1f);
            Assert.InRange(vehicle.Rigidbody.velocity.x, 4f, vehicle.MaxWheelSpeed);
            // Each finger is lifted before the next goes down, since every touch here uses the
            // same id 1.
            Touch(0.9f, UnityEngine.TouchPhase.Ended);
            Touch(0.1f, UnityEngine.TouchPhase.Began);
            Assert.Equal(VehicleMotorState.Brake, vehicle.Motor.State);
            EngineLoop.Run(1f);
            Assert.Equal(0f, vehicle.Rigidbody.velocity.x, 2);
            Touch(0.1f, UnityEngine.TouchPhase.Ended);
            Touch(0.5f, UnityEngine.TouchPhase.Began);
            Assert.Equal(VehicleMotorState.Neutral, vehicle.Motor.State);
            Touch(0.5f, UnityEngine.TouchPhase.Ended);

            // Six seconds of gas bring the vehicle to a stop within 0.3 of the drivable area's
            // right end, still upright, on the road and on screen.
            Touch(0.9f, UnityEngine.TouchPhase.Began);
            EngineLoop.Run(6f);
            Touch(0.9f, UnityEngine.TouchPhase.Ended);
            Assert.InRange(vehicle.transform.position.x, vehicle.DrivableArea.max.x - 0.3f, vehicle.DrivableArea.max.x);
            Assert.InRange(Tilt(vehicle), -1f, 1f);
            Assert.True(vehicle.AnyWheelIsCollidingWithRoad);
            Assert.True(vehicle.IsVisible);

            // The list is cleared first so the checks see only what the tap causes: a "Horn" clip
            // and a squish that lifts the x scale above 1.
            m_Sounds.Clear();
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(vehicle.Body.transform.position));
            EngineLoop.Step();
            Assert.Contains("Horn", m_Sounds);
            Assert.True(vehicle.transform.localScale.x > 1f);
        }

        [Fact]
        public void TheEngineSoundsFollowTheMotorFromStartThroughGasAndBrakeAndTheWheelsLanding()
        {
            // Dropped from two units up, the first second records the idle and running loops
            // starting, then "Land" as the wheels reach the road.
            VehicleController vehicle = Scene(new Vector2(0f, 2f));
            EngineLoop.Run(1f);
            Assert.Equal(new[] { "EngineIdle", "EngineRunning", "Land" }, m_Sounds);
            Transform audio = vehicle.Audio.transform;
            AudioSource idle = audio.Find("EngineIdle").GetComponent<AudioSource>();
            AudioSource running = audio.Find("EngineRunning").GetComponent<AudioSource>();

            GetIn(vehicle);
            EngineLoop.Run(1.5f);
            Assert.Contains("EngineStart", m_Sounds);
            // In neutral the idle loop is loud and the running loop is silent, to two decimals.
            Assert.True(idle.volume > 0.5f);
            Assert.Equal(0f, running.volume, 2);

            // Gas crossfades the loops: running rises above 0.5 volume with pitch above 1, while
            // idle falls to zero.
            Touch(0.9f, UnityEngine.TouchPhase.Began);
            EngineLoop.Run(1f);
            Assert.Contains("EngineRev", m_Sounds);
            Assert.True(running.volume > 0.5f);
            Assert.True(running.pitch > 1f);
            Assert.Equal(0f, idle.volume, 2);

            // Lifting the gas finger and pressing left must play "Brake" within 0.2 s, and that
            // source must still be playing.
            Touch(0.9f, UnityEngine.TouchPhase.Ended);
            Touch(0.1f, UnityEngine.TouchPhase.Began);
            EngineLoop.Run(0.2f);
            Assert.Contains("Brake", m_Sounds);
            Assert.True(audio.Find("Brake").GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void AParkedVehicleWithoutADragStillSetsItsEngineSounds()
        {
            // The vehicle is built outside any driving scene, its controller is disabled and its
            // RigidbodyDrag is destroyed; the idle loop must still rise above 0.5 volume within
            // 1.5 s.
            VehicleController vehicle = VehiclePrefab.Build(new GameObject("Vehicles").transform, VehicleType.Car);
            vehicle.enabled = false;
            Object.Destroy(vehicle.RigidbodyDrag);
            EngineLoop.Run(1.5f);
            Assert.True(vehicle.Audio.transform.Find("EngineIdle").GetComponent<AudioSource>().volume > 0.5f);
        }

        [Fact]
        public void TheMusicFadesOutAtAPitStopAndPlaysAgainWhenTheDriveGoesOn()
        {
            VehicleController vehicle = Scene(new Vector2(0f, 0.5f));
            GetIn(vehicle);
            EngineLoop.Run(2f);
            Assert.True(vehicle.Music.IsPlaying);

            // At a pit stop the music stops within 1.5 s. Back to Driving, it plays again, so "Car
            // Music" is recorded twice in all.
            vehicle.Scene.State = DrivingState.StoppingAtPitstop;
            EngineLoop.Run(1.5f);
            Assert.False(vehicle.Music.IsPlaying);
            vehicle.Scene.State = DrivingState.Driving;
            EngineLoop.Run(2f);
            Assert.True(vehicle.Music.IsPlaying);
            Assert.Equal(2, m_Sounds.FindAll(name => name == "Car Music").Count);
        }

        [Fact]
        public void ADragCutShortBySwitchingTheMotorOffLetsTheMotorTakeTouchesOnceItIsBackOn()
        {
            VehicleController vehicle = Scene(new Vector2(0f, 0.5f));
            GetIn(vehicle);
            EngineLoop.Run(1.5f);
            // A touch that begins mid-screen and then moves onto the vehicle's body turns into a
            // drag.
            Touch(0.5f, UnityEngine.TouchPhase.Began);
            EngineLoop.SetTouch(1, Camera.main.WorldToScreenPoint(vehicle.Body.transform.position), UnityEngine.TouchPhase.Moved);
            EngineLoop.Step();
            Assert.True(vehicle.Motor.IsDragging);

            // The motor is off when the finger lifts, so it never sees the Ended phase. Once it is
            // back on, a right-side touch must still give Gas.
            vehicle.Motor.enabled = false;
            Touch(0.5f, UnityEngine.TouchPhase.Ended);
            vehicle.Motor.enabled = true;
            EngineLoop.Run(1.5f);
            Touch(0.9f, UnityEngine.TouchPhase.Began);
            Assert.Equal(VehicleMotorState.Gas, vehicle.Motor.State);
        }

        [Fact]
        public void ADroppedVehicleRestsOnTheRoadAtItsSlopeAndItsWheelsReportLandingAndLeaving()
        {
            // The road rises from (-20, -2) to (20, 2), a slope of 4 / 40 = 0.1, or about 5.7
            // degrees, which is the middle of the 5.2 to 6.2 tilt range checked below.
            VehicleController vehicle = Scene(new Vector2(0f, 1f), new Vector2(-20f, -2f), new Vector2(20f, 2f));
            var log = new List<string>();
            foreach (VehicleWheel wheel in vehicle.Wheels)
            {
                // A landing with a relative speed above 1 is logged as " hard"; "Road" is the road
                // edge object's name.
                wheel.OnVehicleWheelCollisionEnter += (w, collision) => log.Add(w.name + " landed on " + collision.gameObject.name + (collision.relativeVelocity.magnitude > 1f ? " hard" : ""));
                wheel.OnVehicleWheelCollisionExit += (w, collision) => log.Add(w.name + " left " + collision.gameObject.name);
            }

            EngineLoop.Run(1f);
            // Both wheels must land hard, front first, and end touching the road with an average
            // altitude within 0.01 of zero.
            Assert.Equal(new[] { "WheelFront landed on Road hard", "WheelRear landed on Road hard" }, log);
            Assert.All(vehicle.Wheels, wheel => Assert.True(wheel.IsCollidingWithRoad));
            Assert.InRange(new VehicleWheelMetrics(vehicle).AverageRoadAltitude, -0.01f, 0.01f);
            Assert.InRange(Tilt(vehicle), 5.2f, 6.2f);
            // Once parked, half a second later it must have moved less than 0.005, which is zero
            // to two decimals.
            Vector3 parked = vehicle.transform.position;
            EngineLoop.Run(0.5f);
            Assert.Equal(0f, (vehicle.transform.position - parked).magnitude, 2);

            log.Clear();
            // Raised by one unit, both wheels must report leaving within two steps, rear first,
            // and the average altitude must be 0.9 to 1.
            vehicle.transform.position += Vector3.up;
            EngineLoop.Step(2);
            Assert.Equal(new[] { "WheelRear left Road", "WheelFront left Road" }, log);
            Assert.InRange(new VehicleWheelMetrics(vehicle).AverageRoadAltitude, 0.9f, 1f);
        }

        [Fact]
        public void TheWheelsDriveUpToTheGasSpeedRollSlowlyInNeutralAndBrakeToAStopSlipping()
        {
            // A flat road with the vehicle at x = -15 leaves 35 units ahead for the speed checks.
            VehicleController vehicle = Scene(new Vector2(-15f, 0f), new Vector2(-20f, 0f), new Vector2(20f, 0f));
            GetIn(vehicle);
            EngineLoop.Run(1.5f);
            VehicleWheel wheel = vehicle.Wheels[0];

            // Half gas settles the x speed at half the wheel's MotorSpeedMax, to one decimal, with
            // no deceleration wanted.
            vehicle.Motor.Gas(0.5f);
            EngineLoop.Run(2f);
            Assert.Equal(0.5f * wheel.MotorSpeedMax, vehicle.Rigidbody.velocity.x, 1);
            Assert.False(wheel.ShouldDecelerate);

            // In neutral the vehicle still rolls at 2 to 3 after a second; deceleration is wanted
            // and allowed, but the deceleration slip ratio stays 0.
            vehicle.Motor.Neutral();
            EngineLoop.Run(1f);
            Assert.InRange(vehicle.Rigidbody.velocity.x, 2f, 3f);
            Assert.True(wheel.CanDecelerate && wheel.ShouldDecelerate);
            Assert.Equal(0f, wheel.SlipRatioDecel);

            // Full brake sets the deceleration slip ratio to -1 within two steps; 0.3 s later the
            // vehicle is stopped and can no longer decelerate.
            vehicle.Motor.Brake(-1f);
            EngineLoop.Step(2);
            Assert.Equal(-1f, wheel.SlipRatioDecel);
            EngineLoop.Run(0.3f);
            Assert.Equal(0f, vehicle.Rigidbody.velocity.x, 2);
            Assert.False(wheel.CanDecelerate);
        }

        [Fact]
        public void PastAnEndOfItsDrivableAreaTheVehicleIsPutBackAtTheEndKeepingOnlyMotionBackIn()
        {
            VehicleController vehicle = Scene(new Vector2(0f, 0f));
            EngineLoop.Run(0.5f);
            // The state is set to Driving without GetIn, so the clamping is tested with no driver
            // seated.
            vehicle.Scene.State = DrivingState.Driving;
            float end = vehicle.DrivableArea.max.x;

            // Placed two past the end and moving outward at 5, within two steps it is put back
            // exactly at the end, to three decimals, with its x speed zeroed.
            vehicle.transform.position = new Vector3(end + 2f, 0f, 0f);
            vehicle.Rigidbody.velocity = new Vector2(5f, 0f);
            EngineLoop.Step(2);
            Assert.Equal(end, vehicle.transform.position.x, 3);
            Assert.Equal(0f, vehicle.Rigidbody.velocity.x);

            // From the same spot but moving inward at -5, it is already inside the end and keeps
            // more than 4 of its inward speed.
            vehicle.transform.position = new Vector3(end + 2f, 0f, 0f);
            vehicle.Rigidbody.velocity = new Vector2(-5f, 0f);
            EngineLoop.Step(2);
            Assert.True(vehicle.transform.position.x < end);
            Assert.True(vehicle.Rigidbody.velocity.x < -4f);
        }

        [Fact]
        public void AVehicleTippedHighAboveTheRoadIsTurnedBackNearlyLevel()
        {
            // The road's slope is 8 / 40 = 0.2. Tipped to -60 degrees while six units up, within
            // half a second it must be back within 6 degrees of level while still 1.5 to 6 above
            // the road.
            VehicleController vehicle = Scene(new Vector2(0f, 6f), new Vector2(-20f, -4f), new Vector2(20f, 4f));
            EngineLoop.Step();
            vehicle.transform.rotation = Quaternion.AngleAxis(-60f, Vector3.forward);

            EngineLoop.Run(0.5f);
            Assert.InRange(new VehicleWheelMetrics(vehicle).AverageRoadAltitude, 1.5f, 6f);
            Assert.InRange(Tilt(vehicle), -6f, 6f);
        }

        [Fact]
        public void TheCameraCatchesUpWithTheVehicleSmoothlyOrAtOnceWhenTheVehicleIsPutBack()
        {
            VehicleController vehicle = Scene(new Vector2(0f, 0f));
            CameraController camera = Camera.main.GetComponent<CameraController>();
            // After a second, with the vehicle at rest at x = 0, the camera is also at x = 0.
            EngineLoop.Run(1f);
            Assert.Equal(0f, camera.transform.position.x, 2);

            // After jumping to x = -10, 0.1 s later the camera is partway there, between -9 and
            // -0.5, rather than snapped.
            vehicle.SetPosition(new Vector2(-10f, 0f));
            EngineLoop.Run(0.1f);
            Assert.InRange(camera.transform.position.x, -9f, -0.5f);

            // UpdatePosition(false) moves the camera at once: its x matches the vehicle and its y
            // is two units above it.
            camera.UpdatePosition(false);
            Assert.Equal(vehicle.transform.position.x, camera.transform.position.x);
            Assert.Equal(vehicle.transform.position.y + 2f, camera.transform.position.y);
        }
    }
}
