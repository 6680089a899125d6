// The start: plays Road Trip as Unity would. It registers one builder per scene, loads the first scene
// through the game's own SceneNavigator, runs the engine loop with scripted touches, and prints one
// line per thing that happens.
using System;
using System.Collections.Generic;
using PelneTra;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class Program
    {
        /// <summary>The scenes by name, each with the Guid its SceneReference carries.</summary>
        public static readonly Dictionary<string, string> Scenes = new Dictionary<string, string>
        {
            { "map", "c0abe5ee54ef49c2b090d2e86c127e7a" },
        };

        public static int Main(string[] args)
        {
            string first = args.Length > 0 ? args[0] : "map";
            if (!Scenes.ContainsKey(first))
            {
                Console.Error.WriteLine("unknown scene '" + first + "'; scenes: " + string.Join(", ", Scenes.Keys));
                return 1;
            }

            EngineLoop.Reset();
            EngineLoop.RegisterScene(Scenes["map"], MapScene.Build);
            EngineLoop.SceneLoaded += guid => Print("scene loaded: " + NameOf(guid));
            EngineLoop.SoundStarted += source => Print("sound started: " + source.clip.name);
            TouchDispatcher.Instance.Add(new TouchPrinter(), int.MinValue, false);

            switch (first)
            {
                case "map":
                    MapScene.Play();
                    break;
            }
            return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
        }

        public static void Print(string line)
        {
            Console.WriteLine(string.Format("[{0,6:F2}s] {1}", Time.time, line));
        }

        public static string NameOf(string guid)
        {
            foreach (var pair in Scenes)
            {
                if (pair.Value == guid) return pair.Key;
            }
            return guid;
        }

        /// <summary>Navigates to a scene with fades, as the scenes do, and runs frames until it has come in.</summary>
        public static void NavigateTo(string scene)
        {
            Print("navigate to " + scene);
            SceneNavigator.Instance.NavigateToScene(new SceneReference { Guid = Scenes[scene] }, FadeTransition.Create(), FadeTransition.Create());
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
        }

        public static void Tap(Vector2 position)
        {
            Print("tap at " + position + " (touch dispatch " + OnOff(TouchDispatcher.Instance.enabled) + ")");
            EngineLoop.Tap(position);
        }

        public static string OnOff(bool on) { return on ? "on" : "off"; }

        /// <summary>Prints each touch that the game's TouchDispatcher hands on, below every other observer.</summary>
        private class TouchPrinter : ISingleTouchObserver
        {
            public bool OnTouchBegan(PelneTra.Touch touch) { Print("touch dispatched: began at " + touch.Position); return true; }
            public void OnTouchMoved(PelneTra.Touch touch) { }
            public void OnTouchEnded(PelneTra.Touch touch) { Print("touch dispatched: ended"); }
            public void OnTouchCancelled(PelneTra.Touch touch) { Print("touch dispatched: cancelled"); }
        }
    }
}
