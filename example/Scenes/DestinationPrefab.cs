// The destination at the end of the driving scene's road as its prefab file would make it: the trigger the
// vehicle parks in, the camera's click and "Take Photo", the destination's music, the place the hosts stand,
// and the prefabs it spawns: every host with every location, and the photo.
using System;
using System.Collections.Generic;
using System.Linq;
using RoadTrip.Audio;
using RoadTrip.Destination;
using RoadTrip.PitStop.Fuel;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class DestinationPrefab
    {
        /// <summary>The hosts' animations: idle, the excited greeting going into its loop, and the bow.</summary>
        private static readonly string[] HostAnimations = { "Idle", "ExcitedLoopIn", "ExcitedLoop", "Bow" };

        /// <summary>
        /// A destination standing on the road at the position: a trigger around the road that the vehicle parks in,
        /// with the camera's click, and the hosts standing two and a half units ahead.
        /// </summary>
        public static DestinationController Build(Transform parent, Vector2 position, SceneReference nextScene)
        {
            GameObject go = Prefabs.RoadTrigger(parent, "Destination", position, "Camera Click");
            Art.Sounds(go, "Take Photo");

            DestinationAudio music = Art.Child(go.transform, "Music").AddComponent<DestinationAudio>();
            music.AudioClip = Art.Clip("Destination Music", 30f);
            music.Loop = true;
            music.Volume = 1f;
            music.FadeInDuration = 1f;
            music.FadeOutDuration = 1f;

            GameObject location = Art.Child(go.transform, "Characters Location");
            location.transform.localPosition = new Vector3(2.5f, 0f, 0f);
            Transform prefabs = Art.Child(go.transform, "Prefabs").transform;
            prefabs.gameObject.SetActive(false);

            DestinationController controller = go.AddComponent<DestinationController>();
            Art.Set(controller, "m_NextScene", nextScene);
            Art.Set(controller, "m_charactersLocation", location);
            Art.Set(controller, "m_charactersPrefab", Characters(prefabs));
            Art.Set(controller, "m_photosPrefab", Photo(prefabs));
            Watch.Add(go, "host", () =>
            {
                ArrivalCharacter host = location.GetComponentInChildren<ArrivalCharacter>();
                return host ? host.name + " (" + host.AnimationMux.Animator.name + ")" : "none";
            });
            go.SetActive(true);
            return controller;
        }

        /// <summary>Every host, greeting with a bow in Japan and excitedly elsewhere, and every location, each shown by the story.</summary>
        private static GameObject Characters(Transform prefabs)
        {
            GameObject go = Art.Child(prefabs, "Characters");
            go.AddComponent<CharacterMultiplexer>();
            go.AddComponent<LocationMultiplexer>();
            foreach (CharacterType host in Enum.GetValues(typeof(CharacterType)).Cast<CharacterType>().Skip(1))
            {
                GameObject character = Art.Child(go.transform, host.ToString());
                Art.Animators(character, 6, HostAnimations);
                ArrivalCharacter arrival = character.AddComponent<ArrivalCharacter>();
                Art.Set(arrival, "m_characterType", host);
                Art.Set(arrival, "m_idleLoop", "Idle");
                Art.Set(arrival, "m_defaultGreetings", new List<string> { "ExcitedLoop" });
                var bow = new ArrivalCharacter.LocationGreeting(LocationType.Japan);
                bow.Greetings.Add("Bow");
                Art.Set(arrival, "m_locationGreetings", new List<ArrivalCharacter.LocationGreeting> { bow });
            }
            foreach (LocationType place in Enum.GetValues(typeof(LocationType)).Cast<LocationType>().Skip(1))
            {
                Art.Set(Art.Child(go.transform, place.ToString()).AddComponent<LocationTypeSelector>(), "m_locationType", place);
            }
            return go;
        }

        /// <summary>The photo: a blank card four units wide and three tall.</summary>
        private static GameObject Photo(Transform prefabs)
        {
            GameObject go = Art.Child(prefabs, "Photo");
            GameObject card = Art.Child(go.transform, "Card");
            card.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Photo", vertices = new[] { new Vector3(-2f, -1.5f, 0f), new Vector3(2f, 1.5f, 0f) } };
            card.AddComponent<MeshRenderer>();
            return go;
        }
    }
}
