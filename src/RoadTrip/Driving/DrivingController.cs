using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The driving scene's controller.
	/// </summary>
	public class DrivingController : Core.SceneController {
		public DrivingState State { get; set; }

		public DriverController Driver {
			get { return null; }
		}

		public SuitcaseController Suitcase {
			get { return null; }
		}

		public VehicleController Vehicle {
			get { return null; }
		}

		public Camera Camera {
			get { return null; }
		}
	}
}
