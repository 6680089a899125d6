/*
 * Mesh animator direction: Forward by default, or Reverse.
 */
namespace MelvoRo
{
	public enum MeshAnimatorDirection
	{
		Forward,
		Reverse
	}
}
