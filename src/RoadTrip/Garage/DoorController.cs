/*
 * Moves a garage door between a closed and an open position, with an optional delay and an eased
 * animation, and raises events when it starts and finishes opening or closing. Open and Close stop
 * any movement already running and start a coroutine by name. The coroutine waits for the delay,
 * then sets State to Opening or Closing, moves the transform, and sets State to Open or Closed.
 * Every real State change goes through OnStateDidChange, which raises the matching event. The
 * first change out of Uninitialized, made in Start, only computes the two positions from the
 * "GarageMask" renderer bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalteTra;
using SagoEasing;
using SagoNavigation;

namespace RoadTrip.Garage
{
	public class DoorController : MonoBehaviour
	{
		public delegate void EventHandler(DoorController door);

		private struct AsyncOptions
		{
			public bool Animated;

			public float Delay;
		}

		public event EventHandler OnDoorWillOpen;

		public event EventHandler OnDoorDidOpen;

		public event EventHandler OnDoorWillClose;

		public event EventHandler OnDoorDidClose;

		[NonSerialized]
		protected DoorState m_State;

		[NonSerialized]
		protected AudioSet m_AudioSet;

		public Vector3 ClosedPosition { get; protected set; }

		public Vector3 OpenPosition { get; protected set; }

		public DoorState State
		{
			get
			{
				return m_State;
			}
			// Assigning the current value does nothing, so handlers are not called twice for the
			// same state.
			protected set
			{
				DoorState oldState = m_State;
				if (oldState != value)
				{
					OnStateWillChange(oldState, value);
					m_State = value;
					OnStateDidChange(oldState, value);
				}
			}
		}

		public AudioSet AudioSet
		{
			get
			{
				// The AudioSet is looked up among the children on first use and then cached.
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		private void Start()
		{
			// This is the change that computes ClosedPosition and OpenPosition, so Open or Close
			// should not run their movement before Start.
			State = DoorState.Closed;
		}

		public void Close(bool animated, float delay)
		{
			if (State != DoorState.Closing && State != DoorState.Closed)
			{
				// Both coroutines are stopped by name before starting a new one, so a close can
				// interrupt an open and the reverse, and only one movement runs at a time.
				StopCoroutine("CloseAsync");
				StopCoroutine("OpenAsync");
				StartCoroutine("CloseAsync", new AsyncOptions
				{
					Animated = animated,
					Delay = delay
				});
			}
		}

		private IEnumerator CloseAsync(AsyncOptions options)
		{
			// State only changes after the delay, so a second Close during the wait passes the
			// guard in Close and restarts the wait.
			if (options.Delay > 0f)
			{
				yield return new WaitForSeconds(options.Delay);
			}
			State = DoorState.Closing;
			Transform doorTransform = base.transform;
			Vector3 initial = doorTransform.position;
			Vector3 target = ClosedPosition;
			if (options.Animated)
			{
				AudioSet.Play("Close");
				float elapsed = 0f;
				float duration = 1.5f;
				// The step is clamped to 0..1, so the last frame lands at 1. For example, with 1.5
				// s duration and 0.5 s elapsed, the step is 0.333.
				while (elapsed < duration)
				{
					elapsed += Time.deltaTime;
					float time = Mathf.Clamp(elapsed / duration, 0f, 1f);
					doorTransform.position = Bounce.EaseOut(initial, target, time);
					yield return null;
				}
			}
			// The final assignment is what moves the door when the close is not animated, because
			// the loop is skipped.
			doorTransform.position = target;
			State = DoorState.Closed;
		}

		public void Open(bool animated, float delay)
		{
			if (State != DoorState.Opening && State != DoorState.Open)
			{
				StopCoroutine("CloseAsync");
				StopCoroutine("OpenAsync");
				StartCoroutine("OpenAsync", new AsyncOptions
				{
					Animated = animated,
					Delay = delay
				});
			}
		}

		private IEnumerator OpenAsync(AsyncOptions options)
		{
			if (options.Delay > 0f)
			{
				yield return new WaitForSeconds(options.Delay);
			}
			State = DoorState.Opening;
			Transform doorTransform = base.transform;
			Vector3 initial = doorTransform.position;
			Vector3 target = OpenPosition;
			if (options.Animated)
			{
				AudioSet.Play("Open");
				float elapsed = 0f;
				float duration = 1.5f;
				while (elapsed < duration)
				{
					elapsed += Time.deltaTime;
					float time = Mathf.Clamp(elapsed / duration, 0f, 1f);
					// Opening uses a cubic ease-in, while closing uses a bounce ease-out.
					doorTransform.position = Cubic.EaseIn(initial, target, time);
					yield return null;
				}
			}
			doorTransform.position = target;
			State = DoorState.Open;
		}

		private void OnStateWillChange(DoorState oldState, DoorState newState)
		{
		}

		private void OnStateDidChange(DoorState oldState, DoorState newState)
		{
			// The first change out of Uninitialized only sets up the positions and raises no
			// event.
			if (oldState == DoorState.Uninitialized)
			{
				InitOpenAndClosedPositions();
				return;
			}
			switch (newState)
			{
			case DoorState.Opening:
				OnOpening();
				break;
			case DoorState.Open:
				OnOpen();
				break;
			case DoorState.Closing:
				OnClosing();
				break;
			case DoorState.Closed:
				OnClosed();
				break;
			}
		}

		private void InitOpenAndClosedPositions()
		{
			GameObject garageMaskObj = GameObject.Find("GarageMask");
			Renderer garageMaskRenderer = (!garageMaskObj) ? null : garageMaskObj.GetComponent<Renderer>();
			// If the mask or its renderer is missing, the method only logs a message, and both
			// positions keep their default zero vector.
			if (!garageMaskRenderer)
			{
				Debug.Log("Could not find garage mask", this);
				return;
			}
			Bounds maskBounds = garageMaskRenderer.bounds;
			Transform doorTransform = base.transform;
			// Closed sits at the bottom edge of the mask bounds and open at the top edge, both
			// centred on x and keeping the door's own z.
			ClosedPosition = new Vector3(maskBounds.center.x, maskBounds.min.y, doorTransform.position.z);
			OpenPosition = new Vector3(maskBounds.center.x, maskBounds.max.y, doorTransform.position.z);
		}

		private void OnOpening()
		{
			// Each event is raised only when it has subscribers.
			if (this.OnDoorWillOpen != null)
			{
				this.OnDoorWillOpen(this);
			}
		}

		private void OnOpen()
		{
			if (this.OnDoorDidOpen != null)
			{
				this.OnDoorDidOpen(this);
			}
		}

		private void OnClosing()
		{
			if (this.OnDoorWillClose != null)
			{
				this.OnDoorWillClose(this);
			}
		}

		private void OnClosed()
		{
			if (this.OnDoorDidClose != null)
			{
				this.OnDoorDidClose(this);
			}
		}
	}
}
