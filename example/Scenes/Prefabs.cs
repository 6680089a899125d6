// The prefabs that several scenes hold, as their prefab files would make them.
using RoadTrip.Jinja;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class Prefabs
    {
        /// <summary>Jinja: her body's animations by state, and her face with its anchor, parts and eyes.</summary>
        public static JinjaController Jinja(Transform parent)
        {
            GameObject jinja = Art.Child(parent, "Jinja");
            jinja.SetActive(false);
            Art.Animators(Art.Child(jinja.transform, "Body"), 6, "In", "Idle", "Happy", "Out");
            GameObject face = Art.Child(jinja.transform, "Face");
            face.AddComponent<JinjaFace>().MotionRange = new Vector2(0.5f, 0.25f);
            Art.Animator("Anchor", Art.Animation(1, 30), face.transform);
            Transform parts = Art.Child(face.transform, "Parts").transform;
            parts.localPosition = new Vector3(0.5f, 0.5f, 0f);
            Art.Animator("EyeLeft", Art.Animation(3, 30), parts);
            Art.Animator("EyeRight", Art.Animation(3, 30), parts);
            JinjaController controller = jinja.AddComponent<JinjaController>();
            jinja.SetActive(true);
            return controller;
        }

        /// <summary>
        /// An inactive object standing on the road at the position, with a trigger around the road that the host
        /// tells of the bodies in it, and a sound of its own that does not play on awake.
        /// </summary>
        public static GameObject RoadTrigger(Transform parent, string name, Vector2 position, string sound)
        {
            GameObject go = Art.Child(parent, name);
            go.SetActive(false);
            go.transform.position = position;
            BoxCollider2D trigger = go.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(4f, 6f);
            go.AddComponent<TriggerContact>();
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = Art.Clip(sound, 0.5f);
            source.playOnAwake = false;
            return go;
        }

        /// <summary>
        /// The scene's story helper, which gives the story what the map and the garage would have chosen
        /// when the scene is played on its own: the bear in Canada, with the car.
        /// </summary>
        public static void Story(GameObject root)
        {
            Core.StoryHelper story = root.AddComponent<Core.StoryHelper>();
            story.Character = CharacterType.Bear;
            story.Location = LocationType.Canada;
            story.Vehicle = VehicleType.Car;
        }

        /// <summary>
        /// A pit stop scene's root, still inactive, with its story helper and its controller, which goes on
        /// to the given scene after its wait.
        /// </summary>
        public static T PitStopRoot<T>(string name, SolsaRel.Scenes.SceneReference autoExitScene, float autoExitTime) where T : PitStop.PitStopSceneController
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            Story(root);
            T controller = root.AddComponent<T>();
            Art.Set(controller, "m_AutoExitScene", autoExitScene);
            Art.Set(controller, "m_HackPreloadResources", new SolsaRel.Resources.ResourceReference[0]);
            Art.Set(controller, "m_autoExitTime", autoExitTime);
            return controller;
        }

        /// <summary>The scene's camera, tagged as the main one, ten units in front of the scene.</summary>
        public static Camera Camera(Transform parent)
        {
            GameObject go = Art.Child(parent, "Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0f, 0f, -10f);
            return go.AddComponent<Camera>();
        }

        /// <summary>The scene's music, fading in on start and looping.</summary>
        public static Audio.SceneAudio Music(Transform parent, string clip)
        {
            GameObject go = Art.Child(parent, "Music");
            go.SetActive(false);
            Audio.SceneAudio music = go.AddComponent<Audio.SceneAudio>();
            music.AudioClip = Art.Clip(clip, 30f);
            music.Loop = true;
            music.PlayOnStart = true;
            music.Volume = 1f;
            music.FadeInDuration = 1f;
            music.FadeOutDuration = 1f;
            go.SetActive(true);
            return music;
        }
    }
}
