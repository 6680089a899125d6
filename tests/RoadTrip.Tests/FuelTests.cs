/*
 * Drives the fuel pit stop through simulated touches and engine time and checks what the player
 * sees and hears. The lambda handed to the base class sets the story to Egypt and a car and then
 * builds the scene. The properties below search the live scene on every access, so each read
 * reflects the current frame. Two helpers turn the hose mesh into widths and end points, and the
 * assertions read the base class's m_Sounds list, its Road reference and its m_RoadsLoaded count.
 */
using System.Collections.Generic;
using System.Linq;
using RoadTrip.Core;
using RoadTrip.Example;
using RoadTrip.PitStop;
using RoadTrip.PitStop.Fuel;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class FuelTests : PitStopSceneTest
    {
        public FuelTests() : base("fuel", road =>
        {
            // The story's location and vehicle are set before FuelScene.Build runs, and the first
            // test checks that the built scene holds the Egypt backdrop, the car, the gas nozzle
            // and the gas sign.
            StoryManager.Instance.Location = LocationType.Egypt;
            StoryManager.Instance.Vehicle = VehicleType.Car;
            FuelScene.Build(road);
        })
        {
        }

        private static FuelSceneController Scene { get { return Object.FindObjectOfType<FuelSceneController>(); } }

        /// <summary>
        /// The multiplexer's active nozzle is read each time, so this follows whichever nozzle the
        /// multiplexer currently reports.
        /// </summary>
        private static FuelNozzle Nozzle { get { return Scene.GetComponentInChildren<FuelNozzleMultiplexer>().ActiveNozzle; } }

        private static Vector3 TankPosition { get { return FuelingVehicle.Current.FuelTankPosition; } }

        private static string Tank { get { return FuelingVehicle.Current.TankMux.Animator.name; } }

        private static string Readout
        {
            // Concatenates the text of each pump digit in order, so two digits showing 0 and 8
            // read as "08".
            get { return string.Concat(Object.FindObjectOfType<FuelPump>().DigitObjects.Select(digit => digit.GetComponent<TextMesh>().text)); }
        }

        /// <summary>
        /// The cast to Vector2 drops z, and a squared length under 0.0001 means the nozzle lies
        /// within 0.01 units of its rest point in x and y.
        /// </summary>
        private static bool NozzleIsAtPump { get { return ((Vector2)Nozzle.Transform.localPosition).sqrMagnitude < 0.0001f; } }

        private static FuelHose Hose { get { return Scene.GetComponentInChildren<FuelHose>(); } }

        /// <summary>The hose's width at each point along it, from the pump to the nozzle.</summary>
        private static float[] HoseWidths()
        {
            Vector3[] vertices = Hose.GetComponent<MeshFilter>().sharedMesh.vertices;
            // The mesh stores vertices in pairs, one on each side of the hose. Pair i gives the
            // width at point i, so 20 vertices give 10 widths, and the first width comes from
            // vertices 0 and 1.
            return Enumerable.Range(0, vertices.Length / 2).Select(i => (vertices[2 * i] - vertices[2 * i + 1]).magnitude).ToArray();
        }

        /// <summary>The world points where the hose starts and ends.</summary>
        private static Vector2[] HoseEnds()
        {
            Vector3[] vertices = Hose.GetComponent<MeshFilter>().sharedMesh.vertices;
            // Index of the first vertex of the final pair. With 20 vertices it is 18, so the far
            // end is the midpoint of vertices 18 and 19.
            int last = vertices.Length - 2;
            // Each end is the midpoint of a vertex pair, mapped to world space through the hose's
            // transform so that it can be compared with world positions.
            return new Vector2[] { Hose.transform.TransformPoint((vertices[0] + vertices[1]) / 2f), Hose.transform.TransformPoint((vertices[last] + vertices[last + 1]) / 2f) };
        }

        private static void AssertHoseRunsFromPumpToNozzle()
        {
            Vector2[] ends = HoseEnds();
            // The start must lie within 0.001 units of the pump's hose connection, and the end
            // within 0.001 units of the nozzle's attach point.
            Assert.True((ends[0] - (Vector2)Object.FindObjectOfType<FuelPump>().FuelHoseConnection.position).magnitude < 0.001f);
            Assert.True((ends[1] - (Vector2)Nozzle.HoseAttach.transform.position).magnitude < 0.001f);
        }

        private static void Tap(Vector3 world)
        {
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(world));
        }

        [Fact]
        public void TheStopShowsTheStorysVehicleWithTheNozzleAndSignForItsFuelBeforeTheBackdropOfItsPlaceAndPreloadsTheRoadAhead()
        {
            Assert.Same(FuelingVehicle.Current, Scene.VehicleMultiplexer.Vehicle);
            Assert.Equal(VehicleType.Car, FuelingVehicle.Current.Type);
            Assert.Equal(new[] { "Gas Nozzle" }, Scene.GetComponentsInChildren<FuelNozzle>().Select(n => n.name));
            Assert.Equal(new[] { "Gas" }, Scene.GetComponentsInChildren<FuelTypeSelector>().Select(s => s.name));
            Assert.Equal(new[] { "Egypt" }, Scene.GetComponentsInChildren<LocationTypeSelector>().Select(s => s.name));
            Assert.True(SceneNavigator.Instance.IsPreloaded(Road));
            // The road ahead is preloaded but has not been loaded yet.
            Assert.Equal(0, m_RoadsLoaded);
        }

        [Fact]
        public void DraggingTheNozzleToTheTankFillsItAtThePumpsRateThenATapHangsTheNozzleBackAndTheTankCloses()
        {
            Vector3 rest = Nozzle.Position;
            // Program.Drag moves the finger from the nozzle's rest point to the tank. By the time
            // it returns, only the pick-up sound has played and the tank animator is in its open
            // state.
            Program.Drag(rest, TankPosition);
            Assert.Equal(new[] { "PickUp" }, m_Sounds);
            Assert.Equal("Open", Tank);

            Assert.True(EngineLoop.RunUntil(() => m_Sounds.Contains("InsertNozzle"), 3f));
            Assert.Equal(new[] { "PickUp", "InsertNozzle", "Pumping Loop" }, m_Sounds);
            EngineLoop.Run(1f);
            // One second after insertion, the pump readout shows 08.
            Assert.Equal("08", Readout);
            // While fuel flows, the widest point of the hose is more than 1.4 times its narrowest
            // point.
            Assert.True(HoseWidths().Max() > HoseWidths().Min() * 1.4f);

            Assert.True(EngineLoop.RunUntil(() => m_Sounds.Contains("TankFull"), 2f));
            Assert.Equal("20", Readout);
            Assert.False(Nozzle.GetComponent<AudioSource>().isPlaying);
            // One more step is needed after the tank-full sound before the hose has settled back
            // to an even width, which is then checked to 4 decimal places.
            EngineLoop.Step();
            Assert.Equal(HoseWidths().Min(), HoseWidths().Max(), 4);

            // A tap on the nozzle once the tank is full closes the tank and sends the nozzle home.
            // The readout keeps its final 20.
            Tap(Nozzle.Position);
            Assert.Equal("Tank Close", m_Sounds.Last());
            Assert.Equal("Close", Tank);
            Assert.True(EngineLoop.RunUntil(() => NozzleIsAtPump, 3f));
            Assert.Equal("20", Readout);
        }

        [Fact]
        public void WithAFullTankTheStopGoesOnWhenTheNozzleHasHungAtThePumpForItsWait()
        {
            Tap(Nozzle.Position);
            // The first tap puts the nozzle in the tank. The nozzle is then run until it reports
            // full, and one extra step is taken before a second tap hangs it back up.
            Assert.True(EngineLoop.RunUntil(() => Nozzle.IsFuelFull));
            EngineLoop.Step();
            Tap(Nozzle.Position);
            Assert.True(EngineLoop.RunUntil(() => NozzleIsAtPump, 3f));

            // Running to 0.1 s short of the full-tank wait and then 0.2 s further brackets the
            // deadline from both sides.
            EngineLoop.Run(Scene.FullTankAutoExitTime - 0.1f);
            Assert.False(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.2f);
            Assert.True(SceneNavigator.Instance.IsNavigating);
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            Assert.Equal(1, m_RoadsLoaded);
        }

        [Fact]
        public void TheExitButtonBouncesAndGoesOnAtOnce()
        {
            PitStopExitButton exit = Scene.GetComponentInChildren<PitStopExitButton>();
            EngineLoop.Run(1f);
            // One second is run first so that the exit button is ready, and the list is cleared so
            // that only sounds from the tap are checked.
            m_Sounds.Clear();

            Tap(exit.transform.position);
            Assert.Equal(new[] { "Tap" }, m_Sounds);
            Assert.True(exit.Bounce.enabled);
            Assert.False(exit.TouchArea.enabled);
            Assert.True(EngineLoop.RunUntil(() => SceneNavigator.Instance.IsNavigating, 0.2f));
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            Assert.Equal(1, m_RoadsLoaded);
        }

        [Theory]
        [InlineData("nozzle", true)]
        [InlineData("tank", true)]
        [InlineData("beside", false)]
        public void ATapOnTheNozzleOrTheTankPutsTheNozzleInAndATapBesideItLeavesItAtThePump(string where, bool fuels)
        {
            // The "beside" case taps the world point (0, 3, 0), which matches neither the nozzle
            // nor the tank.
            Vector3 position = where == "nozzle" ? Nozzle.Position : where == "tank" ? TankPosition : new Vector3(0f, 3f, 0f);
            Tap(position);
            // A tap on the nozzle or beside it plays the pick-up sound. A tap on the tank fuels
            // without playing it.
            Assert.Equal(where != "tank", m_Sounds.Contains("PickUp"));

            Assert.Equal(fuels, EngineLoop.RunUntil(() => m_Sounds.Contains("InsertNozzle"), 3f));
            Assert.Equal(!fuels, NozzleIsAtPump);
        }

        [Theory]
        [InlineData(6, true)]
        [InlineData(2, false)]
        public void TouchingTheTankWhileFuellingStopsItAndWithEnoughFuelTheStopGoesOnAfterTheLongerWait(int stopAt, bool goesOn)
        {
            Tap(TankPosition);
            // D2 pads the stop value to two digits, so 6 waits for "06" and 2 waits for "02" on
            // the readout.
            Assert.True(EngineLoop.RunUntil(() => Readout == stopAt.ToString("D2"), 5f));
            // A second tap on the tank during fuelling stops the pump short of full. The tank-full
            // sound is never played, and the pump audio is silent.
            Tap(TankPosition);
            Assert.DoesNotContain("TankFull", m_Sounds);
            Assert.False(Nozzle.GetComponent<AudioSource>().isPlaying);
            Assert.True(EngineLoop.RunUntil(() => NozzleIsAtPump, 3f));

            EngineLoop.Run(Scene.AutoExitTime - 0.1f);
            Assert.False(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.2f);
            // Only the larger stop value leads to navigation once the non-full wait has passed.
            Assert.Equal(goesOn, SceneNavigator.Instance.IsNavigating);
        }

        [Fact]
        public void TheHoseHangsFromThePumpToTheNozzleAsTheNozzleMovesAndWhilePumpingSwellsRunDownItToTheNozzle()
        {
            AssertHoseRunsFromPumpToNozzle();
            // At rest the hose is 0.15 units wide at its widest point.
            Assert.Equal(0.15f, HoseWidths().Max(), 4);

            // The touch is set up by hand, with a Began frame and then a held Moved phase, so the
            // nozzle stays in the finger while the hose is checked mid-drag.
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(Nozzle.Position), UnityEngine.TouchPhase.Began);
            EngineLoop.Step();
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(new Vector3(2f, 3f, 0f)), UnityEngine.TouchPhase.Moved);
            EngineLoop.Run(0.5f);
            AssertHoseRunsFromPumpToNozzle();
            Assert.True(Nozzle.Position.y > 2f);

            Hose.StartPumping();
            EngineLoop.Step();
            // Widths run from the pump to the nozzle. The last index wider than 0.151 marks how
            // far the swell has travelled, and after 0.1 s that index must lie closer to the
            // nozzle.
            int front = System.Array.FindLastIndex(HoseWidths(), width => width > 0.151f);
            EngineLoop.Run(0.1f);
            Assert.True(System.Array.FindLastIndex(HoseWidths(), width => width > 0.151f) > front);
            Hose.StopPumping();
            EngineLoop.Step();
            // One step after pumping stops, the hose is back to its resting width of 0.15.
            Assert.Equal(0.15f, HoseWidths().Max(), 4);
        }
    }
}
