/*
 * Two photo preset resolutions; High is the zero value and so the default.
 */
namespace DradeFen.Presets
{
	public enum PhotoPresetResolution
	{
		High,
		Low
	}
}
