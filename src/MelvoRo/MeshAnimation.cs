using UnityEngine;


namespace MelvoRo
{
	/// <summary>
	/// A frame-by-frame mesh animation: one mesh per frame, how long each frame lasts,
	/// and whether the animation starts over when it reaches its end.
	/// </summary>
	public class MeshAnimation : ScriptableObject
	{
		#region Serialized Fields

		/// <summary>
		/// The meshes, one per frame.
		/// </summary>
		[SerializeField]
		private Mesh[] m_Frames;

		/// <summary>
		/// Frames per second.
		/// </summary>
		[SerializeField]
		private int m_FramesPerSecond = 24;

		/// <summary>
		/// Fixed: every frame lasts one tick (1 / frames per second).
		/// Variable: each frame lasts its own number of ticks (held frames).
		/// </summary>
		[SerializeField]
		private MeshAnimatorFramerate m_Framerate = MeshAnimatorFramerate.Fixed;

		/// <summary>
		/// The number of ticks each frame lasts when the framerate is variable.
		/// </summary>
		[SerializeField]
		private int[] m_FrameTicks;

		/// <summary>
		/// Whether the animation starts over at its end (idle and "Loop" animations).
		/// </summary>
		[SerializeField]
		private bool m_IsLooping;

		#endregion


		#region Properties

		public Mesh[] Frames
		{
			get { return m_Frames = m_Frames ?? new Mesh[0]; }
			set { m_Frames = value; }
		}

		public int FramesPerSecond
		{
			get { return m_FramesPerSecond; }
			set { m_FramesPerSecond = value; }
		}

		public MeshAnimatorFramerate Framerate
		{
			get { return m_Framerate; }
			set { m_Framerate = value; }
		}

		public int[] FrameTicks
		{
			get { return m_FrameTicks = m_FrameTicks ?? new int[0]; }
			set { m_FrameTicks = value; }
		}

		public bool IsLooping
		{
			get { return m_IsLooping; }
			set { m_IsLooping = value; }
		}

		#endregion


		#region Methods

		/// <summary>
		/// How long the frame at the index stays on screen, in seconds.
		/// </summary>
		public float GetFrameDuration( int index )
		{
			int ticks = 1;
			if( Framerate == MeshAnimatorFramerate.Variable && index < FrameTicks.Length )
			{
				ticks = Mathf.Max( 1, FrameTicks[index] );
			}
			return ticks / (float)Mathf.Max( 1, FramesPerSecond );
		}

		#endregion
	}
}
