// The vehicle prefab as its prefab file would make it: the vehicle's body, motor and autopilot, a body that can be
// tapped, two wheels, the seats of the driver and the suitcase, the trunk, its sounds and its music.
using System.Collections.Generic;
using MelvoRo;
using RoadTrip.Driving;
using RoadTrip.Physics;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class VehiclePrefab
    {
        /// <summary>The sounds VehicleAudio plays, each from a child of that name, with their lengths.</summary>
        private static readonly Dictionary<string, float> Sounds = new Dictionary<string, float>
        {
            { "EngineStart", 1.5f }, { "EngineIdle", 2f }, { "EngineRunning", 2f }, { "EngineRev", 1f },
            { "Brake", 0.5f }, { "Land", 0.5f }, { "Horn", 0.5f },
        };

        private const float WheelRadius = 0.4f;

        /// <summary>A vehicle standing with its wheels' bottoms at its origin, its wheels two units apart.</summary>
        public static VehicleController Build(Transform parent, VehicleType type)
        {
            GameObject vehicle = Art.Child(parent, type.ToString());
            vehicle.SetActive(false);
            vehicle.AddComponent<Rigidbody2D>().mass = 100f;
            VehicleController controller = vehicle.AddComponent<VehicleController>();
            Art.Set(controller, "m_Type", type);
            vehicle.AddComponent<VehicleMotor>();
            vehicle.AddComponent<RigidbodyDrag2D>();
            Art.Set(vehicle.AddComponent<AutoPilot>(), "m_brakingDeceleration", 11f);

            Vector2 bodySize = new Vector2(3f, 1.2f);
            GameObject body = Part("Body", vehicle.transform, new Vector2(0f, 1f), bodySize, "VehicleBody");
            body.AddComponent<BoxCollider2D>().size = bodySize;
            body.AddComponent<VehicleBody>();
            body.AddComponent<VehicleBuoyancy>();

            foreach (float x in new[] { -1f, 1f })
            {
                GameObject wheel = Part(x < 0f ? "WheelRear" : "WheelFront", vehicle.transform, new Vector2(x, WheelRadius), Vector2.one * 2f * WheelRadius, "VehicleWheel");
                wheel.AddComponent<Rigidbody2D>().mass = 10f;
                wheel.AddComponent<CircleCollider2D>().radius = WheelRadius;
                wheel.AddComponent<VehicleWheel>();
                wheel.AddComponent<WheelContact>();
            }

            Art.Child(vehicle.transform, "DriverAnchor").AddComponent<DriverAnchor>().transform.localPosition = new Vector3(0.4f, 1.6f, -0.1f);
            Art.Child(vehicle.transform, "SuitcaseAnchor").AddComponent<SuitcaseAnchor>().transform.localPosition = new Vector3(-0.9f, 1.6f, 0.1f);
            Art.Child(vehicle.transform, "VehicleTrunk").AddComponent<VehicleTrunk>().transform.localPosition = new Vector3(-0.9f, 1.4f, 0f);

            GameObject audio = Art.Child(vehicle.transform, "Audio");
            audio.AddComponent<VehicleAudio>();
            foreach (KeyValuePair<string, float> sound in Sounds)
            {
                GameObject source = Art.Child(audio.transform, sound.Key);
                source.AddComponent<AudioSource>().playOnAwake = false;
                VehicleAudioClipSet clips = source.AddComponent<VehicleAudioClipSet>();
                clips.AudioClips = new List<AudioClip> { Art.Clip(sound.Key, sound.Value) };
                clips.Gain = 1f;
            }

            VehicleMusic music = Art.Child(vehicle.transform, "Music").AddComponent<VehicleMusic>();
            music.AudioClip = Art.Clip(type + " Music", 30f);
            music.Delay = 1f;
            music.VolumeTrim = 1f;

            vehicle.SetActive(true);
            return controller;
        }

        /// <summary>A part of the vehicle on the given layer, showing one blank frame of its size centred on it.</summary>
        private static GameObject Part(string name, Transform vehicle, Vector2 position, Vector2 size, string layer)
        {
            MeshAnimation animation = ScriptableObject.CreateInstance<MeshAnimation>();
            animation.Frames = new[] { new Mesh { name = name, vertices = new Vector3[] { -size * 0.5f, size * 0.5f } } };
            animation.FramesPerSecond = 30;
            MeshAnimator animator = Art.Animator(name, animation, vehicle);
            animator.GetComponent<MeshFilter>().sharedMesh = animation.Frames[0];
            animator.transform.localPosition = position;
            animator.gameObject.layer = RoadTrip.LayerMask.NameToLayer(layer);
            return animator.gameObject;
        }
    }
}
