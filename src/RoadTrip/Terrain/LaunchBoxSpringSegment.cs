/*
 * Spring segment with circle and line transforms plus an offset vector.
 */
using UnityEngine;


namespace RoadTrip.Terrain
{
    public struct LaunchBoxSpringSegment
    {
        public Transform    Circle;
        public Transform    Line;
        public Vector3      Offset;
    }
}
