// The start: plays Road Trip as Unity would. It registers one builder per scene, loads the first scene
// through the game's own SceneNavigator, runs the engine loop with scripted touches, and prints one
// line per thing that happens.
using System;
using System.Collections.Generic;
using RoadTrip.Core;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class Program
    {
        /// <summary>The scenes by name, each with the Guid its SceneReference carries and its builder.</summary>
        public static readonly Dictionary<string, Tuple<string, Action>> Scenes = new Dictionary<string, Tuple<string, Action>>
        {
            { "map", Tuple.Create<string, Action>("c0abe5ee54ef49c2b090d2e86c127e7a", MapScene.Build) },
            { "garage", Tuple.Create<string, Action>("9a4d0c6e2f1b4e57b3c8d2a1e6f70b19", GarageScene.Build) },
            { "packing", Tuple.Create<string, Action>("5e2b7f4c1d8a43e6a0b9c3d7f2e16a58", PackingScene.Build) },
            { "driving", Tuple.Create<string, Action>("d41f8a27c6b34e0f9e5a1b2c7d3e8f60", DrivingScene.Build) },
            { "fuel", Tuple.Create<string, Action>("7b3e9d15a2c84f6b8d0e4a1c5f9b2d73", FuelScene.Build) },
            { "wash", Tuple.Create<string, Action>("2c8e5a9f7b1d46d3a4e0f6b8c1d9e7a2", WashScene.Build) },
        };

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                PlayTheWholeTrip();
                return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
            }

            string first = args[0];
            if (!Scenes.ContainsKey(first))
            {
                Console.Error.WriteLine("unknown scene '" + first + "'; scenes: " + string.Join(", ", Scenes.Keys));
                return 1;
            }

            Start();
            NavigateTo(first);
            switch (first)
            {
                case "map":
                    MapScene.Play();
                    break;
                case "garage":
                    GarageScene.Play();
                    break;
                case "packing":
                    PackingScene.Play();
                    break;
                case "driving":
                    DrivingScene.Play();
                    break;
                case "fuel":
                    FuelScene.Play();
                    break;
                case "wash":
                    WashScene.Play();
                    break;
            }
            return EngineLoop.Exceptions.Count == 0 ? 0 : 1;
        }

        /// <summary>
        /// The whole game: the map, the garage, packing, the drive with a stop at the fuel pump and back,
        /// and the arrival, after which the game is back on the map.
        /// </summary>
        public static void PlayTheWholeTrip()
        {
            Start();
            NavigateTo("map");
            MapScene.Play();
            GarageScene.Play();
            PackingScene.Play();
            DrivingScene.Play();
            FuelScene.Play();
            DrivingScene.Arrive();
            Print("the trip is over: back on the " + NameOf(Scenes["map"].Item1));
        }

        /// <summary>Registers the scenes and what is printed of the story, sounds and navigation.</summary>
        public static void Start()
        {
            EngineLoop.Reset();
            foreach (var scene in Scenes.Values) EngineLoop.RegisterScene(scene.Item1, scene.Item2);
            EngineLoop.SceneLoaded += guid => Print("scene loaded: " + NameOf(guid));
            EngineLoop.SoundStarted += source => Print("sound started: " + source.clip.name);

            GameObject host = new GameObject("Host");
            UnityEngine.Object.DontDestroyOnLoad(host);
            Watch.Add(host, "story", () => StoryManager.Instance.Character + " in " + StoryManager.Instance.Location + ", vehicle " + StoryManager.Instance.Vehicle);
            Watch.Add(host, "navigating", () => SceneNavigator.Instance.IsNavigating);
            Watch.Add(host, "touch dispatch", () => PelneTra.TouchDispatcher.Instance.enabled ? "on" : "off");
        }

        public static void Print(string line)
        {
            Console.WriteLine(string.Format("[{0,6:F2}s] {1}", Time.time, line));
        }

        public static SceneReference Reference(string scene)
        {
            return new SceneReference { Guid = Scenes[scene].Item1 };
        }

        public static string NameOf(string guid)
        {
            foreach (var pair in Scenes)
            {
                if (pair.Value.Item1 == guid) return pair.Key;
            }
            return guid;
        }

        /// <summary>Navigates to a scene with fades, as the scenes do, and runs frames until it has come in.</summary>
        public static void NavigateTo(string scene)
        {
            SceneNavigator.Instance.NavigateToScene(Reference(scene), FadeTransition.Create(), FadeTransition.Create());
            WaitForNavigation();
        }

        /// <summary>Runs frames until a navigation has started and finished.</summary>
        public static void WaitForNavigation()
        {
            EngineLoop.RunUntil(() => SceneNavigator.Instance.IsNavigating);
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
        }

        /// <summary>A finger put down at one point of the world, moved to another over the seconds given, held there for the seconds given, and lifted.</summary>
        public static void Drag(Vector3 from, Vector3 to, float seconds = 0.5f, float hold = 0f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineLoop.FrameTime));
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(from), UnityEngine.TouchPhase.Began);
            EngineLoop.Step();
            for (int i = 1; i <= frames; i++)
            {
                EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, (float)i / frames)), UnityEngine.TouchPhase.Moved);
                EngineLoop.Step();
            }
            EngineLoop.Run(hold);
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(to), UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
        }

        public static void Tap(Vector2 position)
        {
            Print("tap at " + position);
            EngineLoop.Tap(position);
        }
    }
}
