/*
 * Finds the nozzle under the active fuel object on demand, and keeps it cached until the fuel type
 * changes.
 */
using UnityEngine;

namespace RoadTrip.PitStop.Fuel {
public class FuelNozzleMultiplexer : FuelTypeMultiplexer
{
	
	private FuelNozzle m_activeNozzle;
	
	
	
	public FuelNozzle ActiveNozzle
	{
		get
		{
			if (!m_activeNozzle && ActiveFuelObject)
			{
				m_activeNozzle = ActiveFuelObject.GetComponentInChildren<FuelNozzle>();
			}
			return m_activeNozzle;
		}
		protected set { m_activeNozzle = value; }
	}
	
	public override void SetFuelType (FuelType type)
	{
		// Clearing the cache makes the next ActiveNozzle read search the newly active object.
		ActiveNozzle = null;
		base.SetFuelType(type);
	}
}
}
