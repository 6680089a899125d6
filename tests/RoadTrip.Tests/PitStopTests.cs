/*
 * Runs a small driving scene holding a pit stop sensor and Rosie, and moves the vehicle through
 * simulated touches and its AutoPilot. The tests check when the sensor's sign pulses and that
 * tapping it saves the trip and navigates to the fuel scene. They also check that returning puts
 * the vehicle back at the stop, how the vehicle music fades, and the order of Rosie's animations
 * as the vehicle comes and goes. The constructor registers the scene builders and a sound log. The
 * saved trip is cleared there and again in Dispose, because a saved trip changes where the vehicle
 * starts.
 */
using System.Collections.Generic;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Physics;
using RoadTrip.PitStop;
using RoadTrip.Terrain;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class PitStopTests : EngineTest
    {
        private static readonly SceneReference Driving = new SceneReference { Guid = "driving" };
        private static readonly SceneReference Fuel = new SceneReference { Guid = "fuel" };
        /// <summary>
        /// Sensor and Rosie x positions on the flat trip; the car is placed at x 4.
        /// </summary>
        private const float SensorX = 12f;
        private const float RosieX = 24f;
        private readonly List<string> m_Sounds = new List<string>();

        public PitStopTests()
        {
            TripBuilder.ClearSavedTrip();
            StoryManager.Instance.Vehicle = VehicleType.Car;
            EngineLoop.RegisterScene(Driving.Guid, Build);
            EngineLoop.RegisterScene(Fuel.Guid, () => new GameObject("Fuel").AddComponent<Core.SceneController>());
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
        }

        public override void Dispose()
        {
            TripBuilder.ClearSavedTrip();
            base.Dispose();
        }

        /// <summary>
        /// The driving scene as far as the pit stop joins it: the scene and its following camera, the driver and the
        /// suitcase waiting off the road, a flat trip, the vehicle near its start, a pit stop's sensor and Rosie.
        /// </summary>
        private static void Build()
        {
            GameObject root = new GameObject("Driving");
            // The root stays inactive while the scene is assembled, so the components added to it
            // wake only at SetActive(true), once all of them are in place.
            root.SetActive(false);
            root.AddComponent<DrivingController>();
            Prefabs.Camera(root.transform).gameObject.AddComponent<CameraController>();
            Passenger<DriverController>(root.transform, "Driver", "VehicleIdle");
            Passenger<SuitcaseController>(root.transform, "Suitcase", "Idle");
            TripPrefabs.Builder(root.transform, 35);
            GameObject vehicles = Art.Child(root.transform, "Vehicles");
            vehicles.AddComponent<VehicleMultiplexer>();
            VehiclePrefab.Build(vehicles.transform, VehicleType.Car).transform.position = new Vector3(4f, 0f, 0f);
            PitStopPrefabs.Sensor(root.transform, new Vector2(SensorX, 0f), Fuel);
            PitStopPrefabs.Rosie(root.transform, new Vector2(RosieX, 0f));
            root.SetActive(true);
        }

        /// <summary>A driver or a suitcase with what it needs to take its seat; its own play is not what is tested here.</summary>
        private static void Passenger<T>(Transform root, string name, string animation) where T : MonoBehaviour
        {
            GameObject go = Art.Child(root, name);
            go.transform.position = new Vector3(-10f, 5f, 0f);
            // Kinematic, with its controller disabled, the passenger waits off the road at (-10,
            // 5); GetIn connects it to the vehicle.
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.AddComponent<RigidbodyDrag2D>();
            Art.Child(go.transform, "Scale");
            Art.Animators(Art.Child(go.transform, "Animations"), 1, animation);
            go.AddComponent<T>().enabled = false;
        }

        /// <summary>
        /// Navigates with fades and runs the loop until navigation is over, so the test continues
        /// inside the loaded scene.
        /// </summary>
        private static void Load(SceneReference scene)
        {
            SceneNavigator.Instance.NavigateToScene(scene, FadeTransition.Create(), FadeTransition.Create());
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
        }

        private static DrivingController Scene { get { return Object.FindObjectOfType<DrivingController>(); } }

        private static VehicleController Vehicle { get { return VehicleController.Current; } }

        private static PitStopSensor Sensor { get { return Object.FindObjectOfType<PitStopSensor>(); } }

        private static PitStopRosie Rosie { get { return Object.FindObjectOfType<PitStopRosie>(); } }

        private static bool Pulsing { get { return Sensor.TouchArea.enabled && Sensor.ScaleRoot.GetComponent<TalsaVio.PulseScaleBehaviour>().enabled; } }

        /// <summary>The driver and the suitcase take their seats, as they do when they land in the vehicle.</summary>
        private static void GetIn()
        {
            DrivingController scene = Scene;
            scene.Driver.ConnectToVehicle(scene.Vehicle);
            scene.Suitcase.ConnectToVehicle(scene.Vehicle);
        }

        /// <summary>A finger near the bottom of the screen, at a share of its width.</summary>
        private static void Touch(float across, UnityEngine.TouchPhase phase)
        {
            // Touch 1 sits 40 pixels up; the step that follows lets the scene read the new phase.
            EngineLoop.SetTouch(1, new Vector2(across * Screen.width, 40f), phase);
            EngineLoop.Step();
        }

        /// <summary>Gas toward the point until the vehicle is past it, then the brake until it stands, and the finger up.</summary>
        private static void DriveTo(float x)
        {
            // way is +1 for a point to the right and -1 to the left; Mathf.Sign gives +1 when
            // already there. Example: going from x 4 to 10, the gas touch at 0.9 of the width is
            // held until x passes 10. The brake touch at 0.1 is then held until the x velocity
            // drops under 0.01.
            float way = Mathf.Sign(x - Vehicle.transform.position.x);
            Touch(0.5f + 0.4f * way, UnityEngine.TouchPhase.Began);
            EngineLoop.RunUntil(() => (Vehicle.transform.position.x - x) * way > 0f);
            Touch(0.5f + 0.4f * way, UnityEngine.TouchPhase.Ended);
            Touch(0.5f - 0.4f * way, UnityEngine.TouchPhase.Began);
            EngineLoop.RunUntil(() => Vehicle.Rigidbody.velocity.x * way < 0.01f);
            Touch(0.5f - 0.4f * way, UnityEngine.TouchPhase.Ended);
        }

        /// <summary>Adds Rosie's animation to those shown if it is a new one; the count shown so far.</summary>
        private static int Record(List<string> shown)
        {
            string name = Rosie.AnimationMux.Animator.name;
            // A name is added only when it differs from the last one, so an animation held for
            // many frames counts once.
            if (shown.Count == 0 || shown[shown.Count - 1] != name) shown.Add(name);
            return shown.Count;
        }

        private static void Tap(Transform target)
        {
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(target.position));
        }

        [Fact]
        public void StoppedAtAPitStopItsSignPulsesATapSavesTheTripAndGoesOnAndComingBackPutsTheVehicleAtTheStop()
        {
            Load(Driving);
            GetIn();
            // 1.5 s lets the scene reach the Driving state.
            EngineLoop.Run(1.5f);
            Assert.Equal(DrivingState.Driving, Scene.State);
            Assert.False(Pulsing);

            // Stopping two units before the sensor at 12 makes it pulse half a second later, with
            // its sign scaled above one and the music still playing.
            DriveTo(SensorX - 2f);
            EngineLoop.Run(0.5f);
            Assert.True(Pulsing);
            Assert.True(Sensor.ScaleRoot.localScale.x > 1f);
            Assert.True(Vehicle.Music.IsPlaying);

            Tap(Sensor.ScaleRoot);
            Assert.True(TripBuilder.HasSavedTrip);
            // The saved return position is one unit past the sensor, (13, 0). The tap also resets
            // the sign's scale and plays the pit stop sound.
            Assert.Equal(new Vector2(SensorX + 1f, 0f), TripBuilder.SavedReturnPosition);
            Assert.Equal(DrivingState.StoppingAtPitstop, Scene.State);
            Assert.Same(Sensor, PitStopSensor.Active);
            Assert.Contains("Pit Stop", m_Sounds);
            Assert.Equal(Vector3.one, Sensor.ScaleRoot.localScale);
            EngineLoop.Run(1.1f);
            // Within 1.1 s the music is off; navigation then ends in the fuel scene with the
            // driving controller gone.
            Assert.False(Vehicle.Music.IsPlaying);
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
            Assert.Null(Scene);
            Assert.NotNull(Object.FindObjectOfType<Core.SceneController>());

            m_Sounds.Clear();
            Load(Driving);
            // Back in driving the vehicle starts at 13, and the driver and suitcase are seated
            // without GetIn. After 1.5 s the motor is in neutral and the vehicle has not moved.
            Assert.Equal(SensorX + 1f, Vehicle.transform.position.x, 2);
            Assert.Equal(DrivingState.Driving, Scene.State);
            Assert.Same(Vehicle, Scene.Driver.Vehicle);
            Assert.Same(Vehicle, Scene.Suitcase.Vehicle);
            EngineLoop.Run(1.5f);
            Assert.True(Vehicle.Motor.enabled);
            Assert.Equal(VehicleMotorState.Neutral, Vehicle.Motor.State);
            Assert.Equal(SensorX + 1f, Vehicle.transform.position.x, 2);
            Assert.Contains("Car Music", m_Sounds);
        }

        [Fact]
        public void RosieSleepsWhileTheVehicleIsAwayAndWakesAndWavesWhenItComesNear()
        {
            Load(Driving);
            GetIn();
            EngineLoop.Run(1.5f);
            var shown = new List<string>();
            Vehicle.GetComponent<AutoPilot>().DriveTo(new Vector3(RosieX, 0f, 0f));
            // Records Rosie's animation changes as the autopilot brings the car from 4 to her at
            // 24, until five have been seen, for at most eight seconds.
            EngineLoop.RunUntil(() => Record(shown) == 5, 8f);
            Assert.Equal(new[] { "Sleeping Loop", "Sleep to Wakeup", "Idle", "Idle to Excited", "Idle" }, shown);
        }

        [Fact]
        public void TheAutopilotTakesTheVehicleFromThePlayerDrivesItToThePointAndStopsThere()
        {
            Load(Driving);
            GetIn();
            EngineLoop.Run(1.5f);
            AutoPilot autoPilot = Vehicle.GetComponent<AutoPilot>();
            autoPilot.DriveTo(new Vector3(30f, 0f, 0f));
            // The autopilot takes touch control and finger dragging away from the vehicle.
            Assert.False(Vehicle.Motor.TouchEnabled);
            Assert.False(Vehicle.RigidbodyDrag.enabled);
            EngineLoop.Run(1f);
            Assert.True(Vehicle.Rigidbody.velocity.x > 3f);

            // It arrives within ten seconds, to within 0.2 of x 30 with the motor off, and is
            // still there a second later.
            Assert.True(EngineLoop.RunUntil(() => autoPilot.IsDriveToComplete, 10f));
            Assert.InRange(Vehicle.transform.position.x, 29.8f, 30.2f);
            Assert.Equal(VehicleMotorState.Off, Vehicle.Motor.State);
            EngineLoop.Run(1f);
            Assert.InRange(Vehicle.transform.position.x, 29.8f, 30.2f);
        }

        [Fact]
        public void TheMusicFadesInOnceTheDriveBeginsAndOutOverThreeSecondsOnArrival()
        {
            Load(Driving);
            VehicleMusic music = Vehicle.Music;
            EngineLoop.Run(1f);
            GetIn();
            // Music starts between 0.9 and 1.1 s after GetIn and begins quiet. It is at full
            // volume and looping 1.5 s later.
            EngineLoop.Run(0.9f);
            Assert.DoesNotContain("Car Music", m_Sounds);
            EngineLoop.Run(0.2f);
            Assert.Contains("Car Music", m_Sounds);
            Assert.InRange(music.AudioPlayer.Volume, 0f, 0.2f);
            EngineLoop.Run(1.5f);
            Assert.Equal(1f, music.AudioPlayer.Volume);
            Assert.True(music.AudioPlayer.Source.loop);

            // Setting the state directly starts the fade-out. Halfway through its three seconds
            // the volume is between 0.4 and 0.6, and by 3.1 s the music has stopped.
            Scene.State = DrivingState.StoppingAtDestination;
            EngineLoop.Run(1.5f);
            Assert.InRange(music.AudioPlayer.Volume, 0.4f, 0.6f);
            EngineLoop.Run(1.6f);
            Assert.False(music.IsPlaying);
        }

        [Fact]
        public void TheSensorIgnoresAVehicleRollingThroughItOrCarriedIntoItByAFingerUntilItIsLetGoAndStands()
        {
            Load(Driving);
            GetIn();
            EngineLoop.Run(1.5f);
            bool pulsed = false;
            // Gas is held until x passes 9 and then released. The motor goes neutral and the car
            // rolls on past 16 without a single pulse.
            Touch(0.9f, UnityEngine.TouchPhase.Began);
            EngineLoop.RunUntil(() => Vehicle.transform.position.x > SensorX - 3f);
            Touch(0.9f, UnityEngine.TouchPhase.Ended);
            Assert.Equal(VehicleMotorState.Neutral, Vehicle.Motor.State);
            EngineLoop.RunUntil(() => { pulsed |= Pulsing; return Vehicle.transform.position.x > SensorX + 4f; });
            Assert.False(pulsed);

            // From 18 a finger drags the body to (12, 1.2), above the sensor.
            DriveTo(SensorX + 6f);
            Vector3 from = Vehicle.Body.transform.position, to = new Vector3(SensorX, 1.2f, 0f);
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(from), UnityEngine.TouchPhase.Began);
            // Vector3.Lerp clamps its fraction, so steps 1 to 60 move the finger and steps 61 to
            // 300 hold it at the sensor. The vehicle is held there still and dragged, and the sign
            // never pulses.
            for (int i = 1; i <= 300; i++)
            {
                EngineLoop.Step();
                pulsed |= Pulsing;
                EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, i / 60f)), UnityEngine.TouchPhase.Moved);
            }
            Assert.True(Vehicle.RigidbodyDrag.IsDragging);
            Assert.InRange(Vehicle.transform.position.x, SensorX - 1f, SensorX + 1f);
            Assert.InRange(Vehicle.Rigidbody.velocity.magnitude, 0f, 0.5f);
            Assert.False(pulsed);

            // Let go, the vehicle rests in the sensor and the sign pulses within a second.
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(to), UnityEngine.TouchPhase.Ended);
            EngineLoop.Run(1f);
            Assert.True(Pulsing);
        }

        [Fact]
        public void TheSensorTheVehicleComesBackInStaysStillUntilTheVehicleHasLeftIt()
        {
            // A saved trip at 13 starts the vehicle inside the sensor. It stands in neutral, but
            // the sign does not pulse, and tapping it neither changes the state nor navigates.
            TripBuilder.SaveTrip(new Vector2(SensorX + 1f, 0f));
            Load(Driving);
            EngineLoop.Run(2f);
            Assert.Equal(VehicleMotorState.Neutral, Vehicle.Motor.State);
            Assert.False(Pulsing);
            Tap(Sensor.ScaleRoot);
            Assert.Equal(DrivingState.Driving, Scene.State);
            Assert.False(SceneNavigator.Instance.IsNavigating);

            // Leaving to 18 and coming back to 12 makes the sensor pulse again.
            DriveTo(SensorX + 6f);
            DriveTo(SensorX);
            EngineLoop.Run(0.5f);
            Assert.True(Pulsing);
        }

        [Fact]
        public void TheAutopilotBrakesAVehicleHeadingAwayFromThePointDrivesBackToItAndGivesTheVehicleBack()
        {
            Load(Driving);
            GetIn();
            EngineLoop.Run(1.5f);
            AutoPilot autoPilot = Vehicle.GetComponent<AutoPilot>();
            // A second of full gas from x 4 leaves the car heading right, away from the point at
            // 5.
            Vehicle.Motor.Gas(1f);
            EngineLoop.Run(1f);

            autoPilot.DriveTo(new Vector3(5f, 0f, 0f));
            EngineLoop.Step();
            // The motor is braking one step after DriveTo. The lowest x velocity falling below -1
            // shows the car then drove back left, and it stops within 0.2 of 5.
            Assert.Equal(VehicleMotorState.Brake, Vehicle.Motor.State);
            float slowest = 0f;
            Assert.True(EngineLoop.RunUntil(() => { slowest = Mathf.Min(slowest, Vehicle.Rigidbody.velocity.x); return autoPilot.IsDriveToComplete; }, 10f));
            Assert.True(slowest < -1f);
            Assert.InRange(Vehicle.transform.position.x, 4.8f, 5.2f);

            // Disable hands touch control and dragging back to the vehicle.
            autoPilot.Disable();
            Assert.True(Vehicle.Motor.TouchEnabled);
            Assert.True(Vehicle.RigidbodyDrag.enabled);
        }

        [Fact]
        public void RosieWavesAtMostEveryFiveSecondsLongWavesAfterAWhileIdleAndFallsAsleepOnceTheVehicleHasGone()
        {
            Load(Driving);
            // The car is placed one unit right of Rosie at 24, and recording starts at her first
            // Idle to Excited.
            Vehicle.SetPosition(new Vector2(RosieX + 1f, 0f));
            EngineLoop.RunUntil(() => Rosie.AnimationMux.Animator.name == "Idle to Excited");
            var shown = new List<string>();
            // Over nine seconds near her there is a single Wave and one more Idle to Excited.
            EngineLoop.RunUntil(() => { Record(shown); return false; }, 9f);
            Assert.Equal(new[] { "Idle to Excited", "Idle", "Wave", "Idle", "Idle to Excited", "Idle" }, shown);

            shown.Clear();
            // Ten units away from Rosie, within a second she goes from Idle through Sleep to
            // Wakeup to Sleeping Loop.
            Vehicle.SetPosition(new Vector2(RosieX - 10f, 0f));
            EngineLoop.RunUntil(() => { Record(shown); return false; }, 1f);
            Assert.Equal(new[] { "Idle", "Sleep to Wakeup", "Sleeping Loop" }, shown);
        }
    }
}
