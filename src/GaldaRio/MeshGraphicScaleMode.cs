/*
 * Scale modes: None is the zero default, then AspectFill, AspectFit and Fill.
 */
namespace GaldaRio
{
	public enum MeshGraphicScaleMode
	{
		None,
		AspectFill,
		AspectFit,
		Fill
	}
}
