using UnityEngine;
using MelvoRo;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// Dandelions
	/// </summary>
	public class Dandelions : MonoBehaviour
	{
		#region private members

		// transform...
		private Transform m_transform;
		private MeshAnimatorMultiplexer m_animationMux;
		private const string ANIM_STANDINGLOOP = "Idle";
		private const string ANIM_HIT = "Hit";

		private  bool wasHit;

		#endregion

		#region enums

		/// <summary>
		/// State of the Dandelion
		/// </summary>
		protected enum State
		{
			Unknown,
			Idle,
			Hit
		};

		#endregion

		#region properties
		
		protected State CurrentState { get; set; }
		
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
		
		#endregion
		
		/// <summary>
		/// Start()
		/// </summary>
		void Start ()
		{
			wasHit = false;
		}

		/// <summary>
		/// Update()
		/// </summary>
		void Update()
		{
			//whenever car is near a dandelion it pops and its particles show up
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
					Vector2 delta = VehicleController.Current.Body.VehicleTransform.position -  Transform.position;
					if (delta.sqrMagnitude > 2.5f)
					{
						wasHit = false;
					}

					float deltaX = Mathf.Abs(VehicleController.Current.Body.VehicleTransform.position.x - Transform.position.x);
					if (deltaX < 0.5f && !wasHit)
					{
						SetState(State.Hit);
					}
				}
			}
			break;
				
			case State.Hit:
			{
					int frame = 1;

					if (CurrentAnimator.CurrentIndex == frame)
					{
						//get Particle system in child
						DandelionParticles particles = GetComponentInChildren<DandelionParticles>();
						ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
						particleSystem.Play();
						wasHit = true;
					}

					if (CurrentAnimator.IsComplete)
					{
						SetState(State.Idle);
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
			
			switch (CurrentState)
			{
			case State.Unknown:
			{
				// Do Nothing...
			}
			break;
				
			case State.Idle:
			{
				// Standing
				CurrentAnimator = AnimationMux.GetAnimator(ANIM_STANDINGLOOP);
				AnimationMux.Solo(CurrentAnimator);
			}
			break;
				
			case State.Hit:
			{
				// Hit
				CurrentAnimator = AnimationMux.GetAnimator(ANIM_HIT);
				AnimationMux.Solo(CurrentAnimator);
				CurrentAnimator.Play();
			}
			break;
			}
		}
	}
}
