/*
 * Checks touch areas, which map screen touches through a camera onto their bounds and report down,
 * up, enter, exit or cancelled to observers on the same object. Areas are tried by priority, and a
 * higher one keeps the touch unless it passes touches through or is disabled. A held touch stays
 * with its area after leaving it. The tests build one-unit quads on y = 0 and drive fingers
 * through EngineLoop, logging what the observers hear.
 */
using System.Collections.Generic;
using PelneTra;
using UnityEngine;
using Xunit;
using TouchPhase = UnityEngine.TouchPhase;

namespace RoadTrip.Tests
{
    public class TouchAreaTests : EngineTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with an empty log.
        /// </summary>
        private readonly List<string> m_Log = new List<string>();

        private class Listener : MonoBehaviour, ITouchAreaObserver
        {
            public List<string> Log;

            public void OnTouchDown(TouchArea touchArea, PelneTra.Touch touch) { Log.Add(touchArea.name + " heard down"); }
            public void OnTouchUp(TouchArea touchArea, PelneTra.Touch touch) { Log.Add(touchArea.name + " heard up"); }
            public void OnTouchEnter(TouchArea touchArea, PelneTra.Touch touch) { Log.Add(touchArea.name + " heard enter"); }
            public void OnTouchExit(TouchArea touchArea, PelneTra.Touch touch) { Log.Add(touchArea.name + " heard exit"); }
            public void OnTouchCancelled(TouchArea touchArea, PelneTra.Touch touch) { Log.Add(touchArea.name + " heard cancelled"); }
        }

        public TouchAreaTests()
        {
            // Tagged so that Camera.main finds it; at z = -10 it looks at the z = 0 plane where
            // the areas lie.
            Camera camera = Make<Camera>("Camera", c => c.tag = "MainCamera");
            camera.transform.position = new Vector3(0f, 0f, -10f);
        }

        private static Vector2 OnScreen(float x, float y)
        {
            return Camera.main.WorldToScreenPoint(new Vector3(x, y, 0f));
        }

        /// <summary>Puts a finger at x on the line y = 0 for one frame.</summary>
        private static void Finger(int id, float x, TouchPhase phase)
        {
            EngineLoop.SetTouch(id, OnScreen(x, 0f), phase);
            EngineLoop.Step();
        }

