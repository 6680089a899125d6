/*
 * Steers a vehicle along x to a target point without touch input. DriveTo disables touch and drag,
 * then starts a coroutine that runs after each physics step, predicts the next x and picks gas,
 * brake or neutral so the car stops at the target at the configured deceleration. Disable stops
 * all coroutines and restores input. Two test coroutines measure braking and coasting deceleration
 * and log the results.
 */
using UnityEngine;

namespace RoadTrip.Driving
{
	public class AutoPilot : MonoBehaviour, PelneTra.ISingleTouchObserver
	{
		/// <summary>
		/// Assumed stopping rate in m/s/s that decides when to stop accelerating;
		/// TestMaxSpeedBraking logs a measured value in the same units.
		/// </summary>
		[Tooltip("The closer this is to the actual value, the better the driving will appear")]
		[Range(1.0f, 20.0f)]
		[SerializeField()]
		protected float m_brakingDeceleration;

		Transform m_transform;
		VehicleMotor m_motor;
		VehicleController m_vehicleController;

		public float BrakingDeceleration { get { return m_brakingDeceleration; } }

		public bool IsDriveToComplete { get; protected set; }

		public Vector3 TargetPoint { get; protected set; }

		public float TargetSpeed { get; protected set; }

		public Transform Transform { get { if(!m_transform) { m_transform = GetComponent<Transform>(); } return m_transform; } }

		public VehicleMotor Motor { get { if(!m_motor) { m_motor = GetComponentInChildren<VehicleMotor>(); } return m_motor; } }

		public VehicleController VehicleController { get { if(!m_vehicleController) { m_vehicleController = GetComponentInChildren<VehicleController>(); } return m_vehicleController; } }

		float VehiclePosition { get { return VehicleController.Body.VehicleTransform.position.x; } }

		private Rect GuiRect { get; set; }

		private void Reset()
		{
			m_brakingDeceleration = 11.0f;
		}

		/// <summary>
		/// Input is switched off before the coroutine starts, so touch and drag don't act alongside
		/// the autopilot; only position.x is used.
		/// </summary>
		public void DriveTo(Vector3 position)
		{
			EnableVehicle(false);
			TargetPoint = position;
			StartCoroutine(DoAutoPilot());
		}

		public void Disable()
		{
			StopAllCoroutines();
			EnableVehicle(true);
		}

		System.Collections.IEnumerator DoAutoPilot()
		{
			float maxDeceleration = BrakingDeceleration;
			IsDriveToComplete = false;
			while(true)
			{
				yield return new WaitForFixedUpdate();

				// next position based on reported speed
				float currentSpeed = VehicleController.Rigidbody.velocity.x;
				// Looks one fixed step ahead: at 8 m/s and a 0.02 s step, the car is judged 0.16 m
				// past its current x.
				float nextPosition = VehiclePosition + currentSpeed * Time.fixedDeltaTime;
				float distance = TargetPoint.x - nextPosition;

				// Arrived at TargetPoint?
				if(Mathf.Abs(distance) < 0.2f)
				{
					// Within 0.2 m the car brakes fully; the motor turns off and the drive counts
					// as complete only once speed drops under 0.005, and the loop keeps running
					// until Disable.
					Motor.Brake(1.0f);
					if(Mathf.Abs(currentSpeed) < 0.005f)
					{
						Motor.TurnOff();
						IsDriveToComplete = true;
					}
					continue;
				}

				// Not arrived.
				IsDriveToComplete = false;

				// Overshot?
				if(Mathf.Sign(distance * currentSpeed) < 0.0f && Mathf.Abs(distance) > 1.0f && Mathf.Abs(currentSpeed) > 0.1f)
				{
					// Moving away from the target while more than 1 m off and faster than 0.1 m/s,
					// so the car brakes before heading back.
					Motor.Brake(1.0f);
					continue;
				}

				// Set the speed based on  stopping at the target with constant decel.
				float timeToTargetAtCurrentSpeed;
				if(currentSpeed != 0.0f)
				{
					timeToTargetAtCurrentSpeed = Mathf.Abs(distance / currentSpeed);
				}
				else
				{
					// Zero speed gets 10000 s, which puts a stopped car in the accelerate branch.
					timeToTargetAtCurrentSpeed = 10000.0f;
				}
				float deltaSpeed = TargetSpeed - VehicleController.Rigidbody.velocity.x;
				// With TargetSpeed at its default 0, this is the time to stop: 5 m/s at 11 m/s/s
				// gives about 0.45 s.
				float decelTime = Mathf.Abs(deltaSpeed / maxDeceleration);

				if(timeToTargetAtCurrentSpeed > decelTime)
				{
					// Gas scales with spare time: 10 m ahead at 5 m/s is 2 s, less 0.45 s leaves
					// 1.55 s, InverseLerp gives 0.775 and power about 0.79 toward the target.
					float motorPower = Mathf.Lerp(0.05f, 1.0f, Mathf.InverseLerp(0.0f, 2.0f, timeToTargetAtCurrentSpeed - decelTime));
					Motor.Gas(Mathf.Sign(distance) * motorPower);
				}
				else
				{
					if(timeToTargetAtCurrentSpeed < 0.5f)
					{
						// Brake rises from 0.25 at 0.5 s to full at 0.1 s; 0.3 s gives 0.625.
						float brakePower = Mathf.Lerp(0.25f, 1.0f, Mathf.InverseLerp(0.5f, 0.1f, timeToTargetAtCurrentSpeed));
						Motor.Brake(brakePower);
					}
					else
					{
						Motor.Neutral();
					}
				}
			}
		}

