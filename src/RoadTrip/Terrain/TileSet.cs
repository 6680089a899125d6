/*
 * Abstract asset base whose subclasses prepare on generation start and pick prefabs from a
 * caller-supplied System.Random.
 */
using UnityEngine;
using System;

namespace RoadTrip.Terrain
{
    public abstract class TileSet : ScriptableObject
	{
		public abstract void OnGenerateStart();
		public abstract GameObject GetPrefabToSpawn(System.Random rnd);
    }
}
