using UnityEngine;


namespace MelvoRo
{
	/// <summary>
	/// Plays a MeshAnimation on the MeshFilter beside it, frame by frame at the animation's
	/// framerate, forward or in reverse. Every IMeshAnimatorObserver on the GameObject hears
	/// when it starts, each frame it moves to, and when it stops or reaches the end of an
	/// animation that does not loop.
	/// </summary>
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class MeshAnimator : MonoBehaviour
	{
		#region Serialized Fields

		/// <summary>
		/// The animation; when empty, the one an IMeshAnimatorSource on the GameObject gives.
		/// </summary>
		[SerializeField]
		private MeshAnimation m_Animation;

		[SerializeField]
		private MeshAnimatorDirection m_Direction;

		#endregion


		#region Non Serialized Fields

		[System.NonSerialized]
		private MeshFilter m_MeshFilter;

		[System.NonSerialized]
		private Renderer m_Renderer;

		/// <summary>
		/// How long the current frame has been on screen while playing.
		/// </summary>
		[System.NonSerialized]
		private float m_FrameTime;

		#endregion


		#region Properties

		public MeshAnimation Animation
		{
			get
			{
				if( m_Animation == null )
				{
					IMeshAnimatorSource source = GetComponent<IMeshAnimatorSource>();
					return source != null ? source.Animation : null;
				}
				return m_Animation;
			}
			set { m_Animation = value; }
		}

		/// <summary>
		/// The current frame's box in world space.
		/// </summary>
		public Bounds Bounds
		{
			get { return Renderer.bounds; }
		}

		public int CurrentIndex { get; private set; }

		/// <summary>
		/// Whether an animation that does not loop has played to its end.
		/// </summary>
		public bool IsComplete { get; private set; }

		public bool IsPlaying { get; private set; }

		public bool IsVisible
		{
			get { return Renderer.isVisible; }
		}

		internal bool IsLooping
		{
			get { return Animation != null && Animation.IsLooping; }
		}

		private int FrameCount
		{
			get { return Animation != null ? Animation.Frames.Length : 0; }
		}

		private MeshFilter MeshFilter
		{
			get
			{
				if( !m_MeshFilter ) m_MeshFilter = GetComponent<MeshFilter>();
				return m_MeshFilter;
			}
		}

		private Renderer Renderer
		{
			get
			{
				if( !m_Renderer ) m_Renderer = GetComponent<Renderer>();
				return m_Renderer;
			}
		}

		#endregion


		#region Methods

		public void Forward()
		{
			m_Direction = MeshAnimatorDirection.Forward;
		}

		public void Reverse()
		{
			m_Direction = MeshAnimatorDirection.Reverse;
		}

		/// <summary>
		/// Plays from the first frame, or from the last one in reverse.
		/// </summary>
		public void Play()
		{
			Play( m_Direction == MeshAnimatorDirection.Forward ? 0 : FrameCount - 1 );
		}

		public void Play( int frame )
		{
			IsComplete = false;
			IsPlaying = true;
			Notify( observer => observer.OnMeshAnimatorPlay( this ) );
			if( FrameCount == 0 )
			{
				Complete();
				return;
			}
			Jump( frame );
		}

		/// <summary>
		/// Stops on the current frame.
		/// </summary>
		public void Stop()
		{
			if( !IsPlaying ) return;
			IsPlaying = false;
			Notify( observer => observer.OnMeshAnimatorStop( this ) );
		}

		/// <summary>
		/// Shows a frame; playing or not, the animator goes on from there.
		/// </summary>
		public void Jump( int frame )
		{
			if( FrameCount == 0 ) return;
			m_FrameTime = 0;
			MoveTo( Mathf.Clamp( frame, 0, FrameCount - 1 ) );
		}

		#endregion


		#region MonoBehaviour Methods

		private void Awake()
		{
			if( CurrentIndex < FrameCount ) ShowFrame();
		}

		private void Update()
		{
			if( !IsPlaying ) return;
			m_FrameTime += Time.deltaTime;
			while( IsPlaying )
			{
				if( FrameCount == 0 )
				{
					Complete();
					return;
				}
				float duration = Animation.GetFrameDuration( CurrentIndex );
				// A little slack, so that frame times summing to a duration reach it.
				if( m_FrameTime + 0.0001f < duration ) return;
				m_FrameTime -= duration;

				int next = CurrentIndex + (m_Direction == MeshAnimatorDirection.Forward ? 1 : -1);
				if( next < 0 || next >= FrameCount )
				{
					if( !IsLooping )
					{
						Complete();
						return;
					}
					next = next < 0 ? FrameCount - 1 : 0;
				}
				MoveTo( next );
			}
		}

		#endregion


		#region Implementation

		private void Complete()
		{
			IsPlaying = false;
			IsComplete = true;
			Notify( observer => observer.OnMeshAnimatorStop( this ) );
		}

		private void MoveTo( int index )
		{
			CurrentIndex = index;
			ShowFrame();
			Notify( observer => observer.OnMeshAnimatorJump( this ) );
		}

		private void ShowFrame()
		{
			if( MeshFilter ) MeshFilter.sharedMesh = Animation.Frames[CurrentIndex];
		}

		private void Notify( System.Action<IMeshAnimatorObserver> message )
		{
			foreach( IMeshAnimatorObserver observer in GetComponents<IMeshAnimatorObserver>() )
			{
				message( observer );
			}
		}

		#endregion
	}
}
