using UnityEngine;

namespace RoadTrip.PitStop.Fuel {
public class FuelSceneController : PitStopSceneController
{
	/// <summary>
	/// Gets or sets the minimum amount which must be pumped in order for
	/// auto exit to function.  When fueling is less than this amount,
	/// no auto exit will occur.
	/// </summary>
	/// <value>The auto exit fuel minimum.</value>
	[SerializeField]
	protected int m_autoExitFuelMinimum = 0;

	/// <summary>
	/// Gets or sets the full tank auto exit time.
	/// </summary>
	/// <value>The full tank auto exit time.</value>
	[SerializeField]
	protected float m_fullTankAutoExitTime;
	
	/// <summary>
	/// Gets the automatic exit fuel minimum.
	/// </summary>
	/// <value>The automatic exit fuel minimum.</value>
	public int AutoExitFuelMinimum { get { return m_autoExitFuelMinimum; } }

	/// <summary>
	/// Gets the auto exit time when tank is full.
	/// </summary>
	/// <value>Auto exit time when tank is full.</value>
	public float FullTankAutoExitTime { get { return m_fullTankAutoExitTime; } }

}
}
