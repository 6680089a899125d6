// The pit stop's prefabs that stand along the driving scene's road, as their prefab files would make
// them: the sensor the vehicle stops in, with its sign to tap, and Rosie, who greets the vehicle.
using RoadTrip.PitStop;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Example
{
    public static class PitStopPrefabs
    {
        /// <summary>
        /// A sensor standing on the road at the position: a trigger around the road that the vehicle stops in,
        /// and above it the sign that pulses and takes the tap to go on to the next scene. The vehicle comes
        /// back a little ahead, still in the trigger.
        /// </summary>
        public static PitStopSensor Sensor(Transform parent, Vector2 position, SceneReference nextScene)
        {
            GameObject go = Prefabs.RoadTrigger(parent, "Pit Stop Sensor", position, "Pit Stop");

            GameObject sign = Art.Child(go.transform, "Sign");
            sign.transform.localPosition = new Vector3(0f, 4f, 0f);
            sign.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "Sign", vertices = new[] { new Vector3(-0.75f, -0.75f, 0f), new Vector3(0.75f, 0.75f, 0f) } };
            sign.AddComponent<MeshRenderer>();

            PitStopSensor sensor = go.AddComponent<PitStopSensor>();
            Art.Set(sensor, "m_NextScene", nextScene);
            Art.Set(sensor, "m_maxActivationSpeed", 2f);
            Art.Set(sensor, "m_exitOffset", new Vector2(1f, 0f));
            Art.Set(sensor, "m_scaleRoot", sign);
            go.SetActive(true);
            return sensor;
        }

        /// <summary>Rosie standing at the position, with her idle, wave, long wave, sleep and wake-up animations.</summary>
        public static PitStopRosie Rosie(Transform parent, Vector2 position)
        {
            GameObject go = Art.Child(parent, "Rosie");
            go.SetActive(false);
            go.transform.position = position;
            Art.Animators(Art.Child(go.transform, "Body"), 12, "Idle", "Idle to Excited", "Wave", "Sleeping Loop", "Sleep to Wakeup");
            PitStopRosie rosie = go.AddComponent<PitStopRosie>();
            Art.Set(rosie, "m_minWaveRepeatInterval", 5f);
            Art.Set(rosie, "m_waveReactionDistance", 2f);
            Art.Set(rosie, "m_minLongWaveRepeatInterval", 8f);
            Art.Set(rosie, "m_minSleepDistance", 2.25f);
            Art.Set(rosie, "m_minSleepRepeatInterval", 5f);
            go.SetActive(true);
            return rosie;
        }
    }
}
