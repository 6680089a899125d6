/*
 * Mesh animator framerate mode: Variable by default, or Fixed.
 */
namespace MelvoRo
{
	public enum MeshAnimatorFramerate
	{
		Variable,
		Fixed
	}
}
