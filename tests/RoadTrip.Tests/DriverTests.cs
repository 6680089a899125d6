/*
 * Checks how Jinja and the suitcase behave around the vehicle in the driving scene. The
 * constructor builds the scene and runs one second so both have landed on the road. Tests then
 * tap, drag or press touches and step EngineLoop, asserting on the driver's and suitcase's states,
 * animator names, positions and sounds. The driver, suitcase and vehicle are read from the scene
 * on every access, so a vehicle the scene swaps in is the one seen. The GetIn and Press helpers
 * wrap the boarding and gas or brake input that several tests share.
 */
using System.Collections.Generic;
using MelvoRo;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Terrain;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class DriverTests : EngineTest
    {
        /// <summary>
        /// Clip names of every sound started, in order. One test clears it so that it can check an
        /// exact list.
        /// </summary>
        private readonly List<string> m_Sounds = new List<string>();
        private readonly DrivingController m_Scene;

        /// <summary>The driving scene, with Jinja and the suitcase landed on the road in front of the vehicle.</summary>
        public DriverTests()
        {
            TripBuilder.ClearSavedTrip();
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
            DrivingScene.Build();
            m_Scene = Object.FindObjectOfType<DrivingController>();
            EngineLoop.Run(1f);
        }

        /// <summary>
        /// Read from the scene on every access, so after the vehicle swap in the Truck test these
        /// give the new vehicle.
        /// </summary>
        private DriverController Driver { get { return m_Scene.Driver; } }

        private SuitcaseController Suitcase { get { return m_Scene.Suitcase; } }

        private VehicleController Vehicle { get { return m_Scene.Vehicle; } }

        /// <summary>
        /// The centre of the current animation's bounds, which is the point tapped or dragged from.
        /// </summary>
        private static Vector3 Center(MeshAnimatorMultiplexer mux) { return mux.Animator.Bounds.center; }

        private static void Tap(MeshAnimatorMultiplexer mux) { EngineLoop.Tap(Camera.main.WorldToScreenPoint(Center(mux))); }

        /// <summary>Taps Jinja, unless she is seated, and the suitcase in and runs until the motor has turned on.</summary>
        private void GetIn()
        {
            // Jinja is tapped only if she is not already seated, so GetIn also works after she has
            // boarded.
            if (!Driver.Vehicle)
            {
                Tap(Driver.Mux);
                EngineLoop.RunUntil(() => Driver.Vehicle);
            }
            Tap(Suitcase.Mux);
            EngineLoop.RunUntil(() => Suitcase.Vehicle);
            // These waits have no timeout given. The motor reaching Neutral marks the end of
            // boarding.
            EngineLoop.RunUntil(() => Vehicle.Motor.State == VehicleMotorState.Neutral);
        }

        private static void Press(float across, UnityEngine.TouchPhase phase)
        {
            // Touch id 1 at a fraction of the screen width, 40 px up: 0.9 is the gas and 0.1 the
            // brake. The step lets the phase be seen.
            EngineLoop.SetTouch(1, new Vector2(across * Screen.width, 40f), phase);
            EngineLoop.Step();
        }

        [Fact]
        public void ATapThrowsJinjaIntoHerSeatTheSuitcaseDroppedOverTheVehicleShrinksIntoTheTrunkAndOnlyThenTheVehicleDrives()
        {
            var connected = new List<string>();
            Driver.OnConnectedToVehicle += driver => connected.Add(driver.name);
            Suitcase.OnConnectedToVehicle += suitcase => connected.Add(suitcase.name);

            Tap(Driver.Mux);
            // The tap sets VehicleDrop in the same frame, before any step.
            Assert.Equal(DriverState.VehicleDrop, Driver.State);
            Assert.True(EngineLoop.RunUntil(() => Driver.Vehicle, 2f));
            EngineLoop.Step();
            Assert.Same(Vehicle, Driver.Vehicle);
            Assert.Equal(DriverState.VehicleIdle, Driver.State);
            Assert.True(Driver.Rigidbody.isKinematic);
            // Compared to one decimal place, so she is seated within about 0.05 of the driver
            // anchor.
            Assert.Equal(0f, (Vehicle.DriverAnchor.transform.position - Driver.transform.position).magnitude, 1);
            Assert.Equal(new[] { "Driver" }, connected);
            // Both Pick Up and Drop are among the sounds heard.
            Assert.Subset(new HashSet<string>(m_Sounds), new HashSet<string> { "Pick Up", "Drop" });
            Assert.Equal(DrivingState.GettingIn, m_Scene.State);
            // With only Jinja aboard, the scene is still boarding and the motor stays disabled.
            Assert.False(Vehicle.Motor.enabled);

            // The suitcase is dropped 1.5 above the trunk and falls into it.
            DrivingScene.Drag(Center(Suitcase.Mux), Vehicle.Trunk.transform.position + Vector3.up * 1.5f);
            Assert.Equal(SuitcaseState.VehicleDrop, Suitcase.State);
            Assert.True(EngineLoop.RunUntil(() => Suitcase.Vehicle, 2f));
            Assert.Contains("In Trunk", m_Sounds);
            Assert.Equal(new[] { "Driver", "Suitcase" }, connected);
            Assert.Equal(DrivingState.Driving, m_Scene.State);
            Assert.True(Vehicle.Motor.enabled);
            EngineLoop.Run(1.5f);
            // After 1.5 s the suitcase has shrunk to a scale of zero.
            Assert.Equal(Vector3.zero, Suitcase.ScaleTransform.localScale);
            Assert.Contains("Car Music", m_Sounds);

            float start = Vehicle.transform.position.x;
            DrivingScene.Hold(0.9f, 1f);
            // Holding the gas for 1 s moves the vehicle more than 2 units to the right.
            Assert.True(Vehicle.transform.position.x > start + 2f);
        }

        [Fact]
        public void AVehicleSwappedOutBeforeBoardingTakesNoOneAboardAndItsMotorStaysOff()
        {
            VehicleController car = Vehicle;
            // Setting the vehicle type before boarding makes the scene bring in a truck. The first
            // car keeps no driver and its motor stays disabled.
            Core.StoryManager.Instance.Vehicle = VehicleType.Truck;
            GetIn();
            Assert.Equal(VehicleType.Truck, Driver.Vehicle.Type);
            Assert.Null(car.Driver);
            Assert.False(car.Motor.enabled);
        }

        [Fact]
        public void SeatedJinjaLeansAndGoesFastWithTheGasHaltsWithTheBrakeAndJumpsWhenTheWheelsLeaveTheRoad()
        {
            GetIn();
            Transform anchor = Vehicle.DriverAnchor.transform;

            Press(0.9f, UnityEngine.TouchPhase.Began);
            Assert.True(EngineLoop.RunUntil(() => Driver.Mux.Animator.name == "VehicleFastLoop", 2f));
            Assert.Equal(DriverState.VehicleAccel, Driver.State);
            Assert.InRange(Driver.VehicleThetaCurrent, 5f, Driver.VehicleThetaMax);
            // Vector2.Angle gets the two up vectors with z dropped, so the lean is measured in the
            // x-y plane and matches VehicleThetaCurrent to one decimal.
            Assert.Equal(Driver.VehicleThetaCurrent, Vector2.Angle(anchor.up, Driver.transform.up), 1);
            // A smaller up.x than the anchor's means she leans back, toward -x.
            Assert.True(Driver.transform.up.x < anchor.up.x);
            Press(0.9f, UnityEngine.TouchPhase.Ended);

            Press(0.1f, UnityEngine.TouchPhase.Began);
            // Two frames are enough for the brake to turn acceleration into deceleration.
            EngineLoop.Step(2);
            Assert.Equal(DriverState.VehicleDecel, Driver.State);
            Assert.Equal("VehicleHaltIn", Driver.Mux.Animator.name);
            Assert.True(EngineLoop.RunUntil(() => Driver.State == DriverState.VehicleIdle, 2f));
            Press(0.1f, UnityEngine.TouchPhase.Ended);
            Assert.Equal("VehicleHaltOut", Driver.Mux.Animator.name);
            Assert.True(EngineLoop.RunUntil(() => Driver.Mux.Animator.name == "VehicleIdle", 1f));

            // Lifting the vehicle 2 units takes its wheels off the road, and within 0.5 s she
            // jumps.
            Vehicle.transform.position += Vector3.up * 2f;
            EngineLoop.Run(0.5f);
            Assert.Equal(DriverState.VehicleJump, Driver.State);
            Assert.StartsWith("VehicleJump", Driver.Mux.Animator.name);
        }

        [Fact]
        public void DroppedAwayFromTheVehicleJinjaFallsToTheGroundAndStandsAgainAndDroppedOverItSheIsSeated()
        {
            Vector3 start = Center(Driver.Mux);
            // She is dropped 1.5 right of and 1 above where she stood, away from the vehicle.
            DrivingScene.Drag(start, start + new Vector3(1.5f, 1f, 0f));
            Assert.Equal(DriverState.StandDrop, Driver.State);
            // The sounds are cleared so that only the landing sound is checked.
            m_Sounds.Clear();
            Assert.True(EngineLoop.RunUntil(() => Driver.IsCollidingWithRoad, 1f));
            Assert.Equal(new[] { "Drop Ground" }, m_Sounds);
            // 0.6 s after landing she is standing idle again.
            EngineLoop.Run(0.6f);
            Assert.Equal(DriverState.StandIdle, Driver.State);
            Assert.Null(Driver.Vehicle);

            DrivingScene.Drag(Center(Driver.Mux), Vehicle.DriverAnchor.transform.position + Vector3.up);
            Assert.Equal(DriverState.VehicleDrop, Driver.State);
            Assert.True(EngineLoop.RunUntil(() => Driver.Vehicle, 2f));
        }

        [Fact]
        public void StandingOutOfTheCamerasViewJinjaAndTheSuitcaseAreThrownBackIntoIt()
        {
            // 12 units to the right of the camera puts both of them out of view.
            float right = Camera.main.transform.position.x + 12f;
            Driver.transform.position = new Vector3(right, 3f, 0f);
            Suitcase.transform.position = new Vector3(right, 3f, 0f);
            Assert.True(Driver.State.IsStanding() && Suitcase.State.IsStanding());

            EngineLoop.Run(3f);
            Assert.True(Driver.Mux.Animator.IsVisible);
            Assert.True(Suitcase.Mux.Animator.IsVisible);
            Assert.Contains("Jinja Lands", m_Sounds);
        }

        [Fact]
        public void IdleOnFootForThreeSecondsJinjaChecksHerWatchOrWavesAndOnceSheIsAboardTheSuitcaseLeftOnTheRoadPulsesAfterASecond()
        {
            // With the constructor's 1 s, 2.9 s have passed with her still idle. At 3.1 s she has
            // timed out.
            EngineLoop.Run(1.9f);
            Assert.Equal(DriverState.StandIdle, Driver.State);
            EngineLoop.Run(0.2f);
            Assert.Equal(DriverState.StandTimeout, Driver.State);
            Assert.Contains(Driver.Mux.Animator.name, new[] { "StandCheckWatch", "StandWave" });
            // The timeout animation is over within 0.6 s.
            EngineLoop.Run(0.6f);
            Assert.Equal(DriverState.StandIdle, Driver.State);

            Assert.False(Suitcase.Pulse.enabled);
            Tap(Driver.Mux);
            EngineLoop.RunUntil(() => Driver.Vehicle);
            // 0.9 s after Jinja is seated the suitcase is not pulsing, and by 1.1 s it is.
            EngineLoop.Run(0.9f);
            Assert.False(Suitcase.Pulse.enabled);
            EngineLoop.Run(0.2f);
            Assert.True(Suitcase.Pulse.enabled);
        }

        [Fact]
        public void SeatedIdleForFiveSecondsJinjaGetsBoredUntilTheVehicleMoves()
        {
            // The bored animation pool is narrowed to a single animator, so the timeout always
            // picks VehicleBoredLoop.
            Driver.VehicleTimeoutAnimatorPool.AllAnimators = new List<MeshAnimator> { Driver.Mux.GetAnimator("VehicleBoredLoop") };
            Tap(Driver.Mux);
            EngineLoop.RunUntil(() => Driver.Mux.Animator.name == "VehicleIdle");

            // She stays idle at 4.9 s in her seat and has timed out by 5.1 s, starting with the
            // VehicleBoredIn intro.
            EngineLoop.Run(4.9f);
            Assert.Equal(DriverState.VehicleIdle, Driver.State);
            EngineLoop.Run(0.2f);
            Assert.Equal(DriverState.VehicleTimeout, Driver.State);
            Assert.Equal("VehicleBoredIn", Driver.Mux.Animator.name);
            EngineLoop.Run(3f);
            Assert.Equal(DriverState.VehicleTimeout, Driver.State);
            Assert.Equal("VehicleBoredLoop", Driver.Mux.Animator.name);

            // Nudging the vehicle up 0.5 counts as movement. Within 0.5 s she leaves the timeout
            // and plays VehicleBoredOut.
            Vehicle.transform.position += Vector3.up * 0.5f;
            Assert.True(EngineLoop.RunUntil(() => Driver.State != DriverState.VehicleTimeout, 0.5f));
            Assert.Equal(DriverState.VehicleIdle, Driver.State);
            Assert.Equal("VehicleBoredOut", Driver.Mux.Animator.name);
        }
    }
}
