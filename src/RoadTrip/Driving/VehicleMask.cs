/*
 * Defines an empty Unity component class that adds no fields, state or behaviour.
 */
using UnityEngine;

namespace RoadTrip.Driving {
	public class VehicleMask : MonoBehaviour {
	}
}
