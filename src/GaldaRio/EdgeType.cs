/*
 * The four edges, numbered from zero in the order Top, Left, Bottom, Right.
 */
namespace GaldaRio
{
	public enum EdgeType
	{
        Top,
        Left,
        Bottom,
        Right
	}
}
