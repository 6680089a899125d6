using System.Collections.Generic;
using PelneTra;
using RoadTrip.Physics;
using UnityEngine;
using Touch = PelneTra.Touch;
using TouchPhase = PelneTra.TouchPhase;

/*
This script needs to be able to handle 2 touches at once.
One for the neutral area in the middle and one for gas and brake on either side.
Neutral will gently slow you down until the touch starts.

OnTouchBegan:
There are 3 steps to determine what happens with a new touch.
	1. Determine if the touch in in the left, middle, right region.
	2. Determine if the vehicle is moving left, right, or is nearly stopped.
	3. Determine how the touch and the vehicle compare with each other.
		if touch is middle, neutral
		if both left, gas
		if both right, gas
		if vehicle is nearly stopped, gas
		if touch left, vehicle right, brake
		if touch right, vehicle left, brake

We always need to store input, so we can brake immediately after gasing and vice versa.
*/
namespace RoadTrip.Driving {
	/// <summary>
	/// The active touch is the newest held touch. Moving it can hand control to RigidbodyDrag2D,
	/// which zeroes motor input.
	/// </summary>
	public class VehicleMotor : MonoBehaviour, ISingleTouchObserver {

		public delegate void VehicleMotorStateObserver(VehicleMotor motor, VehicleMotorState oldState, VehicleMotorState newState);
		public event VehicleMotorStateObserver OnVehicleMotorStateDidChange;
		public event VehicleMotorStateObserver OnVehicleMotorStateWillChange;

		[System.NonSerialized] protected RigidbodyDrag2D m_Drag;
		[System.NonSerialized] protected VehicleMotorState m_State;
		[System.NonSerialized] protected bool m_TouchEnabled;
		[System.NonSerialized] protected List<Touch> m_Touches;
		[System.NonSerialized] protected VehicleController m_Vehicle;

		public int Direction {
			get;
			protected set;
		}

		public RigidbodyDrag2D Drag {
			get {
				if (m_Drag == null) {
					m_Drag = this.GetComponent<RigidbodyDrag2D>();
				}
				return m_Drag;
			}
		}

		public float Input {
			get;
			protected set;
		}

		public bool IsDragging {
			get;
			protected set;
		}

		public VehicleMotorState State {
			get {
				return this.m_State;
			}
			protected set {
				VehicleMotorState oldValue = this.m_State;
				VehicleMotorState newValue = value;
				// Events fire only on a real change: Will before the assignment, Did after.
				if(oldValue != newValue) {
					if(this.OnVehicleMotorStateWillChange != null) {
						this.OnVehicleMotorStateWillChange(this, oldValue, newValue);
					}
					this.m_State = value;
					if(this.OnVehicleMotorStateDidChange != null) {
						this.OnVehicleMotorStateDidChange(this, oldValue, newValue);
					}
				}
			}
		}

		Touch Touch {
			get {
				if(this.Touches.Count > 0) {
					return this.Touches[this.Touches.Count - 1];
				} else {
					return null;
				}
			}
		}

		public bool TouchEnabled {
			get {
				return this.m_TouchEnabled;
			}
			set {
				if(this.m_TouchEnabled != value) {
					this.m_TouchEnabled = value;
					if(!this.m_TouchEnabled) {
						// Cancels touches newest first. Remove ensures the loop advances even if
						// the cancel path kept the touch.
						while(this.Touches.Count > 0) {
							Touch touch = this.Touches[this.Touches.Count - 1];
							this.OnTouchCancelled(touch);
							this.Touches.Remove(touch);
						}
					}
				}
			}
		}

		List<Touch> Touches {
			get {
				if(this.m_Touches == null) {
					this.m_Touches = new List<Touch>();
				}
				return this.m_Touches;
			}
		}

		public VehicleController Vehicle {
			get {
				if (m_Vehicle == null) {
					m_Vehicle = this.GetComponent<VehicleController>();
				}
				return m_Vehicle;
			}
		}

		void Awake() {
			this.TouchEnabled = true;
		}

		void OnDisable() {
			if(TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Remove(this);
			}
			// Forces Off, stops any pending TurnOnAsync, and drops held touches.
			this.State = VehicleMotorState.Off;
			this.StopAllCoroutines();
			this.Touches.Clear();
			this.IsDragging = false;
		}

		void OnEnable() {
			if(TouchDispatcher.Instance) {
				TouchDispatcher.Instance.Add(this, -2, true);
			}
			// Becomes Neutral after one second if still Off.
			this.TurnOn(1f);
		}

		public void Brake(float input) {
			this.Direction = GetDirection(input);
			this.Input = Mathf.Clamp(input, -1f, 1f);
			this.State = VehicleMotorState.Brake;
		}

		public void Gas(float input) {
			this.Direction = GetDirection(input);
			this.Input = Mathf.Clamp(input, -1f, 1f);
			this.State = VehicleMotorState.Gas;
		}

		public void Neutral() {
			this.Direction = 0;
			this.Input = 0;
			this.State = VehicleMotorState.Neutral;
		}

		public void TurnOff() {
			this.Direction = 0;
			this.Input = 0;
			this.State = VehicleMotorState.Off;
		}

		public void TurnOn(float delay) {
			this.StopAllCoroutines();
			this.StartCoroutine(this.TurnOnAsync(delay));
		}

