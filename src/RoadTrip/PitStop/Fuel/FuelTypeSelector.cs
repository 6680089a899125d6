/*
 * Marks its object with a fuel type set in the inspector, so FuelTypeMultiplexer can show it when
 * that type is active.
 */
namespace RoadTrip.PitStop.Fuel {
    using MelvoRo;
    using UnityEngine;

    public class FuelTypeSelector : MonoBehaviour, IFuelType {
        [SerializeField] protected FuelType m_fuelType;
        
        public FuelType FuelType { get { return m_fuelType; } }
    }
}
