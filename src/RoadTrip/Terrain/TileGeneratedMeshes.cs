/*
 * Declares an empty ScriptableObject asset type that holds no data or behavior.
 */
using UnityEngine;

namespace RoadTrip.Terrain
{
    public class TileGeneratedMeshes : ScriptableObject
	{

    }
}