		bool OnTouch(Touch touch, TouchPhase phase) {
			float newInput = this.GetInput(touch);
			float vehicleVelocity = this.Vehicle.Rigidbody.velocity.x;
			int newDirection = this.GetDirection(newInput);
			int vehicleDirection = this.GetDirection(vehicleVelocity);

			if(phase == TouchPhase.Began) {

				// Minimum amount the van can be moving and still "stop" before braking.
				float stopThreshold = 1f;

				VehicleMotorState state = VehicleMotorState.Neutral;
				// Middle zone gives Neutral; the same direction or speed below 1 gives Gas;
				// otherwise Brake.
				if(newDirection == 0) {
					state = VehicleMotorState.Neutral;
				} else if(newDirection == vehicleDirection || Mathf.Abs(vehicleVelocity) < stopThreshold) {
					state = VehicleMotorState.Gas;
				} else if(newDirection != vehicleDirection) {
					state = VehicleMotorState.Brake;
				}

				this.Direction = newDirection;
				this.Input = newInput;
				this.State = state;

				// Ending a touch re-sends the next touch as Began, so this check stops it from
				// being added twice.
				if(!this.Touches.Contains(touch)) {
					this.Touches.Add(touch);
				}
				return true;
			}

			// Check if vehicle is committed and limit changes in direction.
			// If changing directions would switch states, then do nothing,
			// because we don't want to cancel a brake to gas, for example.
			if(phase == TouchPhase.Moved && touch == this.Touch) {
				if(this.State == VehicleMotorState.Gas) {
					if(this.State != VehicleMotorState.Brake && newDirection != 0 && newDirection != this.Direction) {
						this.State = VehicleMotorState.Brake;
					}
				} else {
					if(this.State != VehicleMotorState.Gas && newDirection != 0 && newDirection != this.Direction) {
						this.State = VehicleMotorState.Gas;
					}
				}
				// A move into the middle zone keeps the state but zeroes Input and Direction.
				this.Direction = newDirection;
				this.Input = newInput;
			}

			// State should return to neutral when there are no touches,
			// or if it's done braking or gassing.
			if(phase == TouchPhase.Ended || phase == TouchPhase.Cancelled) {
				// Only the active touch resets to Neutral. The next touch is then re-evaluated,
				// and on cancel the cascade cancels every held touch.
				if(touch == this.Touch) {
					this.Input = 0;
					this.Direction = 0;
					this.State = VehicleMotorState.Neutral;
				}
				this.Touches.Remove(touch);
				if(this.Touch != null) {
					this.OnTouch(this.Touch, phase == TouchPhase.Cancelled ? TouchPhase.Cancelled : TouchPhase.Began);
				}
			}
			// Only Began reports the touch as handled.
			return false;
		}

		public bool OnTouchBegan(Touch touch) {
			// New touches are ignored while dragging.
			if(this.TouchEnabled && !this.IsDragging) {
				return this.OnTouch(touch, TouchPhase.Began);
			} else {
				return false;
			}
		}

		public void OnTouchMoved(Touch touch) {
			if(this.Touch == touch && this.IsDragging) {
				this.Drag.OnTouchMoved(touch);
			} else if(this.Touch == touch && this.Drag.OnTouchBegan(touch)) {
				this.IsDragging = true;
				this.Input = 0;
				this.Direction = 0;
				this.State = VehicleMotorState.Neutral;
			} else {
				this.OnTouch(touch, TouchPhase.Moved);
			}
		}

		public void OnTouchEnded(Touch touch) {	
			if(this.Touch == touch && this.IsDragging) {
				this.Drag.OnTouchEnded(touch);
				this.IsDragging = false;
			}	
			this.OnTouch(touch, TouchPhase.Ended);
		}

		public void OnTouchCancelled(Touch touch) {
			if(this.Touch == touch && this.IsDragging) {
				this.Drag.OnTouchCancelled(touch);
				this.IsDragging = false;
			}
			this.OnTouch(touch, TouchPhase.Cancelled);
		}

		public int GetDirection(float value) {
			// Mathf.Sign returns 1 for zero, so zero is handled explicitly.
			return (int)(value != 0 ? UnityEngine.Mathf.Sign(value) : 0);
		}

		public float GetInput(Touch touch) {
			if(touch != null) {
				Vector2 position = touch.Position;
				float halfWidth = UnityEngine.Screen.width * 0.5f;
				// Maps x to -1..1 around screen centre. The inner 0.1 is neutral and the outer 0.1
				// saturates. Example: width 1000, x 800 gives 0.6, then (0.6 - 0.1) / 0.8 = 0.625.
				float input = (position.x - halfWidth) / halfWidth;
				input = Mathf.Clamp(input, -1f, 1f);
				float neutralArea = 0.1f;
				float remainder = 1f - neutralArea - 0.1f;

				return Mathf.Clamp(Mathf.Abs(input) - neutralArea, 0f, remainder) / remainder * Mathf.Sign(input);
			} else {
				return 0f;
			}
		}

		System.Collections.IEnumerator TurnOnAsync(float delay) {
			yield return new WaitForSeconds(delay);
			if(this.State == VehicleMotorState.Off) {
				this.State = VehicleMotorState.Neutral;
			}
		}
	}
}
