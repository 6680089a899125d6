/*
 * Scale presets: None by default, then Phone, Tablet or Custom.
 */
namespace ZenneVex
{
	public enum ScalePreset
	{
		None,
		Phone,
		Tablet,
		Custom
	}
}