		void EnableVehicle(bool enable)
		{
			Motor.TouchEnabled = enable;
			this.VehicleController.RigidbodyDrag.enabled = enable;
		}

		/// <summary>
		/// Ten trials from the same start: about 3 s of full gas, since startTime is taken before
		/// the 1 s wait, then full brake until speed is under 0.01, logging each deceleration and
		/// the average.
		/// </summary>
		System.Collections.IEnumerator TestMaxSpeedBraking()
		{
			EnableVehicle(false);

			Vector2 startPosition = this.VehicleController.GetPosition();

			float sumDecel = 0.0f;
			for(int i = 0; i < 10; ++i)
			{
				float startTime = Time.fixedTime;
				this.VehicleController.SetPosition(startPosition);
				yield return new WaitForSeconds(1.0f);
				yield return new WaitForFixedUpdate();
				while((Time.fixedTime - startTime) < 4.0f)
				{
					Motor.Gas(1.0f);
					yield return new WaitForFixedUpdate();
				}
				float topSpeed = this.VehicleController.Rigidbody.velocity.x;

				float brakeStartTime = Time.fixedTime;
				float brakeStartPosition = VehiclePosition;
				while(Mathf.Abs(this.VehicleController.Rigidbody.velocity.x) > 0.01f)
				{
					Motor.Brake(1.0f);
					yield return new WaitForFixedUpdate();
				}

				float brakeEndTime = Time.fixedTime;
				float brakeEndPosition = VehiclePosition;

				float decel = topSpeed / (brakeEndTime - brakeStartTime);
				sumDecel += decel;
				Debug.Log(string.Format("Max Speed {0}m/s, brake time:{1}s, Decel:{2}m/s/s, brake distance:{3}m", topSpeed, brakeEndTime - brakeStartTime, decel, brakeEndPosition - brakeStartPosition), this);
			}

			Debug.Log(string.Format("{2}: Average Decel over {0} trials : {1} m/s/s", 10, sumDecel / 10.0f, this.VehicleController.name), this);

			EnableVehicle(true);
		}

		System.Collections.IEnumerator TestMaxSpeedCoasting()
		{
			float startTime = Time.fixedTime;

			EnableVehicle(false);

			yield return new WaitForFixedUpdate();
			while((Time.fixedTime - startTime) < 3.0f)
			{
				Motor.Gas(1.0f);
				yield return new WaitForFixedUpdate();
			}
			float topSpeed = this.VehicleController.Rigidbody.velocity.x;

			float brakeStartTime = Time.fixedTime;
			float brakeStartPosition = VehiclePosition;
			while(Mathf.Abs(this.VehicleController.Rigidbody.velocity.x) > 0.01f)
			{
				Motor.Neutral();
				yield return new WaitForFixedUpdate();
			}

			float brakeEndTime = Time.fixedTime;
			float brakeEndPosition = VehiclePosition;

			Debug.Log(string.Format("Max Speed {0}m/s, neutral time:{1}s, Decel:{2}m/s/s, coasting distance:{3}m", topSpeed, brakeEndTime - brakeStartTime, topSpeed / (brakeEndTime - brakeStartTime), brakeEndPosition - brakeStartPosition), this);

			EnableVehicle(true);
		}

		void DrawDebugX(Vector3 p)
		{
			Debug.DrawLine(p + new Vector3(0, 1, 0), p - new Vector3(0, 1, 0), Color.red);
			Debug.DrawLine(p + new Vector3(1, 0, 0), p - new Vector3(1, 0, 0), Color.red);
		}

		#region ITouchObserver

		/// <summary>
		/// Touch callbacks do nothing, and OnTouchBegan returns false for every touch.
		/// </summary>
		public bool OnTouchBegan(PelneTra.Touch touch)
		{
			return false;
		}

		public void OnTouchMoved(PelneTra.Touch touch)
		{
		}

		public void OnTouchEnded(PelneTra.Touch touch)
		{
		}

		public void OnTouchCancelled(PelneTra.Touch touch)
		{
		}

		#endregion
	}
}
