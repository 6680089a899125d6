/*
 * Device class for scaling: Unknown by default, Phone or Tablet.
 */
namespace ZenneVex
{
	public enum ScaleDevice
	{
		Unknown,
		Phone,
		Tablet
	}
}
