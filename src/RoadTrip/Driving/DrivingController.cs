/*
 * Child components are looked up on first use and cached; Driver, Suitcase, Trips and the
 * multiplexer are searched even when inactive. Start picks the first state, and the connection
 * events from driver and suitcase move GettingIn on to Driving. Every real state change runs
 * OnStateDidChange, which sets the vehicle's music and saves the trip at a pit stop. A story's
 * vehicle change goes through the multiplexer, and the driver and suitcase then hear the old and
 * new vehicle.
 */
using RoadTrip.Core;
using RoadTrip.Terrain;
using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The driving scene's controller. The scene begins with the driver and the suitcase getting
	/// into the story's vehicle, unless the trip is being taken up again after a pit stop, and
	/// drives once both are aboard. The road-trip music follows the state.
	/// </summary>
	public class DrivingController : Core.SceneController {
		[System.NonSerialized] protected Camera m_Camera;
		[System.NonSerialized] protected DriverController m_Driver;
		[System.NonSerialized] protected DrivingState m_State;
		[System.NonSerialized] protected SuitcaseController m_Suitcase;
		[System.NonSerialized] protected MultiTripController m_Trips;
		[System.NonSerialized] protected VehicleMultiplexer m_VehicleMultiplexer;

		public Camera Camera {
			get {
				this.m_Camera = this.m_Camera ?? this.GetComponentInChildren<Camera>();
				return this.m_Camera;
			}
		}

		public DriverController Driver {
			get {
				this.m_Driver = this.m_Driver ?? this.GetComponentInChildren<DriverController>(true);
				return this.m_Driver;
			}
		}

		public DrivingState State {
			get { return this.m_State; }
			set {
				// Setting the same state again does nothing, so music and saving run only on a
				// real change.
				if (this.m_State != value) {
					this.m_State = value;
					this.OnStateDidChange();
				}
			}
		}

		public SuitcaseController Suitcase {
			get {
				this.m_Suitcase = this.m_Suitcase ?? this.GetComponentInChildren<SuitcaseController>(true);
				return this.m_Suitcase;
			}
		}

		public MultiTripController Trips {
			get {
				this.m_Trips = this.m_Trips ?? this.GetComponentInChildren<MultiTripController>(true);
				return this.m_Trips;
			}
		}

		public VehicleController Vehicle {
			// Null when there is no multiplexer, or when its active vehicle is not a
			// VehicleController.
			get { return this.VehicleMultiplexer ? this.VehicleMultiplexer.Vehicle as VehicleController : null; }
		}

		public VehicleMultiplexer VehicleMultiplexer {
			get {
				this.m_VehicleMultiplexer = this.m_VehicleMultiplexer ?? this.GetComponentInChildren<VehicleMultiplexer>(true);
				return this.m_VehicleMultiplexer;
			}
		}

		public override void OnVehicleDidChange(IStory story) {
			if (!this.VehicleMultiplexer) {
				return;
			}
			VehicleController oldVehicle = this.Vehicle;
			this.VehicleMultiplexer.Activate(story.Vehicle);
			VehicleController newVehicle = this.Vehicle;
			// Driver and suitcase are told only when the active vehicle really changed and both
			// exist.
			if (oldVehicle != newVehicle && this.Driver && this.Suitcase) {
				this.Driver.OnVehicleDidChange(oldVehicle, newVehicle);
				this.Suitcase.OnVehicleDidChange(oldVehicle, newVehicle);
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			// The handlers are hooked only when both driver and suitcase exist; OnDisable unhooks
			// under the same test.
			if (this.Driver && this.Suitcase) {
				this.Driver.OnConnectedToVehicle += this.OnDriverConnected;
				this.Suitcase.OnConnectedToVehicle += this.OnSuitcaseConnected;
			}
		}

		protected override void OnDisable() {
			base.OnDisable();
			if (this.Driver && this.Suitcase) {
				this.Driver.OnConnectedToVehicle -= this.OnDriverConnected;
				this.Suitcase.OnConnectedToVehicle -= this.OnSuitcaseConnected;
			}
		}

		protected override void Start() {
			base.Start();
			// With a saved trip the vehicle is set at the saved return position and the state goes
			// from Unknown to Driving, which starts the music at once.
			if (TripBuilder.HasSavedTrip && this.Vehicle) {
				this.Vehicle.SetPosition(TripBuilder.SavedReturnPosition);
				this.Driver.OnRestoreSavedTrip(this);
				this.Suitcase.OnRestoreSavedTrip(this);
				this.State = DrivingState.Driving;
			} else {
				this.State = DrivingState.GettingIn;
			}
		}

		private void OnDriverConnected(DriverController driver) {
			this.StartDrivingIfAboard();
		}

		private void OnSuitcaseConnected(SuitcaseController suitcase) {
			this.StartDrivingIfAboard();
		}

		private void StartDrivingIfAboard() {
			// Both connection events call this, so whichever of driver and suitcase boards second
			// starts the drive. It does nothing outside GettingIn.
			if (this.State == DrivingState.GettingIn && this.Driver.Vehicle && this.Suitcase.Vehicle) {
				this.State = DrivingState.Driving;
			}
		}

		private void OnStateDidChange() {
			VehicleMusic music = this.Vehicle ? this.Vehicle.Music : null;
			// States without a case here change neither the music nor the save.
			switch (this.m_State) {
				case DrivingState.Driving:
					if (music) {
						music.OnStartDriving();
					}
					break;
				case DrivingState.StoppingAtPitstop:
					if (this.Trips) {
						this.Trips.SaveCurrentTrip();
					}
					if (music) {
						music.OnPitstop();
					}
					break;
				case DrivingState.StoppingAtDestination:
					if (music) {
						music.OnArrive();
					}
					break;
			}
		}
	}
}
