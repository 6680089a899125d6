/*
 * Declares no members, so it adds no behaviour beyond being a component.
 */
using UnityEngine;

namespace RoadTrip.Terrain
{
    public class RoadMarker : MonoBehaviour
    {
        
    }
}
