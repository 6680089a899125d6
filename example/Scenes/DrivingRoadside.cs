// The things along the driving scene's road, one of each, set on the road once the trip is laid: they
// react as the vehicle passes them or a finger taps them.
using MelvoRo;
using RoadTrip.Driving;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class DrivingRoadside
    {
        /// <summary>The height of the road at a point along it.</summary>
        private static float RoadY(float x)
        {
            return Physics2D.Raycast(new Vector2(x, 50f), -Vector2.up, 100f, 1 << RoadTrip.LayerMask.NameToLayer("Road")).point.y;
        }

        public static Vector2 OnRoad(float x, float above = 0f)
        {
            return new Vector2(x, RoadY(x) + above);
        }

        /// <summary>Taps the cloud monster over the road.</summary>
        public static void TapCloudMonster()
        {
            Program.Print("tap the cloud monster");
            Program.Tap(Camera.main.WorldToScreenPoint(GameObject.Find("Cloud Monster").GetComponentInChildren<Renderer>().bounds.center));
        }

        /// <summary>Places the elements along the road before and after the pit stop, and prints their reactions.</summary>
        public static void Place(Transform root)
        {
            Transform roadside = Art.Child(root, "Roadside").transform;
            Component[] elements =
            {
                RoadsidePrefabs.Balloon(roadside, OnRoad(9f, 0.5f)),
                RoadsidePrefabs.Leaf(roadside, OnRoad(11f, 4f)),
                RoadsidePrefabs.Goat(roadside, OnRoad(13f)),
                RoadsidePrefabs.CloudMonster(roadside, OnRoad(15f, 3f)),
                RoadsidePrefabs.Dandelions(roadside, OnRoad(17f)),
                RoadsidePrefabs.MoonMole(roadside, OnRoad(19f)),
                RoadsidePrefabs.Cupcake(roadside, OnRoad(21f)),
                RoadsidePrefabs.Pigeon(roadside, OnRoad(25f)),
            };
            RoadsidePrefabs.RumbleStrip(roadside, OnRoad(23f, 0.02f));
            roadside.Find("Cupcake").gameObject.AddComponent<TriggerContact>();
            // After the pit stop, on the way to the destination; the pond's surface stands half a unit below
            // its rim, so it is set half a unit up for the wheels to go through it.
            StuntRamp ramp = RoadsidePrefabs.StuntRamp(roadside, OnRoad(38f));
            RoadsidePrefabs.Airbag(roadside, OnRoad(44f));
            RoadsidePrefabs.Pond(roadside, OnRoad(50f, 0.5f)).gameObject.AddComponent<TriggerContact>();
            foreach (Component element in elements)
            {
                MeshAnimatorMultiplexer animators = element.GetComponentInChildren<MeshAnimatorMultiplexer>();
                if (animators)
                {
                    Watch.Add(roadside.gameObject, element.name, () => animators && animators.Animator ? animators.Animator.name : "gone");
                }
            }
            Watch.Add(roadside.gameObject, "rumble strip shakes the device", () => Handheld.VibrationCount > 0);
            bool thrown = false;
            Watch.Add(roadside.gameObject, "stunt ramp throws the vehicle up", () => thrown |= VehicleController.Current
                && Mathf.Abs(VehicleController.Current.transform.position.x - ramp.transform.parent.position.x) < 3f
                && VehicleController.Current.Rigidbody.velocity.y > 2f);
        }
    }
}
