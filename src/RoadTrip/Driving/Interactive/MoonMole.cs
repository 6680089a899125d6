/*
 * Runs a moon mole prop through the same stand-and-hit state machine as the goat, and also plays a
 * PopUp sound each time it is hit. Update checks every frame whether the vehicle is within
 * ReactionDistance. SetState solos the matching animator. The wasHit flag allows one proximity hit
 * per pass of the vehicle, and it is cleared only once the vehicle is farther than both 2 units
 * and ReactionDistance. Taps reach OnTouchDown through an observer added by the TouchArea getter.
 */
using UnityEngine;
using MelvoRo;
using PelneTra;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// MoonMole
	/// </summary>
	public class MoonMole : MonoBehaviour
	{
		/// <summary>
		/// Radius in world units within which the vehicle triggers the hit; it is compared squared.
		/// </summary>
		[SerializeField]
		protected float m_reactionDistance; 
		/// <summary>
		/// Gets the reaction radius.
		/// </summary>
		/// <value>The reaction radius.</value>
		protected float ReactionDistance { get { return m_reactionDistance; } }
		
		#region private members
		
		// transform...
		private Transform m_transform;
		private MeshAnimatorMultiplexer m_animationMux;
		private const string ANIM_NONE = "None";
		private const string ANIM_STANDINGLOOP = "Idle";
		private const string ANIM_HIT = "Hit";
		
		/// <summary>
		/// Set by a proximity hit and cleared by the far-distance check, so a vehicle that stays
		/// close does not keep re-triggering.
		/// </summary>
		private  bool wasHit;
	    private TouchArea m_touchArea;
		#endregion
		
		#region enums
		
		/// <summary>
		/// State of the moon mole
		/// </summary>
		protected enum State
		{
			Unknown,
			Standing,
			Hit,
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
		
		protected MeshAnimator CurrentAnimator { get; set; }
		
		protected Vector3 StartingPosition { get; set; }
	    protected JalteTra.AudioSet m_AudioSet;


		/// <summary>
		/// Lazily created on the first Standing frame. If a TouchArea already exists it is used
		/// unchanged, and no observer is wired to OnTouchDown in that case.
		/// </summary>
		public TouchArea TouchArea
		{
			get
			{
				if (m_touchArea == null)
				{
					m_touchArea = gameObject.GetComponent<TouchArea>();
					
					if (!m_touchArea)
					{
						m_touchArea = gameObject.AddComponent<TouchArea>();
						m_touchArea.Camera = Camera.main;
						m_touchArea.PassTouchesThrough = true;
						m_touchArea.TouchAnywhere = false;
						m_touchArea.UseRendererBounds = true;
						m_touchArea.UseUnboundTouches = false;
						m_touchArea.Priority = 10;
						
						TouchAreaObserver observer = gameObject.AddComponent<TouchAreaObserver>();
						observer.TouchDownDelegate = OnTouchDown;
					}
				}
				
				return m_touchArea;
			}
		}

		#endregion

		/// <summary>
		/// The first AudioSet among the children is found once and cached. ?? tests a plain
		/// reference, so a cached AudioSet that Unity has destroyed is not looked up again.
		/// </summary>
		public JalteTra.AudioSet AudioSet { get{ m_AudioSet = m_AudioSet ?? GetComponentInChildren<JalteTra.AudioSet>(); return m_AudioSet; } }
		/// <summary>
		/// Editor reset gives the default reaction radius of 2.
		/// </summary>
		void Reset()
		{
			m_reactionDistance = 2;
		}
		
		/// <summary>
		/// Start()
		/// </summary>
		void Start ()
		{
			wasHit = false;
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
					TouchArea.enabled = true;
					if (VehicleController.Current)
					{
						Vector2 carPosition = VehicleController.Current.Body.VehicleTransform.position;
						// Both positions are cast to Vector2, so height differences in z are
						// ignored.
						Vector2 delta = carPosition - (Vector2)Transform.position;
						if (delta.sqrMagnitude < ReactionDistance*ReactionDistance && !wasHit)
						{
							wasHit = true;
						    SetState(State.Hit);
						}
					}

 					// Re-arms only beyond the larger of 2 units and ReactionDistance. For a radius
 					// of 1 the mole reacts inside 1 unit but re-arms past 2, so it stays quiet in
 					// between.
 					if (VehicleController.Current && ((Vector2)(VehicleController.Current.Body.VehicleTransform.position -  Transform.position)).sqrMagnitude > Mathf.Max(2*2, ReactionDistance*ReactionDistance))
					{
						wasHit = false;
					}

				}
				break;
				
				case State.Hit:
				{
					if (CurrentAnimator.IsComplete)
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
					// Standing
					CurrentAnimator = AnimationMux.GetAnimator(ANIM_STANDINGLOOP);
					AnimationMux.Solo(CurrentAnimator);
				}
				break;
				
				// Entering Hit plays the PopUp sound before the hit animation, whether proximity
				// or a tap caused it.
				case State.Hit:
				{
					// Hit MoonMole
					AudioSet.Play ("PopUp");
					CurrentAnimator = AnimationMux.GetAnimator(ANIM_HIT);
					AnimationMux.Solo(CurrentAnimator);
					CurrentAnimator.Play();
				}
				break;
				
				case State.Die:
				{
					Destroy(gameObject);
				}
				break;
			}
		}
		
		/// <summary>
		/// Taps move Standing to Hit without setting wasHit; taps during Hit are ignored.
		/// </summary>
		private void OnTouchDown(TouchArea touchArea, PelneTra.Touch touch)
		{
			switch (CurrentState)
			{
				case State.Unknown:
				{
					// Do Nothing
				}
				break;
				
				case State.Standing:
				{
					SetState(State.Hit);
				}
				break;
				
				case State.Hit:
				{
					
				}
				break;
			}
		}
	}
}
