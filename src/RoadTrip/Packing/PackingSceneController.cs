namespace RoadTrip.Packing
{
	using System.Collections;

	using UnityEngine;

	using RoadTrip.Jinja;
	using SagoNavigation;
	using SolsaRel.Scenes;

	/// <summary>
	/// Controller for the packing scene. Jinja comes in and watches the item being packed; the exit
	/// button appears once something is in the suitcase. Leaving, by the button or after the scene
	/// has stood idle too long, closes the suitcase and goes on to the next scene.
	/// </summary>
	public class PackingSceneController : Core.SceneController
	{
		#region Exposed Properties

		/// <summary>
		/// The scene to go on to when packing is done.
		/// </summary>
		[SerializeField]
		protected SceneReference m_nextScene;

		/// <summary>
		/// The seconds without packing after which the scene goes on by itself.
		/// </summary>
		[SerializeField]
		protected float m_idleExitTime;

		#endregion

		#region Local variables

		[System.NonSerialized]
		private JinjaController m_jinja;

		[System.NonSerialized]
		private Suitcase m_suitcase;

		[System.NonSerialized]
		private PackingExitButton m_exitButton;

		#endregion

		#region Public Properties

		/// <summary>
		/// The packing scene that is running, if any.
		/// </summary>
		public static PackingSceneController Current { get; protected set; }

		public SceneReference NextScene
		{
			get { return m_nextScene; }
		}

		public float IdleExitTime
		{
			get { return m_idleExitTime; }
		}

		/// <summary>
		/// When the scene was last kept alive by something being packed.
		/// </summary>
		public float LastKeepAliveTime { get; protected set; }

		public bool IsNavigating { get; protected set; }

		public JinjaController Jinja
		{
			get
			{
				if (!m_jinja)
				{
					m_jinja = GetComponentInChildren<JinjaController>();
				}
				return m_jinja;
			}
		}

		public Suitcase Suitcase
		{
			get
			{
				if (!m_suitcase)
				{
					m_suitcase = GetComponentInChildren<Suitcase>();
				}
				return m_suitcase;
			}
		}

		public PackingExitButton ExitButton
		{
			get
			{
				if (!m_exitButton)
				{
					m_exitButton = GetComponentInChildren<PackingExitButton>();
				}
				return m_exitButton;
			}
		}

		#endregion

		#region Unity Methods

		protected override void OnEnable()
		{
			base.OnEnable();
			Current = this;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (Current == this)
			{
				Current = null;
			}
		}

		protected override void Start()
		{
			base.Start();
			LastKeepAliveTime = Time.time;
			Jinja.PlayInAnimation();
		}

		private void Update()
		{
			if (Suitcase.Contents.Count > 0)
			{
				ExitButton.Appear();
			}

			if (!IsNavigating && Time.time > LastKeepAliveTime + IdleExitTime)
			{
				Navigate();
			}
		}

		protected void Reset()
		{
			m_idleExitTime = 60f;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Holds off the scene's idle exit.
		/// </summary>
		public static void KeepAlive()
		{
			if (Current)
			{
				Current.LastKeepAliveTime = Time.time;
			}
		}

		/// <summary>
		/// Jinja watches the target; unless forced, only when she is not watching something else.
		/// </summary>
		public void JinjaLookAt(Transform target, bool force)
		{
			if (force || !Jinja.Face.LookTarget)
			{
				Jinja.Face.LookTarget = target;
			}
		}

		/// <summary>
		/// Jinja looks forward again if she was watching the target.
		/// </summary>
		public void JinjaStopLookingAt(Transform target)
		{
			if (Jinja.Face.LookTarget == target)
			{
				Jinja.LookForward();
			}
		}

		/// <summary>
		/// Closes the suitcase and goes on to the next scene, once.
		/// </summary>
		public void Navigate()
		{
			if (IsNavigating)
			{
				return;
			}
			IsNavigating = true;
			StartCoroutine(NavigateAsync());
		}

		#endregion

		#region Internal Logic

		private IEnumerator NavigateAsync()
		{
			Jinja.LookForward();
			Suitcase.Close();
			while (!Suitcase.SuitcaseLid.IsClosed)
			{
				yield return null;
			}

			StopSceneAudio();
			SceneNavigator.Instance.NavigateToScene(NextScene, FadeTransition.Create(), FadeTransition.Create());
		}

		#endregion
	}
}
