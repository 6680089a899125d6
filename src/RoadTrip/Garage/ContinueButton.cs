using JalteTra;
using PelneTra;
using TalsaVio;
using UnityEngine;

namespace RoadTrip.Garage
{
	/// <summary>
	/// A button that stays hidden until it appears, bouncing in, and then takes taps through its
	/// TouchArea: the touch handlers are the subclasses' to fill.
	/// </summary>
	public class ContinueButton : MonoBehaviour
	{
		#region Member Variables

		[System.NonSerialized] protected AudioSet m_AudioSet;
		[System.NonSerialized] protected BounceScaleBehaviour m_Bounce;
		[System.NonSerialized] protected bool m_IsShowing;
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
				m_Bounce = m_Bounce ?? GetComponent<BounceScaleBehaviour>() ?? gameObject.AddComponent<BounceScaleBehaviour>();
				return m_Bounce;
			}
		}

		public PelneTra.Touch Touch { get; protected set; }

		public TouchArea TouchArea
		{
			get
			{
				m_TouchArea = m_TouchArea ?? GetComponent<TouchArea>() ?? gameObject.AddComponent<TouchArea>();
				return m_TouchArea;
			}
		}

		public TouchAreaObserver TouchAreaObserver
		{
			get
			{
				m_TouchAreaObserver = m_TouchAreaObserver ?? GetComponent<TouchAreaObserver>() ?? gameObject.AddComponent<TouchAreaObserver>();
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

		protected virtual void OnTouchDown(TouchArea touchArea, PelneTra.Touch touch)
		{
		}

		protected virtual void OnTouchUp(TouchArea touchArea, PelneTra.Touch touch)
		{
		}

		protected virtual void OnTouchCancelled(TouchArea touchArea, PelneTra.Touch touch)
		{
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

			if (!m_IsShowing)
			{
				transform.localScale = Vector3.zero;
				TouchArea.enabled = false;
			}
		}

		#endregion
	}
}
