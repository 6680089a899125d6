/*
 * Makes a leaf fall and sway once the vehicle passes under it. Idle waits until the vehicle is
 * within half a unit horizontally. Hit then drifts the leaf down and swings it every frame until
 * it is 4 units below its local origin, where it snaps back and waits again. All motion is per
 * frame, not scaled by Time.deltaTime.
 */
using UnityEngine;
using MelvoRo;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// LeafMove.
	/// </summary>
	public class LeafMove : MonoBehaviour
	{
		#region private members
		
		private float m_Gravity = 0;
		private int m_SwingCounter = 0;
        private int m_SwingLength = 0;
		private float m_SwingAngle = 0;
		private float m_StartAngle = 0;
		private float m_EndAngle = 0;

		// transform...
		private Transform m_transform;
		
		#endregion
		
		#region enums
		
		/// <summary>
		/// State of the leaf
		/// </summary>
		protected enum State
		{
			Unknown,
			Idle,
			Hit
		};
		
		#endregion
		
		#region properties
		

		/// <summary>
		/// Gets the transform.
		/// </summary>
		/// <value>The transform.</value>
		public Transform Transform
		{
			get
			{
				if (!m_transform) m_transform = GetComponent<Transform>();
				return m_transform;
			}
		}
		
		
		protected State CurrentState { get; set; }

		#endregion
		
		
		/// <summary>
		/// Start()
		/// </summary>
		void Start ()
		{	
		  // Picks a random downward step, a swing period of 100 to 299 frames (the int Range
		  // excludes its max), a swing angle between 30 and 45 degrees, and a random starting
		  // side.
		  m_Gravity = Random.Range(-0.005f, -0.02f);
		  m_SwingLength = Random.Range(100, 300);
		  m_SwingAngle = Random.Range(45f, 30f);
		  m_StartAngle = Random.Range(0, 2)==1 ? m_SwingAngle : -m_SwingAngle;
		  m_EndAngle = -m_StartAngle;
		}
		
		/// <summary>
		/// Update()
		/// </summary>
		void Update()
		{
			switch (CurrentState)
			{
				case State.Unknown: 
				{
					SetState(State.Idle);		
				}
				break;
				
				case State.Idle:
				{
					if (VehicleController.Current)
					{  
						float deltaX = Mathf.Abs(VehicleController.Current.Body.VehicleTransform.position.x - Transform.position.x);
					
						if (deltaX < 0.5f)
						{
							SetState(State.Hit);
						
						}
					}
				
				}
				break;
				
				case State.Hit:
				{
					AddGravity();
				    AddSwing();
				    CheckBounds();
				}
				break;
			}
		}

		private void AddGravity()
		{
			// Translate works in local space by default, so the drift follows the leaf's current
			// swing rotation.
			transform.Translate(new Vector3(-0.005f, m_Gravity, 0.0001f));	
			
		}
		
		private void AddSwing()
		{
			if (m_SwingCounter<m_SwingLength)
			{
			   m_SwingCounter++;
			   // time runs from 1/length up to 1. With a length of 200 the angle reaches
			   // m_EndAngle on frame 200; the next frame only resets the counter and swaps the
			   // ends, and then the swing runs back.
			   float time = (float)m_SwingCounter/m_SwingLength;
			   float ang = SagoEasing.Cubic.EaseInOut(m_StartAngle, m_EndAngle, time);
			   transform.eulerAngles = new Vector3(0f, 0f, ang);
			}
			else
			{
			  m_SwingCounter = 0;
			  m_StartAngle = -m_StartAngle;
			  m_EndAngle = -m_EndAngle;
			}
		}
		
		private void CheckBounds()
		{
		  // Only the position is reset; the rotation and the swing counter carry over into the
		  // next fall.
		  if (transform.localPosition.y<-4f) 
		  {
			transform.localPosition = Vector3.zero;
		    SetState(State.Idle);
		  }
		}
		
		/// <summary>
		/// Sets the state.
		/// </summary>
		/// <param name="newState">New state.</param>
		private void SetState(State newState)
		{
			// element check
			if (newState == CurrentState) return;
			
			// set
			CurrentState = newState;
			
			switch (CurrentState)
			{
				case State.Unknown:
				{
					// Do Nothing...
				}
				break;

				case State.Idle:
				{
					// Idle
				}
				break;
				
				case State.Hit:
				{
				  //Hit
				}
				break;
			}
		}
	}
}
