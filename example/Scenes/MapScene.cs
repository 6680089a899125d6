// The map scene as its scene file would make it: the title, three destinations, each with every host and
// every location as children, Jinja, the music, the scrolling map art and a camera.
using System;
using System.Linq;
using CalterelLocalization;
using JalteTra;
using MelvoRo;
using PelneTra;
using RoadTrip.Map;
using UnityEngine;

namespace RoadTrip.Example
{
    /// <summary>
    /// Builds the map scene in code and drives it from the outside; Play looks up children by the
    /// same names Build gives them.
    /// </summary>
    public static class MapScene
    {
        public static void Build()
        {
            GameObject root = new GameObject("Map");
            root.SetActive(false);
            Map.SceneController controller = root.AddComponent<Map.SceneController>();
            Art.Set(controller, "m_NextScene", Program.Reference("garage"));
            Prefabs.Camera(root.transform);
            Prefabs.Music(root.transform, "Map Music");
            Prefabs.Jinja(root.transform).transform.localPosition = new Vector3(-4f, -3f, 0f);

            GameObject prefabs = Art.Child(root.transform, "Prefabs");
            // An inactive holder keeps the two title prefabs from showing or running while they
            // sit in the scene.
            prefabs.SetActive(false);
            var titles = new LocalizedPrefabReference();
            Art.Set(titles, "m_Languages", new[] { "en", "fr" });
            // The languages and the prefabs are listed in the same order, "en" beside "Title en"
            // and "fr" beside "Title fr".
            Art.Set(titles, "m_Prefabs", new[] { Art.Child(prefabs.transform, "Title en"), Art.Child(prefabs.transform, "Title fr") });
            Transform title = Art.Child(root.transform, "Title").transform;
            Art.Set(title.gameObject.AddComponent<TitleArtLocalizer>(), "m_LocalizedTitlePrefabs", titles);

            for (int i = 0; i < 3; i++)
            {
                // The names run from "Destination 1" to "Destination 3", which Play relies on when
                // it looks them up by choice.
                GameObject destination = Art.Child(root.transform, "Destination " + (i + 1));
                // The three destinations stand 4 units apart: i = 0, 1 and 2 give x = -4, 0 and 4.
                destination.transform.localPosition = new Vector3(-4f + 4f * i, 1f, 0f);
                // The touch bounds are 3 units wide and centred on the destination, so each
                // reaches 1.5 either side and neighbours 4 apart never overlap.
                Art.Set(destination.AddComponent<TouchArea>(), "m_Bounds", new Bounds(destination.transform.localPosition, new Vector3(3f, 3f, 0f)));
                destination.AddComponent<TouchAreaObserver>();
                destination.AddComponent<TalsaVio.BounceScaleBehaviour>();
                Art.Sounds(destination, "Selected");
                destination.AddComponent<DestinationController>();
                // Skip(1) leaves out the enum's first name, and every other character gets a child
                // under each destination.
                foreach (string host in Enum.GetNames(typeof(CharacterType)).Skip(1))
                {
                    GameObject go = Art.Child(destination.transform, host);
                    // Each host gets four animations of six frames each.
                    Art.Animators(go, 6, "Hidden", "Appear", "Idle", "Selected");
                    go.AddComponent<HostController>();
                }
                foreach (string location in Enum.GetNames(typeof(LocationType)).Skip(1))
                {
                    Art.Child(destination.transform, location).AddComponent<Location>();
                }
            }

            GameObject art = Art.Child(root.transform, "Map Art");
            art.AddComponent<UnityEngine.Animation>();
            art.AddComponent<MapController>();
            // GetAnimator fetches the animator made for "ScrollLoop", and the scroll controller
            // goes on that animator's object.
            MeshAnimatorMultiplexer scrolling = Art.Animators(Art.Child(root.transform, "Scrolling"), 10, "ScrollLoop");
            scrolling.GetAnimator("ScrollLoop").gameObject.AddComponent<ScrollController>();

            // Shows the name of the title's first child, or "none" while the title has no
            // children.
            Watch.Add(root, "title shown", () => title.childCount > 0 ? title.GetChild(0).name : "none");
            Watch.Add(root, "map", () => controller.State);
            Watch.Add(root, "jinja", () => controller.Jinja.State);
            root.SetActive(true);
        }

        /// <summary>Prints the hosts and destinations on show once the map has chosen them.</summary>
        public static void PrintChoices()
        {
            // This needs a built map scene, and only active destinations are found.
            foreach (DestinationController destination in UnityEngine.Object.FindObjectOfType<Map.SceneController>().GetComponentsInChildren<DestinationController>())
            {
                Program.Print(destination.name + ": host " + destination.CharacterType + " in " + destination.LocationType);
            }
        }

        /// <summary>Waits for the map to be ready, then taps a destination and runs until the next scene has come in.</summary>
        public static void Play(int choice = 2)
        {
            Map.SceneController map = UnityEngine.Object.FindObjectOfType<Map.SceneController>();
            // The choices are printed after one step and before the wait for the Ready state.
            EngineLoop.Step();
            PrintChoices();
            EngineLoop.RunUntil(() => map.State == SceneState.Ready);
            // choice must be 1, 2 or 3. The default, 2, is the middle destination at x = 0. Any
            // other number finds no child.
            Transform destination = map.transform.Find("Destination " + choice);
            Program.Print("choose " + destination.name);
            // Camera.main is the camera from Prefabs.Camera, because that camera is tagged
            // MainCamera.
            Program.Tap(Camera.main.WorldToScreenPoint(destination.position));
            Program.WaitForNavigation();
        }
    }
}
