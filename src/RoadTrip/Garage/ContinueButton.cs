using JalteTra;
using PelneTra;
using RoadTrip.Driving;
using TalsaVio;
using UnityEngine;

namespace RoadTrip.Garage
{
	/// <summary>
	/// A button that stays hidden until it appears, bouncing in, and then takes taps through its
	/// TouchArea. In the garage, a tap that lifts on the button plays "Tap", bounces it and picks the
	/// vehicle at the centre of the garage's row; the exit buttons that build on it handle taps their own way.
	/// </summary>
	public class ContinueButton : MonoBehaviour
	{
		#region Member Variables

		[System.NonSerialized] protected AudioSet m_AudioSet;
		[System.NonSerialized] protected BounceScaleBehaviour m_Bounce;
		[System.NonSerialized] protected bool m_IsShowing;
		/// <summary>
		/// Scale from Awake. Start shrinks the button to zero and Appear brings this scale back.
		/// </summary>
		[System.NonSerialized] protected Vector3 m_Scale;
		[System.NonSerialized] protected TouchArea m_TouchArea;
		[System.NonSerialized] protected TouchAreaObserver m_TouchAreaObserver;

		#endregion

		#region Properties

		public AudioSet AudioSet
		{
			get
			{
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		public BounceScaleBehaviour Bounce
		{
			get
			{
				// Found or added, so this never returns null while the object lives.
				if (!m_Bounce) m_Bounce = GetComponent<BounceScaleBehaviour>();
				if (!m_Bounce) m_Bounce = gameObject.AddComponent<BounceScaleBehaviour>();
				return m_Bounce;
			}
		}

		public PelneTra.Touch Touch { get; protected set; }

		public TouchArea TouchArea
		{
			get
			{
				if (!m_TouchArea) m_TouchArea = GetComponent<TouchArea>();
				if (!m_TouchArea) m_TouchArea = gameObject.AddComponent<TouchArea>();
				return m_TouchArea;
			}
		}

		public TouchAreaObserver TouchAreaObserver
		{
			get
			{
				if (!m_TouchAreaObserver) m_TouchAreaObserver = GetComponent<TouchAreaObserver>();
				if (!m_TouchAreaObserver) m_TouchAreaObserver = gameObject.AddComponent<TouchAreaObserver>();
				return m_TouchAreaObserver;
			}
		}

		#endregion

		#region Class Methods

		/// <summary>
		/// Shows the button with a bounce and lets it take touches.
		/// </summary>
		public void Appear()
		{
			// A second call does nothing and does not bounce again.
			if (m_IsShowing)
			{
				return;
			}
			m_IsShowing = true;
			transform.localScale = m_Scale;
			TouchArea.enabled = true;
			Bounce.Init();
			Bounce.Trigger();
		}

		/// <summary>
		/// Hands the garage the vehicle at the centre of its row; false outside a garage.
		/// </summary>
		private bool SelectVehicle()
		{
			SceneController garage = GetComponentInParent<SceneController>();
			// Null when there is no SceneController above or its row has no vehicles.
			VehicleController vehicle = garage ? garage.ScrollArea.CurrentVehicle : null;
			if (!vehicle)
			{
				return false;
			}
			garage.OnVehicleSelected(vehicle);
			return true;
		}

		protected virtual void OnTouchDown(TouchArea touchArea, PelneTra.Touch touch)
		{
			// Only the first finger down is kept. Others are ignored until it lifts or is
			// cancelled.
			Touch = Touch ?? touch;
		}

		protected virtual void OnTouchUp(TouchArea touchArea, PelneTra.Touch touch)
		{
			if (touch != Touch)
			{
				return;
			}
			// Cleared before the hit test, so a lift off the button also ends the touch.
			Touch = null;
			if (TouchArea.HitTest(touch.Position))
			{
				AudioSet.Play("Tap");
				Bounce.Trigger();
				// Stays enabled when nothing was selected, so the player can tap again. It is off
				// after a selection, so it cannot fire twice.
				TouchArea.enabled = !SelectVehicle();
			}
		}

		protected virtual void OnTouchCancelled(TouchArea touchArea, PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				Touch = null;
			}
		}

		#endregion

		#region MonoBehaviour Methods

		private void Awake()
		{
			m_Scale = transform.localScale;
		}

		protected virtual void Start()
		{
			TouchAreaObserver.TouchDownDelegate = OnTouchDown;
			TouchAreaObserver.TouchUpDelegate = OnTouchUp;
			TouchAreaObserver.TouchCancelledDelegate = OnTouchCancelled;

			// Skipped if Appear already ran, so an early Appear is not undone.
			if (!m_IsShowing)
			{
				transform.localScale = Vector3.zero;
				TouchArea.enabled = false;
			}
		}

		#endregion
	}
}
