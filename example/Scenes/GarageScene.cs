// The garage scene as its scene file would make it: the content area the camera is fitted to, the
// doorway's mask, the door, the row of vehicles to pick from, the continue button, Jinja, the music,
// the loading indicator's prefab and a camera.
using System;
using System.Linq;
using PelneTra;
using RoadTrip.Garage;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class GarageScene
    {
        /// <summary>How far apart the vehicles stand in the row.</summary>
        public const float Spacing = 8f;

        public static void Build()
        {
            Build(Program.Reference("packing"));
        }

        /// <summary>The scene, going on to the given scene once a vehicle is picked.</summary>
        public static void Build(SceneReference nextScene)
        {
            GameObject root = new GameObject("Garage");
            root.SetActive(false);
            Garage.SceneController controller = root.AddComponent<Garage.SceneController>();
            Art.Set(controller, "m_NextSceneReference", nextScene);
            Art.Set(controller, "m_HackPreloadResources", new SolsaRel.Resources.ResourceReference[0]);
            GameObject prefabs = Art.Child(root.transform, "Prefabs");
            prefabs.SetActive(false);
            GameObject indicator = Art.Child(prefabs.transform, "Loading Indicator");
            indicator.AddComponent<SagoNavigation.LoadingIndicator>();
            Art.Set(controller, "m_LoadingIndicatorPrefab", indicator);
            Prefabs.Camera(root.transform);
            Prefabs.Music(root.transform, "Garage Music");
            Prefabs.Jinja(root.transform).transform.localPosition = new Vector3(-8f, -4f, -3f);

            BoxCollider2D content = Art.Child(root.transform, "ContentArea").AddComponent<BoxCollider2D>();
            content.size = new Vector2(20f, 10f);
            Flat(Art.Child(root.transform, "GarageMask"), new Vector3(-6f, -3f, 0f), new Vector3(6f, 3f, 0f));

            GameObject door = Art.Child(root.transform, "Door");
            door.transform.localPosition = new Vector3(0f, -3f, -2f);
            Flat(door, new Vector3(-6f, 0f, 0f), new Vector3(6f, 6f, 0f));
            Art.Sounds(door, "Open", "Close");
            door.AddComponent<DoorController>();

            GameObject row = Art.Child(root.transform, "Vehicles");
            row.transform.localPosition = new Vector3(0f, -3f, 0f);
            foreach (VehicleType type in Enum.GetValues(typeof(VehicleType)).Cast<VehicleType>().Skip(1))
            {
                VehiclePrefab.Build(row.transform, type).transform.localPosition = new Vector3(Spacing * ((int)type - 1), 0f, 0f);
            }
            row.AddComponent<ScrollArea>();

            GameObject button = Art.Child(root.transform, "Continue Button");
            button.transform.localPosition = new Vector3(8.5f, 8.5f, -4f);
            Art.Set(button.AddComponent<TouchArea>(), "m_Bounds", new Bounds(button.transform.localPosition, new Vector3(1.5f, 1.5f, 0f)));
            button.AddComponent<TouchAreaObserver>();
            Art.Sounds(button, "Tap");
            button.AddComponent<ContinueButton>();

            Watch.Add(root, "door", () => controller.DoorController.State);
            Watch.Add(root, "jinja", () => controller.JinjaController.State);
            Watch.Add(root, "centre of the row", () => controller.ScrollArea.CurrentVehicle.name);
            root.SetActive(true);
        }

        /// <summary>A flat mesh shown from one corner to the other.</summary>
        private static void Flat(GameObject go, Vector3 min, Vector3 max)
        {
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { min, max } };
            go.AddComponent<MeshRenderer>();
        }

        /// <summary>
        /// Waits for the door to open, drags the row one vehicle to the left, taps the continue button
        /// and runs until the next scene has come in.
        /// </summary>
        public static void Play()
        {
            Garage.SceneController garage = UnityEngine.Object.FindObjectOfType<Garage.SceneController>();
            EngineLoop.RunUntil(() => garage.DoorController.State == DoorState.Open);
            EngineLoop.Step();

            Program.Print("drag the row one vehicle to the left");
            Vector3 centre = garage.ScrollArea.CurrentVehicle.transform.position;
            Program.Drag(centre, centre + Vector3.left * Spacing);
            EngineLoop.Run(0.5f);

            Program.Print("tap the continue button");
            Program.Tap(Camera.main.WorldToScreenPoint(garage.ContinueButton.transform.position));
            Program.Print("chosen: " + garage.SelectedVehicle.name);
            Program.WaitForNavigation();
        }
    }
}
