// The garage scene: until the garage is built, a scene controller that the map can go on to.
using UnityEngine;

namespace RoadTrip.Example
{
    public static class GarageScene
    {
        public static void Build()
        {
            new GameObject("Garage").AddComponent<Core.SceneController>();
        }
    }
}