        /// <summary>A one-unit quad with a touch area and observer, set up as the game's touchable objects do.</summary>
        private TouchArea MakeArea(string name, float x, int priority = 0)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, 0f);
            // The corners lie half a unit either side of the centre, so an area at x = 2 covers
            // 1.5 to 2.5 and y from -0.5 to 0.5.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
            };
            go.AddComponent<MeshRenderer>();
            TouchArea area = go.AddComponent<TouchArea>();
            area.Camera = Camera.main;
            area.UseRendererBounds = true;
            area.Priority = priority;
            TouchAreaObserver observer = go.AddComponent<TouchAreaObserver>();
            // Only down, up and cancelled have delegates, so enter and exit are heard only through
            // a Listener.
            observer.TouchDownDelegate = (a, t) => m_Log.Add(a.name + " down");
            observer.TouchUpDelegate = (a, t) => m_Log.Add(a.name + " up");
            observer.TouchCancelledDelegate = (a, t) => m_Log.Add(a.name + " cancelled");
            return area;
        }

        [Fact]
        public void ATapOnTheAreaIsHeardByItsObserversAndATapBesideItIsNot()
        {
            MakeArea("Balloon", 2f).gameObject.AddComponent<Listener>().Log = m_Log;

            EngineLoop.Tap(OnScreen(2.4f, 0.4f));
            // 2.6 lies 0.1 past the Balloon's edge at 2.5, so this tap logs nothing; for each
            // event the delegate's entry comes before the Listener's.
            EngineLoop.Tap(OnScreen(2.6f, 0f));

            Assert.Equal(new[] { "Balloon down", "Balloon heard down", "Balloon up", "Balloon heard up" }, m_Log);
        }

        [Fact]
        public void WithoutRendererBoundsTheAreaIsTheBoundsSetSeenThroughItsCameraOrTheWholeScreen()
        {
            Camera side = Make<Camera>("SideCamera");
            side.transform.position = new Vector3(20f, 0f, -10f);
            TouchArea area = MakeArea("Tank", 0f);
            area.Camera = side;
            area.UseRendererBounds = false;
            // Centre (20, 1) and size 2 cover x 19 to 21 and y 0 to 2 through the side camera: the
            // tap at y 1.5 is inside, the one at y -0.5 misses, and with TouchAnywhere any screen
            // point counts.
            area.Bounds = new Bounds(new Vector3(20f, 1f, 0f), new Vector3(2f, 2f, 1f));

            EngineLoop.Tap(side.WorldToScreenPoint(new Vector3(20.5f, 1.5f, 0f)));
            EngineLoop.Tap(side.WorldToScreenPoint(new Vector3(20.5f, -0.5f, 0f)));
            area.TouchAnywhere = true;
            EngineLoop.Tap(new Vector2(1f, 1f));

            Assert.Equal(new[] { "Tank down", "Tank up", "Tank down", "Tank up" }, m_Log);
        }

        [Fact]
        public void AHeldTouchIsCancelledWithItsFingerOrWhenTheAreaIsDisabled()
        {
            TouchArea area = MakeArea("Sensor", 0f);

            Finger(0, 0f, TouchPhase.Began);
            Finger(0, 0f, TouchPhase.Canceled);
            Finger(1, 0f, TouchPhase.Began);
            // Disabling the area while finger 1 is held turns its later Ended into a cancel
            // instead of an up.
            area.enabled = false;
            Finger(1, 0f, TouchPhase.Ended);

            Assert.Equal(new[] { "Sensor down", "Sensor cancelled", "Sensor down", "Sensor cancelled" }, m_Log);
        }

        [Fact]
        public void ATouchGoesOnToLowerPrioritiesOnlyPastAnAreaThatPassesItOrIsDisabled()
        {
            TouchArea goat = MakeArea("Goat", 0f, 10);
            MakeArea("Sensor", 0f, -1);
            Vector2 on = OnScreen(0f, 0f);

            // Goat at priority 10 keeps the first tap from the Sensor below it; passing through
            // lets both hear the second, interleaved by phase; with Goat disabled only the Sensor
            // hears the third.
            EngineLoop.Tap(on);
            goat.PassTouchesThrough = true;
            EngineLoop.Tap(on);
            goat.enabled = false;
            EngineLoop.Tap(on);

            Assert.Equal(new[]
            {
                "Goat down", "Goat up",
                "Goat down", "Sensor down", "Goat up", "Sensor up",
                "Sensor down", "Sensor up",
            }, m_Log);
        }

        [Fact]
        public void AnAreaUsingUnboundTouchesTakesOneThatNothingHoldsWhenItMovesIn()
        {
            MakeArea("Sponge", 0f, -1).UseUnboundTouches = true;
            MakeArea("Balloon", 3f, 10);

            // Finger 0 starts on nothing and crosses the Balloon without being taken; at 0 the
            // Sponge takes the free touch. Finger 1 begins on the Balloon, so the Sponge never
            // takes it.
            Finger(0, -3f, TouchPhase.Began);
            Finger(0, 3f, TouchPhase.Moved);
            Finger(0, 0f, TouchPhase.Moved);
            Finger(0, 0f, TouchPhase.Ended);
            Finger(1, 3f, TouchPhase.Began);
            Finger(1, 0f, TouchPhase.Moved);
            Finger(1, 0f, TouchPhase.Ended);

            Assert.Equal(new[] { "Sponge down", "Sponge up", "Balloon down", "Balloon up" }, m_Log);
        }

        [Fact]
        public void AHeldTouchIsToldLeavingTheAreaAndComingBack()
        {
            var heard = new List<string>();
            MakeArea("Nozzle", 0f).gameObject.AddComponent<Listener>().Log = heard;

            Finger(0, 0f, TouchPhase.Began);
            Finger(0, 2f, TouchPhase.Moved);
            Finger(0, 0.2f, TouchPhase.Moved);
            // The Nozzle keeps the touch after the exit: it hears enter on coming back to 0.2, and
            // up even though the touch ends outside at 3.
            Finger(0, 3f, TouchPhase.Ended);

            Assert.Equal(new[] { "Nozzle heard down", "Nozzle heard exit", "Nozzle heard enter", "Nozzle heard up" }, heard);
        }
    }
}
