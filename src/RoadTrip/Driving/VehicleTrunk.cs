using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The vehicle's trunk, which the suitcase is packed into.
	/// </summary>
	public class VehicleTrunk : MonoBehaviour {
	}
}
