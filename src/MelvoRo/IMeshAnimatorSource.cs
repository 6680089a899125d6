/*
 * Exposes a read-only MeshAnimation through its Animation property.
 */
using UnityEngine;


namespace MelvoRo
{
	public interface IMeshAnimatorSource
	{
		MeshAnimation Animation { get; }
	}
}
