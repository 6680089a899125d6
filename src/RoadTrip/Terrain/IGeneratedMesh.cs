/*
 * Mesh source hosted on a MonoBehaviour that builds or rebuilds meshes under a maxVerts value.
 */
using UnityEngine;


namespace RoadTrip.Terrain
{
    public interface IGeneratedMesh
    {
        MonoBehaviour Mono { get; }

        Mesh[] GenerateMeshes( int maxVerts );
        Mesh[] RegenerateMeshes( int maxVerts );

        bool MakeReadableMeshes { get; }
    }
}
