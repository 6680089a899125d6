// The driver and the suitcase of the driving scene as their prefab files would make them: a body that a
// finger can drag, its box, its sounds, and a "Scale" child holding its animations, which stand on the
// body's origin; with the body's contact with the road that the physics engine would give it.
using System.Linq;
using MelvoRo;
using RoadTrip.Driving;
using RoadTrip.Physics;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class DriverPrefab
    {
        /// <summary>Jinja's animations: on foot, in the vehicle as it drives, and getting out on arrival.</summary>
        private static readonly string[] DriverAnimations =
        {
            "StandIdle", "StandDrag", "StandDrop", "StandCheckWatch", "StandWave",
            "VehicleDropIn", "VehicleDropLoop", "VehicleDropOut", "VehicleIdle",
            "VehicleFastIn", "VehicleFastLoop", "VehicleFastOut", "VehicleFastReverseIn", "VehicleFastReverseLoop", "VehicleFastReverseOut",
            "VehicleHalt", "VehicleHaltIn", "VehicleHaltLoop", "VehicleHaltOut", "VehicleHaltReverseIn", "VehicleHaltReverseLoop", "VehicleHaltReverseOut",
            "VehicleWarpSpeedIn", "VehicleWarpSpeedLoop", "VehicleWarpSpeedOut", "VehicleFastToWarpSpeed", "VehicleWarpSpeedToFast",
            "VehicleJump1", "VehicleJump2", "VehicleJump3", "VehicleJump4", "VehicleDizzy", "CarCupcake",
            "VehicleBoredIn", "VehicleBoredLoop", "VehicleBoredOut", "VehicleWave", "VehicleWhistle", "VehicleYawn",
            "CarExitStart", "CarExitRise", "CarExitFall", "CarExitLand",
            "ArrivalBow", "ArrivalClapIn", "ArrivalClapLoop", "ArrivalExcitedIn", "ArrivalExcitedLoop", "ArrivalWaveIn", "ArrivalWaveLoop",
        };

        /// <summary>Jinja on foot, 0.8 wide and 1.2 tall, her feet at her origin.</summary>
        public static DriverController Build(Transform parent)
        {
            GameObject driver = Body(parent, "Driver", new Vector2(0.8f, 1.2f), DriverAnimations);
            Art.Sounds(driver, "Pick Up", "Drop", "Drop Ground");
            AudioSource land = driver.AddComponent<AudioSource>();
            land.playOnAwake = false;
            land.clip = Art.Clip("Jinja Lands", 0.5f);
            DriverController controller = driver.AddComponent<DriverController>();
            driver.SetActive(true);
            return controller;
        }

        /// <summary>The suitcase, 0.6 wide and 0.5 tall, standing on its origin.</summary>
        public static SuitcaseController Suitcase(Transform parent)
        {
            GameObject suitcase = Body(parent, "Suitcase", new Vector2(0.6f, 0.5f), "Idle");
            Art.Sounds(suitcase, "Pick Up", "On Ground", "In Trunk");
            SuitcaseController controller = suitcase.AddComponent<SuitcaseController>();
            suitcase.SetActive(true);
            return controller;
        }

        /// <summary>
        /// An inactive draggable body that keeps upright, with its box and its animations, each of eighteen frames
        /// at 30 per second showing a blank box of the size; names ending in Loop or Idle loop.
        /// </summary>
        private static GameObject Body(Transform parent, string name, Vector2 size, params string[] animations)
        {
            GameObject go = Art.Child(parent, name);
            go.SetActive(false);
            go.AddComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
            go.AddComponent<RigidbodyDrag2D>();
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<RoadContact>();

            GameObject art = Art.Child(Art.Child(go.transform, "Scale").transform, "Animations");
            art.AddComponent<MeshAnimatorMultiplexer>();
            Mesh frame = new Mesh { name = name, vertices = new[] { new Vector3(-size.x * 0.5f, 0f, 0f), new Vector3(size.x * 0.5f, size.y, 0f) } };
            foreach (string animation in animations)
            {
                MeshAnimation frames = ScriptableObject.CreateInstance<MeshAnimation>();
                frames.Frames = Enumerable.Repeat(frame, 18).ToArray();
                frames.FramesPerSecond = 30;
                frames.IsLooping = animation.EndsWith("Loop") || animation.EndsWith("Idle");
                Art.Animator(animation, frames, art.transform).GetComponent<MeshFilter>().sharedMesh = frame;
            }
            return go;
        }
    }
}
