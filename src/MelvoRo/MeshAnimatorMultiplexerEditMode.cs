/*
 * Multiplexer edit scope: Animator by default, or Everything.
 */
namespace MelvoRo
{
	public enum MeshAnimatorMultiplexerEditMode
	{
		Animator,
		Everything
	}
}
