using UnityEngine;


namespace MelvoRo
{
	/// <summary>
	/// Switches between the animators of its children, each a GameObject named after its
	/// animation: one is shown and active at a time, the others are hidden.
	/// </summary>
	public class MeshAnimatorMultiplexer : MonoBehaviour
	{
		#region Serialized Fields

		/// <summary>
		/// The animator shown at the start; the first child's when empty.
		/// </summary>
		[SerializeField]
		private MeshAnimator m_Animator;

		#endregion


		#region Non Serialized Fields

		[System.NonSerialized]
		private MeshAnimator[] m_Animators;

		[System.NonSerialized]
		private MeshAnimatorMultiplexerState m_State;

		#endregion


		#region Properties

		/// <summary>
		/// The animator shown now.
		/// </summary>
		public MeshAnimator Animator
		{
			get { return m_Animator; }
		}

		/// <summary>
		/// The animators of the children, found the first time they are asked for.
		/// </summary>
		public MeshAnimator[] Animators
		{
			get
			{
				if( m_State != MeshAnimatorMultiplexerState.Ready )
				{
					m_State = MeshAnimatorMultiplexerState.Generate;
					var animators = new System.Collections.Generic.List<MeshAnimator>();
					foreach( Transform child in transform )
					{
						MeshAnimator animator = child.GetComponent<MeshAnimator>();
						if( animator ) animators.Add( animator );
					}
					m_Animators = animators.ToArray();
					m_State = MeshAnimatorMultiplexerState.Ready;
				}
				return m_Animators;
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// The child animator whose GameObject has the name, or null.
		/// </summary>
		public MeshAnimator GetAnimator( string name )
		{
			foreach( MeshAnimator animator in Animators )
			{
				if( animator && animator.name == name ) return animator;
			}
			return null;
		}

		/// <summary>
		/// Shows only the animator and plays it from the start.
		/// </summary>
		public void Play( MeshAnimator animator )
		{
			if( Show( animator ) ) animator.Play();
		}

		/// <summary>
		/// Shows only the animator and plays it from the frame.
		/// </summary>
		public void Play( MeshAnimator animator, int frame )
		{
			if( Show( animator ) ) animator.Play( frame );
		}

		/// <summary>
		/// Shows only the animator, and starts it unless it is already playing: loops and
		/// one-shots alike are often only soloed.
		/// </summary>
		public void Solo( MeshAnimator animator )
		{
			if( Show( animator ) && !animator.IsPlaying ) animator.Play();
		}

		#endregion


		#region MonoBehaviour Methods

		private void Awake()
		{
			Solo( m_Animator ? m_Animator : (Animators.Length > 0 ? Animators[0] : null) );
		}

		#endregion


		#region Implementation

		private bool Show( MeshAnimator animator )
		{
			if( !animator ) return false;
			foreach( MeshAnimator other in Animators )
			{
				if( other && other != animator ) other.gameObject.SetActive( false );
			}
			animator.gameObject.SetActive( true );
			m_Animator = animator;
			return true;
		}

		#endregion
	}
}
