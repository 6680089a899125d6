// The map scene as its scene file would make it.
using PelneTra;
using RoadTrip.Core;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class MapScene
    {
        public static void Build()
        {
            GameObject root = new GameObject("Map");
            root.SetActive(false);
            Core.SceneController controller = root.AddComponent<Core.SceneController>();
            StoryHelper story = root.AddComponent<StoryHelper>();
            story.Character = CharacterType.Bear;
            story.Location = LocationType.Japan;
            story.Vehicle = VehicleType.Car;

            controller.SceneWillTransitionIn = (scene, transition) => Report("will transition in");
            controller.SceneDidTransitionIn = (scene, transition) => Report("did transition in");
            controller.SceneWillTransitionOut = (scene, transition) => Report("will transition out");
            controller.SceneDidTransitionOut = (scene, transition) => Report("did transition out");
            root.SetActive(true);
        }

        private static void Report(string callback)
        {
            Program.Print("map: " + callback + " (touch dispatch " + Program.OnOff(TouchDispatcher.Instance.enabled) + ")");
        }

        /// <summary>Comes into the map, taps, and leaves it for a new map, tapping during the way out.</summary>
        public static void Play()
        {
            Program.NavigateTo("map");
            StoryManager story = StoryManager.Instance;
            Program.Print("story: character " + story.Character + ", location " + story.Location + ", vehicle " + story.Vehicle);
            Program.Tap(new Vector2(512f, 384f));

            Program.Print("navigate to map");
            SagoNavigation.SceneNavigator.Instance.NavigateToScene(new SolsaRel.Scenes.SceneReference { Guid = Program.Scenes["map"] },
                SagoNavigation.FadeTransition.Create(), SagoNavigation.FadeTransition.Create());
            EngineLoop.Step(3);
            Program.Tap(new Vector2(100f, 100f));
            EngineLoop.RunUntil(() => !SagoNavigation.SceneNavigator.Instance.IsNavigating);
            Program.Tap(new Vector2(512f, 384f));
        }
    }
}
