using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The driving scene's controller.
	/// </summary>
	public class DrivingController : Core.SceneController {
		public DrivingState State { get; set; }

		public DriverController Driver {
			get { return this.GetComponentInChildren<DriverController>(); }
		}

		public SuitcaseController Suitcase {
			get { return this.GetComponentInChildren<SuitcaseController>(); }
		}

		public VehicleController Vehicle {
			get { return this.GetComponentInChildren<VehicleController>(); }
		}

		public Camera Camera {
			get { return this.GetComponentInChildren<Camera>(); }
		}
	}
}
