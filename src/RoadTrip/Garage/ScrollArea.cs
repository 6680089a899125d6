using System.Collections;
using PelneTra;
using RoadTrip.Driving;
using SagoEasing;
using UnityEngine;

namespace RoadTrip.Garage
{
	/// <summary>
	/// The row of vehicles in the garage. The vehicles stand parked in it: the parts that drive them
	/// on the road are off and they do not fall. While it takes touches, a finger drags the row
	/// sideways, and when the finger lifts the row settles with the nearest vehicle at the centre,
	/// the place where the row itself stood when the scene began.
	/// </summary>
	public class ScrollArea : MonoBehaviour, ISingleTouchObserver
	{
		#region Constants

		private const int TouchPriority = -1;

		private const float SettleDuration = 0.3f;

		#endregion

		#region Member Variables

		/// <summary>
		/// World x of the row at Awake. The vehicle nearest this x is the current one.
		/// </summary>
		[System.NonSerialized] protected float m_Center;
		[System.NonSerialized] protected PelneTra.Touch m_Touch;
		[System.NonSerialized] protected bool m_TouchEnabled;
		[System.NonSerialized] protected VehicleController[] m_Vehicles;

		#endregion

		#region Properties

		/// <summary>
		/// The vehicle nearest the centre of the row.
		/// </summary>
		public VehicleController CurrentVehicle
		{
			get
			{
				VehicleController nearest = null;
				foreach (VehicleController vehicle in Vehicles)
				{
					// Strict less-than keeps the earlier vehicle on a tie. No vehicles gives null.
					if (!nearest || Mathf.Abs(vehicle.transform.position.x - m_Center) < Mathf.Abs(nearest.transform.position.x - m_Center))
					{
						nearest = vehicle;
					}
				}
				return nearest;
			}
		}

		public bool TouchEnabled
		{
			get { return m_TouchEnabled; }
			set
			{
				m_TouchEnabled = value;
				// Enabling while inactive only records the flag, and OnEnable registers later.
				if (value && isActiveAndEnabled)
				{
					TouchDispatcher.Instance.Add(this, TouchPriority, true);
				}
				else if (!value)
				{
					TouchDispatcher.Instance.Remove(this);
					m_Touch = null;
				}
			}
		}

		private VehicleController[] Vehicles
		{
			get
			{
				// Includes inactive children and is read once, so vehicles added later are not in
				// the row.
				m_Vehicles = m_Vehicles ?? GetComponentsInChildren<VehicleController>(true);
				return m_Vehicles;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Switches off what drives a vehicle on the road, as there is no road or driving scene here,
		/// and holds its bodies still. Its body, its art and its sounds go on.
		/// </summary>
		private static void Park(VehicleController vehicle)
		{
			vehicle.enabled = false;
			vehicle.Motor.enabled = false;
			vehicle.RigidbodyDrag.enabled = false;
			foreach (VehicleWheel wheel in vehicle.Wheels)
			{
				wheel.enabled = false;
			}
			foreach (Rigidbody2D body in vehicle.GetComponentsInChildren<Rigidbody2D>(true))
			{
				// Kinematic with zero velocity, so neither gravity nor leftover speed moves a
				// parked vehicle.
				body.isKinematic = true;
				body.velocity = Vector2.zero;
				body.angularVelocity = 0f;
			}
		}

		/// <summary>
		/// Where the row stands, left or right, with the vehicle at the centre.
		/// </summary>
		private float RowPositionCentering(VehicleController vehicle)
		{
			// Example: row at 2, centre 0 and vehicle at 6 give -4. Moving the row by -6 puts the
			// vehicle at 0.
			return transform.position.x + m_Center - vehicle.transform.position.x;
		}

		/// <summary>
		/// Moves the row sideways, no further than puts its first or last vehicle at the centre.
		/// </summary>
		private void MoveRowTo(float x)
		{
			float min = float.PositiveInfinity;
			float max = float.NegativeInfinity;
			foreach (VehicleController vehicle in Vehicles)
			{
				min = Mathf.Min(min, RowPositionCentering(vehicle));
				max = Mathf.Max(max, RowPositionCentering(vehicle));
			}
			Vector3 position = transform.position;
			// Example: centre 0, row at 0 and vehicles at 0 and 10 give a range of -10 to 0.
			position.x = Mathf.Clamp(x, min, max);
			transform.position = position;
		}

		private IEnumerator SettleAsync()
		{
			VehicleController vehicle = CurrentVehicle;
			if (!vehicle)
			{
				yield break;
			}
			Vector3 initial = transform.position;
			Vector3 target = initial + Vector3.right * (RowPositionCentering(vehicle) - initial.x);
			// Ends before the ease reaches 1, so the line after the loop lands exactly on the
			// target.
			for (float elapsed = 0f; elapsed < SettleDuration; elapsed += Time.deltaTime)
			{
				transform.position = Cubic.EaseOut(initial, target, elapsed / SettleDuration);
				yield return null;
			}
			transform.position = target;
		}

		private float WorldX(Vector2 screenPosition)
		{
			Camera camera = Camera.main;
			return camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, transform.position.z - camera.transform.position.z)).x;
		}

		#endregion

		#region ISingleTouchObserver Methods

		public bool OnTouchBegan(PelneTra.Touch touch)
		{
			if (m_Touch != null)
			{
				return false;
			}
			m_Touch = touch;
			// Stops a settle in progress so the finger takes the row where it is.
			StopAllCoroutines();
			return true;
		}

		public void OnTouchMoved(PelneTra.Touch touch)
		{
			if (touch == m_Touch)
			{
				// Moves by the finger's world movement this frame, so the row keeps its offset
				// from the finger.
				MoveRowTo(transform.position.x + WorldX(touch.Position) - WorldX(touch.PreviousPosition));
			}
		}

		public void OnTouchEnded(PelneTra.Touch touch)
		{
			if (touch == m_Touch)
			{
				m_Touch = null;
				StartCoroutine(SettleAsync());
			}
		}

		public void OnTouchCancelled(PelneTra.Touch touch)
		{
			OnTouchEnded(touch);
		}

		#endregion

		#region MonoBehaviour Methods

		private void Awake()
		{
			m_Center = transform.position.x;
		}

		private void OnEnable()
		{
			if (m_TouchEnabled && TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this, TouchPriority, true);
			}
		}

		private void OnDisable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this);
			}
			m_Touch = null;
		}

		private void Start()
		{
			foreach (VehicleController vehicle in Vehicles)
			{
				Park(vehicle);
			}
		}

		#endregion
	}
}
