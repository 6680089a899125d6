using System;
using RoadTrip.Driving;
using RoadTrip.Physics;

namespace RoadTrip
{
    /**
	 * Allows the player to swap
	 * between different vehicle types.
	 */	
    public class VehicleMultiplexer : UnityEngine.MonoBehaviour
    {
	    /**
         * The type of the currently used
         * vehicle.
         */
        [System.NonSerialized]
        protected VehicleType m_Type;

        /**
         * The currently used vehicle
         * handling script.
         */
        [System.NonSerialized]
        protected IVehicle m_Vehicle;

        /**
         * The currently used vehicle
         * type.
         */
        public VehicleType Type
        {
            get
            {
                ActivateIfNeeded(m_Type);
                return m_Type;
            }
        }

        /**
         * The currently used vehicle.
         */
        public IVehicle Vehicle
        {
            get
            {
                ActivateIfNeeded(m_Type);
                return m_Vehicle;
            }
        }

        /**
         * Enables only the vehicle
         * of the specified type. All
         * other vehicle descendants
         * are made inactive.
         */
        public void Activate(VehicleType type)
        {
	        IVehicle result = null;
            var vehicles = GetComponentsInChildren(typeof(IVehicle), true);

            foreach(IVehicle vehicle in vehicles)
            {
		        UnityEngine.Component vehicleComponent = (UnityEngine.Component)vehicle;

                if (vehicle.Type == type)
                {
                    vehicleComponent.gameObject.SetActive(true);
                    result = vehicle;
                }
                else
                {
                    vehicleComponent.gameObject.SetActive(false);
                }

            }

            m_Type = type;
            m_Vehicle = result;
        }

        /**
         * An optimised version of the
         * Activate method which ensures
         * the specific type is active.
         */
        public void ActivateIfNeeded(VehicleType type)
        {
            if (ActivateIsNeeded(type))
            {
                Activate(type);
            }
        }

        /**
         * Determines if activating the
         * specific vehicle type is
         * necessary.
         * **/
        public bool ActivateIsNeeded(VehicleType type)
        {
            if (m_Type != type) { return true; }

            if (m_Vehicle != null && m_Vehicle.Type != type) { return true; }

            if (m_Vehicle != null && type == VehicleType.None) { return true; }

            if (m_Vehicle == null && type != VehicleType.None) { return true; }

            return false;
        }

        /**
         * Searches all descendants of
         * this MonoBehaviour for vehicle
         * handling scripts, returning
         * the first one of the specified
         * type if it is found.
         */
        public IVehicle Find(VehicleType type)
        {
            var vehicles = GetComponentsInChildren(typeof(IVehicle), true);

            foreach(IVehicle vehicle in vehicles)
            {
                if (vehicle.Type == type)
                {
                    return vehicle;
                }
            }

            return null;
        }
    }
}
