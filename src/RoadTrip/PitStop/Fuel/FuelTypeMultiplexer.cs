/*
 * Shows only the child object that matches the current vehicle's fuel type. While enabled, it
 * listens for the story's vehicle changing and also runs the handler once at once, so the display
 * matches a vehicle that was already chosen. The handler looks the vehicle up through a
 * VehicleMultiplexer found lazily in the scene and passes its fuel type to SetFuelType, which
 * switches the children.
 */
namespace RoadTrip.PitStop.Fuel {
    using RoadTrip.Core;
    using RoadTrip.PitStop;
    using MelvoRo;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class FuelTypeMultiplexer : MonoBehaviour {
        [SerializeField] protected FuelType m_FuelType;
        [System.NonSerialized] protected VehicleMultiplexer m_Mux;

        public GameObject ActiveFuelObject { get; protected set; }

        public FuelType FuelType { get { return m_FuelType; } protected set { m_FuelType = value; } }
        public VehicleMultiplexer Mux {
            // The result is cached after the first successful scene search; while none is found,
            // every access searches again.
            get { if (!m_Mux) { m_Mux = FindObjectOfType<VehicleMultiplexer>(); } return m_Mux; }
            protected set { m_Mux = value; }
        }

        private void OnEnable() {
            if (StoryManager.Instance) {
                StoryManager.Instance.OnVehicleDidChange += OnVehicleDidChange;
                OnVehicleDidChange(StoryManager.Instance);
            }
        }
        private void OnDisable() {
            if (StoryManager.Instance) {
                StoryManager.Instance.OnVehicleDidChange -= OnVehicleDidChange;
            }
        }

        // Handlers
        protected virtual void OnVehicleDidChange(IStory story) {
            IVehicle vehicle = Mux ? Mux.Find(story.Vehicle) : null;
            if (vehicle != null) {
                SetFuelType(vehicle.FuelType);
            }
        }
        public virtual void SetFuelType(FuelType type) {
            FuelType = type;
            ActiveFuelObject = null;

            // Passing true includes inactive children, which matters because earlier calls leave
            // the non-matching objects inactive.
            MonoBehaviour[] behaviours = GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = 0; i < behaviours.Length; ++i) {
                MonoBehaviour currentBehaviour = behaviours[i];
                if (currentBehaviour is IFuelType) {
                    IFuelType fuelType = (IFuelType)currentBehaviour;
                    if (fuelType.FuelType == this.FuelType) {
                        // If several behaviours match, the last one found wins. Its object is
                        // still switched off on the next line and turned back on after the loop,
                        // so a non-matching behaviour on the same object cannot leave it hidden.
                        ActiveFuelObject = currentBehaviour.gameObject;
                    }
                    currentBehaviour.gameObject.SetActive(false);
                }
            }

            if (ActiveFuelObject) {
                ActiveFuelObject.SetActive(true);
            }
        }

    }
}
