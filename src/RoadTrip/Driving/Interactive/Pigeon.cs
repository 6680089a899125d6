/*
 * Animates a pigeon that flies off when the vehicle approaches and later respawns. Standing waits
 * for the vehicle, and Takeoff plays the takeoff animation while an observer callback launches the
 * bird on LiftOffFrame. Flying keeps moving it. Reset hides it at its start position until the
 * main camera is more than 8 units away. Velocity and Acceleration are shared by SetState, the
 * jump callback and UpdatePosition.
 */
using UnityEngine;
using MelvoRo;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// Pigeon.
	/// </summary>
	public class Pigeon : MonoBehaviour
	{
		[SerializeField] protected float m_reactionDistance; 
		/// <summary>
		/// Gets the reaction radius.
		/// </summary>
		/// <value>The reaction radius.</value>
		protected float ReactionDistance { get { return m_reactionDistance; } }

		[SerializeField] protected GameObject m_feathersPrefab; 
		/// <summary>
		/// Gets the feathers prefab.
		/// </summary>
		/// <value>The feathers prefab.</value>
		protected GameObject FeathersPrefab { get { return m_feathersPrefab; } }

		/// <summary>
		/// Frame of the take off animation to launch the pigeon from
		/// </summary>
		[SerializeField] protected int m_liftOffFrame;
		/// <summary>
		/// Gets the lift off frame.
		/// </summary>
		/// <value>The lift off frame.</value>
		protected int LiftOffFrame { get { return m_liftOffFrame; } }

		#region private members
		
		// transform...
		private Transform m_transform;
		private MeshAnimatorMultiplexer m_animationMux;
		private const string ANIM_NONE = "None";
		private const string ANIM_STANDINGLOOP = "Idle";
		private const string ANIM_TAKEOFF = "Takeoff";
		private const string ANIM_FLYINGLOOP = "FlyingLoop";
		
		#endregion
		
		#region enums
		
		/// <summary>
		/// State of the pigeon
		/// </summary>
		protected enum State
		{
			Unknown,
			Standing,
			Takeoff,
			Flying,
			Reset,
			Die
		};
		
		#endregion
		
		#region properties
		
		protected State CurrentState { get; set; }
		protected float CurrentStateStartTime { get; set; }
		
		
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
		
		/// <summary>
		/// Gets the animation multiplexer.
		/// </summary>
		/// <value>The animation.</value>
		public MeshAnimatorMultiplexer AnimationMux
		{
			get
			{
				if (!m_animationMux) m_animationMux = GetComponentInChildren<MeshAnimatorMultiplexer>();
				return m_animationMux;
			}
		}

		protected Vector2 Velocity { get; set; }
		protected Vector2 Acceleration { get; set; }
		
		protected MeshAnimator CurrentAnimator { get; set; }
		protected MeshAnimator FeathersAnimator { get; set; }
		/// <summary>
		/// +1 or -1, chosen from the y rotation when entering Standing; it scales the horizontal
		/// launch speed and acceleration.
		/// </summary>
		protected float DirectionX { get; set; }

		protected Vector3 StartingPosition { get; set; }
		
#endregion
		
		/// <summary>
		/// Editor reset defaults: reaction radius 2 and lift-off on animation frame 4.
		/// </summary>
		void Reset()
		{
			m_reactionDistance = 2;
			m_liftOffFrame = 4;
		}
		
		/// <summary>
		/// Start()
		/// </summary>
		void Start ()
		{
			StartingPosition = Transform.position;
			SetState(State.Standing);
		}
		
		/// <summary>
		/// Update()
		/// </summary>
		void Update ()
		{
			switch (CurrentState)
			{
				case State.Unknown: 
				{
					SetState(State.Standing);
				}
				break;
				
				case State.Standing:
				{
					if (VehicleController.Current)
					{
						Vector2 delta = VehicleController.Current.Body.VehicleTransform.position -  Transform.position;
						if (delta.sqrMagnitude < ReactionDistance*ReactionDistance)
						{
							SetState(State.Takeoff);
						}
					}
				}
				break;
				
				case State.Takeoff:
				{
					UpdatePosition();
					
					if (CurrentAnimator.IsComplete)
					{
						SetState(State.Flying);
					}
				}
				break;
				
				case State.Flying:
				{
					UpdatePosition();
					
					// Leaves Flying only when the animator is no longer visible, at least 5
					// seconds have passed in Flying, and no feathers animation is playing; a
					// destroyed or absent feathers animator counts as null.
					if (!CurrentAnimator.IsVisible && Time.time - CurrentStateStartTime > 5.0f)
					{
						if (FeathersAnimator == null || !FeathersAnimator.IsPlaying)
						{
							SetState(State.Reset);
						}
					}
				}
				break;
				
				case State.Reset:
				{
					// Distance to the main camera in the x-y plane; the hidden pigeon stands again
					// only once the camera is over 8 units away.
					if (((Vector2)Camera.main.transform.position - (Vector2)Transform.position).magnitude > 8.0f)
					{
						SetState(State.Standing);
					}
				}
				break;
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
			CurrentStateStartTime = Time.time;
			
			switch (CurrentState)
			{
				case State.Unknown:
				{
					// Do Nothing...
				}
				break;
				
				case State.Standing:
				{
					// eulerAngles.y is reported between 0 and 360, so 0 gives +1, while both 180
					// and 270 give -1.
					if (Mathf.Abs(Transform.eulerAngles.y) < 90.0f)
					{
						DirectionX = 1.0f;
					}
					else
					{
						DirectionX = -1.0f;
					}

					// Standing
					CleanUpFeathers();
					// Motion is cleared so a respawned bird does not keep its flight velocity.
					Velocity = Vector2.zero;
					Acceleration = Vector2.zero;
					CurrentAnimator = AnimationMux.GetAnimator(ANIM_STANDINGLOOP);
					AnimationMux.Solo(CurrentAnimator);
				}
				break;
				
				case State.Takeoff:
				{
					// Takeoff
					Velocity = Vector2.zero;
					// Zeroed so the bird stays put during takeoff until the lift-off frame sets
					// its launch motion.
					Acceleration = Vector2.zero;

					CurrentAnimator = AnimationMux.GetAnimator(ANIM_TAKEOFF);
					AnimationMux.Solo(CurrentAnimator);
					CurrentAnimator.Play();
					
					// Observe so we can apply a velocity at certain time...
					MeshAnimatorObserver observer = CurrentAnimator.GetComponent<MeshAnimatorObserver>();
					observer = observer ? observer : CurrentAnimator.gameObject.AddComponent<MeshAnimatorObserver>();
					// Removing before adding keeps exactly one subscription, however many times
					// the pigeon takes off.
					observer.JumpDelegate -= OnMeshAnimatorJump;
					observer.JumpDelegate += OnMeshAnimatorJump;

					// Setup Feathers
					if (FeathersPrefab)
					{
						GameObject feathers = Instantiate(FeathersPrefab, base.transform.position, base.transform.rotation);
						// Parented to the root of the hierarchy rather than to the pigeon, so the
						// feathers stay where the takeoff began.
						feathers.transform.parent = Transform.root;
						FeathersAnimator = feathers.GetComponent<MeshAnimator>();
					}
				}
				break;
				
				case State.Flying:
				{
					// Flying
					CurrentAnimator = AnimationMux.GetAnimator(ANIM_FLYINGLOOP);
					AnimationMux.Solo(CurrentAnimator);
				}
				break;
				
				case State.Reset:
				{
					// Reset (Invisible)
					CurrentAnimator = AnimationMux.GetAnimator(ANIM_NONE);
					AnimationMux.Solo(CurrentAnimator);

					// Reset position
					Transform.position = StartingPosition;
				}
				break;
				
				case State.Die:
				{
					CleanUpFeathers();
					Destroy(gameObject);
				}
				break;
			}
		}
		
		private void UpdatePosition()
		{
			// Velocity is updated before position. With velocity (0.7, 1), acceleration (0.5,
			// 1.25) and dt 0.02, velocity becomes (0.71, 1.025) and the bird moves by about
			// (0.0142, 0.0205).
			Velocity += Acceleration * Time.deltaTime;
			Transform.position += (Vector3)(Velocity * Time.deltaTime);
		}
		
		protected void OnMeshAnimatorJump(MeshAnimator animator)
		{
			// Only the current takeoff animator reaching LiftOffFrame launches the bird; other
			// frames, animators and states are ignored.
			if (CurrentState == State.Takeoff && animator == CurrentAnimator && animator.CurrentIndex == LiftOffFrame)
			{
				// x lies between 0.5 and 1. If both random draws are 0.4 and DirectionX is +1, the
				// bird launches at (0.7, 1) and accelerates at (0.5, 1.2).
				float x = 0.5f*(Random.value+1);
				Velocity = new Vector2(DirectionX*x, 1.0f);
				Acceleration = new Vector2(DirectionX*0.5f, 1.0f + 0.5f*Random.value);
			}
		}

		private void CleanUpFeathers()
		{
			// Unity's bool test is false for a destroyed object, so a second call after the
			// feathers are gone does nothing.
			if (FeathersAnimator)
			{
				Destroy(FeathersAnimator.gameObject);
			}	
		}
	}
}
