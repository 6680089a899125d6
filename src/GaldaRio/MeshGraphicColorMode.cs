/*
 * Coloring mode, Color or VertexColor; Color is the zero value and the default.
 */
namespace GaldaRio
{
	public enum MeshGraphicColorMode
	{
		Color,
		VertexColor
	}
}
