/*
 * Tests the garage, where a door opens over a row of parked vehicles, the player scrolls the row
 * and picks one with the continue button, and the game then moves on to the packing scene. Each
 * test begins with the garage fully navigated to and the door still closed. Sounds are recorded
 * only for the door and the button, and the packing scene's builder logs the loading state at the
 * moment it runs. A separate class checks the door controller on its own, positioned by a mask
 * mesh.
 */
using System.Collections.Generic;
using System.Linq;
using PelneTra;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Garage;
using RoadTrip.Jinja;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class GarageTests : EngineTest
    {
        /// <summary>
        /// The garage is built with this reference as its next scene. The registered builder for
        /// this guid runs when the packing scene is actually loaded.
        /// </summary>
        private static readonly SceneReference Packing = new SceneReference { Guid = "packing" };
        /// <summary>
        /// Only these clip names go into m_Sounds, so horns and engine sounds are left out. The
        /// vehicle test keeps its own list for those.
        /// </summary>
        private static readonly string[] DoorAndButtonSounds = { "Open", "Close", "Tap" };
        private readonly List<string> m_Sounds = new List<string>();
        private readonly List<string> m_PackingLoads = new List<string>();

        public GarageTests()
        {
            EngineLoop.RegisterScene("garage", () => GarageScene.Build(Packing));
            EngineLoop.RegisterScene(Packing.Guid, () =>
            {
                LoadingIndicator indicator = Object.FindObjectOfType<LoadingIndicator>();
                // Records whether a loading indicator exists and whether touch dispatch is enabled
                // at the moment packing loads. This lets a test check the state during the
                // transition rather than afterwards.
                m_PackingLoads.Add((indicator ? indicator.name : "no indicator") + ", dispatch " + (TouchDispatcher.Instance.enabled ? "on" : "off"));
                // Packing gets a plain core scene controller as its content.
                new GameObject("Packing").AddComponent<Core.SceneController>();
            });
            EngineLoop.SoundStarted += source => { if (DoorAndButtonSounds.Contains(source.clip.name)) m_Sounds.Add(source.clip.name); };
            SceneNavigator.Instance.NavigateToScene(new SceneReference { Guid = "garage" }, FadeTransition.Create(), FadeTransition.Create());
            // Navigation runs to completion here, so every test starts in a loaded garage.
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
        }

        private static Garage.SceneController Garage { get { return Object.FindObjectOfType<Garage.SceneController>(); } }

        private static DoorController Door { get { return Garage.DoorController; } }

        private static float RowPosition { get { return Garage.ScrollArea.transform.position.x; } }

        private static VehicleController Vehicle(VehicleType type)
        {
            // Passing true includes inactive vehicles. Single throws unless exactly one vehicle
            // has the given type.
            return Garage.ScrollArea.GetComponentsInChildren<VehicleController>(true).Single(v => v.Type == type);
        }

        private static void Tap(Vector3 world)
        {
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(world));
        }

        private static void OpenDoor()
        {
            Assert.True(EngineLoop.RunUntil(() => Door.State == DoorState.Open, 3f));
        }

        [Fact]
        public void TheGarageOpensItsDoorOverTimeThenShowsTheContinueButtonAndTakesScrollingWhileJinjaComesInAndTheNextSceneLoads()
        {
            Assert.Equal(7.5f, Camera.main.orthographicSize, 4);
            Assert.Equal(2.5f, Camera.main.transform.position.y, 4);
            Assert.Equal(DoorState.Closed, Door.State);
            Assert.Equal(Door.ClosedPosition, Door.transform.position);
            Assert.Equal(JinjaState.In, Garage.JinjaController.State);
            Assert.True(SceneNavigator.Instance.IsPreloaded(Packing));
            Assert.False(Garage.ContinueButton.TouchArea.enabled);
            Assert.Equal(Vector3.zero, Garage.ContinueButton.transform.localScale);

            // The door stays closed and silent for 0.9 s, then starts opening within the next 0.2
            // s with its Open sound.
            EngineLoop.Run(0.9f);
            Assert.Equal(DoorState.Closed, Door.State);
            Assert.Empty(m_Sounds);
            Assert.True(EngineLoop.RunUntil(() => Door.State == DoorState.Opening, 0.2f));
            Assert.Equal(new[] { "Open" }, m_Sounds);
            EngineLoop.Run(0.75f);
            // Partway through opening, the door sits at least 0.1 units away from both end
            // positions, and scrolling is still off.
            Assert.InRange(Door.transform.position.y, Door.ClosedPosition.y + 0.1f, Door.OpenPosition.y - 0.1f);
            Assert.False(Garage.ScrollArea.TouchEnabled);

            Assert.True(EngineLoop.RunUntil(() => Door.State == DoorState.Open, 0.8f));
            Assert.Equal(Door.OpenPosition, Door.transform.position);
            Assert.True(Garage.ContinueButton.TouchArea.enabled);
            Assert.True(Garage.ContinueButton.Bounce.enabled);
            Assert.True(Garage.ScrollArea.TouchEnabled);
            // Although packing is preloaded, its builder has not run yet.
            Assert.Empty(m_PackingLoads);
        }

        [Fact]
        public void TappingContinuePicksTheCentreVehicleClosesTheDoorWithABounceAndGoesOnWithTheLoadingIndicator()
        {
            OpenDoor();
            Audio.SceneAudio music = Garage.GetComponentInChildren<Audio.SceneAudio>();
            JinjaController jinja = Garage.JinjaController;
            m_Sounds.Clear();

            Tap(Garage.ContinueButton.transform.position);
            Assert.Equal(VehicleType.Car, StoryManager.Instance.Vehicle);
            Assert.Same(Vehicle(VehicleType.Car), Garage.SelectedVehicle);
            // The tap turns touch dispatch off and makes Jinja happy straight away. The door then
            // begins to close within 0.6 s.
            Assert.False(TouchDispatcher.Instance.enabled);
            Assert.Equal(JinjaState.Happy, jinja.State);
            Assert.Equal(new[] { "Tap" }, m_Sounds);

            Assert.True(EngineLoop.RunUntil(() => Door.State == DoorState.Closing, 0.6f));
            Assert.Equal(new[] { "Tap", "Close" }, m_Sounds);
            var heights = new List<float>();
            // Door heights are sampled every step until the door reports Closed.
            Assert.True(EngineLoop.RunUntil(() => { heights.Add(Door.transform.position.y); return Door.State == DoorState.Closed; }, 2f));
            // The first sample within 0.1 units of the closed height marks the first touch-down. A
            // later sample at least 1 unit higher shows that the door bounced.
            int shut = heights.FindIndex(y => y < Door.ClosedPosition.y + 0.1f);
            Assert.InRange(heights.Skip(shut).Max(), Door.ClosedPosition.y + 1f, Door.OpenPosition.y);
            Assert.Equal(Door.ClosedPosition, Door.transform.position);
            Assert.Equal(JinjaState.Out, jinja.State);

            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            // When packing loads, the cloned loading indicator is present and dispatch is back on.
            // By the end of navigation the indicator is gone and the music player has been
            // released.
            Assert.Equal(new[] { "Loading Indicator(Clone), dispatch on" }, m_PackingLoads);
            Assert.False(music.AudioPlayer);
            Assert.Null(Object.FindObjectOfType<LoadingIndicator>());
        }

        [Fact]
        public void TheRowScrollsOnlyOnceTheDoorIsOpenStopsAtItsEndsAndSettlesWithTheNearestVehicleAtTheCentreForContinueToPick()
        {
            Vector3 centre = Vehicle(VehicleType.Car).transform.position;
            // The door is still closed, so this drag leaves the row at 0.
            Program.Drag(centre, centre + Vector3.left * 5f);
            Assert.Equal(0f, RowPosition);

            OpenDoor();
            Program.Drag(centre, centre + Vector3.right * 3f);
            // Dragging right from the start position is stopped at the row's first end, 0.
            Assert.Equal(0f, RowPosition, 4);
            Program.Drag(centre, centre + Vector3.left * 5f);
            // A drag 5 units left moves the row to exactly -5. After 0.5 s it settles one spacing
            // left, with the truck at the centre.
            Assert.Equal(-5f, RowPosition, 3);
            EngineLoop.Run(0.5f);
            Assert.Equal(-GarageScene.Spacing, RowPosition, 4);
            Assert.Same(Vehicle(VehicleType.Truck), Garage.ScrollArea.CurrentVehicle);
            // A 30-unit drag overshoots, and the row stops at its far end, two spacings left,
            // where the bike sits. Continue then picks the bike.
            Program.Drag(centre, centre + Vector3.left * 30f);
            Assert.Equal(-2f * GarageScene.Spacing, RowPosition, 4);

            Tap(Garage.ContinueButton.transform.position);
            Assert.Equal(VehicleType.Bike, StoryManager.Instance.Vehicle);
        }

        [Fact]
        public void AFingerLiftedOffTheContinueButtonPicksNothing()
        {
            OpenDoor();
            Vector3 button = Garage.ContinueButton.transform.position;
            // The finger lands on the button but lifts 3 units away. No tap sound plays, no
            // vehicle is picked, and the button and dispatcher stay enabled.
            Program.Drag(button, button + Vector3.left * 3f);

            Assert.DoesNotContain("Tap", m_Sounds);
            Assert.Equal(VehicleType.None, StoryManager.Instance.Vehicle);
            Assert.True(Garage.ContinueButton.TouchArea.enabled);
            Assert.True(TouchDispatcher.Instance.enabled);
        }

        [Fact]
        public void TheParkedVehiclesStandStillWithTheirDrivingPartsOffAndHonkWhenTapped()
        {
            VehicleController car = Vehicle(VehicleType.Car);
            Vector3 parked = car.transform.position;
            var sounds = new List<string>();
            EngineLoop.SoundStarted += source => sounds.Add(source.clip.name);
            EngineLoop.Run(2f);

            Assert.Equal(parked, car.transform.position);
            Assert.All(Garage.ScrollArea.GetComponentsInChildren<VehicleController>(true), vehicle =>
                Assert.False(vehicle.enabled || vehicle.Motor.enabled || vehicle.RigidbodyDrag.enabled || vehicle.Wheels.Any(wheel => wheel.enabled)));
            Assert.DoesNotContain("EngineStart", sounds);

            OpenDoor();
            // Tapping the car's body after the door opens makes the horn the latest sound.
            Tap(car.Body.transform.position);
            Assert.Equal("Horn", sounds.Last());
        }
    }

    public class GarageDoorTests : EngineTest
    {
        private readonly List<string> m_Sounds = new List<string>();
        private readonly DoorController m_Door;

        public GarageDoorTests()
        {
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
            GameObject mask = new GameObject("GarageMask");
            // The mask mesh spans x from -2 to 2 and y from 0 to 4. The door's asserted closed and
            // open positions match its bottom and top at x 0.
            mask.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-2f, 0f, 0f), new Vector3(2f, 4f, 0f) } };
            mask.AddComponent<MeshRenderer>();
            // Make adds the Open and Close sounds before the door's Awake runs, and one step is
            // taken before each test starts.
            m_Door = Make<DoorController>("Door", door => Art.Sounds(door.gameObject, "Open", "Close"));
            EngineLoop.Step();
        }

        [Fact]
        public void TheDoorIgnoresBeingSentWhereItIsOrIsGoingAndAMoveTheOtherWayStopsTheFirst()
        {
            Assert.Equal(new Vector3(0f, 0f, 0f), m_Door.ClosedPosition);
            Assert.Equal(new Vector3(0f, 4f, 0f), m_Door.OpenPosition);
            // Asking a closed door to close changes nothing and plays no sound.
            m_Door.Close(true, 0f);
            EngineLoop.Step();
            Assert.Equal(DoorState.Closed, m_Door.State);
            Assert.Empty(m_Sounds);

            m_Door.Open(true, 0f);
            EngineLoop.Run(1f);
            // One second into opening, the door is still Opening. A repeated Open is ignored, and
            // the Close call passing false reverses it.
            m_Door.Open(true, 0f);
            Assert.Equal(DoorState.Opening, m_Door.State);
            m_Door.Close(false, 0f);
            EngineLoop.Run(1f);
            Assert.Equal(DoorState.Closed, m_Door.State);
            Assert.Equal(m_Door.ClosedPosition, m_Door.transform.position);
            // Only the first Open played a sound. The reversing Close, called with false, added
            // none.
            Assert.Equal(new[] { "Open" }, m_Sounds);
        }
    }
}
