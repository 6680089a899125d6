// A stretch of road: an edge through the given points on the Road layer, as the trip's tiles lay theirs.
using UnityEngine;

namespace RoadTrip.Example
{
    public static class RoadEdge
    {
        public static EdgeCollider2D Build(Transform parent, params Vector2[] points)
        {
            GameObject road = Art.Child(parent, "Road");
            road.layer = RoadTrip.LayerMask.NameToLayer("Road");
            EdgeCollider2D edge = road.AddComponent<EdgeCollider2D>();
            edge.points = points;
            return edge;
        }
    }
}
