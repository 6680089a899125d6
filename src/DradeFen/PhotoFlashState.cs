/*
 * Photo flash states; Unknown is the zero value, so a default field reads Unknown.
 */
namespace DradeFen
{
	public enum PhotoFlashState
	{
		Unknown,
		Black,
		White,
		Fade,
		Complete
	}
}
