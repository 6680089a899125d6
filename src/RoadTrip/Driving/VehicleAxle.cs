/*
 * Declares an empty Unity component that adds no behaviour of its own.
 */
using PelneTra;
using UnityEngine;

namespace RoadTrip.Driving 
{
	public class VehicleAxle : MonoBehaviour
	{
	}
}
