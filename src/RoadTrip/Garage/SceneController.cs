/*
 * Runs the garage scene, where a vehicle is picked before moving on to the next scene. On
 * transition in, it resets the door to closed without animation, subscribes to its events, and
 * then opens it. It also plays the character's intro and starts loading the preload resources and
 * the next scene. When the door has opened, the continue button appears and scrolling is enabled.
 * Picking a vehicle records it, disables touch input, closes the door and plays the character's
 * reactions. When that close finishes, the preload runs again and then navigates to the next scene
 * with fade transitions and the loading indicator. Touch input is turned back on when the scene
 * transitions out.
 */
using System.Collections;
using UnityEngine;
using RoadTrip.Core;
using RoadTrip.Jinja;
using RoadTrip.Terrain;
using SolsaRel.Resources;
using SagoNavigation;
using RoadTrip.Driving;

namespace RoadTrip.Garage
{
	public class SceneController : RoadTrip.Core.SceneController
	{
		#region Constants

		/// <summary>
		/// This name identifies the preload coroutine in CoroutineHelper, so a later start can
		/// first stop the running one.
		/// </summary>
		private const string CoPreloadHack = "PreloadHack";

		#endregion

		#region Inspector Variables

		[SerializeField] protected GameObject m_LoadingIndicatorPrefab;
		[SerializeField] protected ResourceReference[] m_HackPreloadResources;
		[SerializeField] protected SolsaRel.Scenes.SceneReference m_NextSceneReference;

		#endregion

		#region Member Variables

		[System.NonSerialized] protected ContinueButton m_ContinueButton;
		[System.NonSerialized] protected DoorController m_DoorController;
		[System.NonSerialized] protected JinjaController m_JinjaController;
		[System.NonSerialized] protected LoadingIndicator m_LoadingIndicator;
		[System.NonSerialized] protected ScrollArea m_ScrollArea;
		private TalveLio.CoroutineHelper m_CoroutineHelper;

		#endregion

		#region Properties

		public ContinueButton ContinueButton
		{
			get
			{
				if (m_ContinueButton == null)
				{
					m_ContinueButton = GetComponentInChildren<ContinueButton>();
				}
				return m_ContinueButton;
			}
		}

		public DoorController DoorController
		{
			get
			{
				if (m_DoorController == null)
				{
					m_DoorController = GetComponentInChildren<DoorController>();
				}
				return m_DoorController;
			}
		}

		public JinjaController JinjaController
		{
			get
			{
				if (m_JinjaController == null)
				{
					m_JinjaController = GetComponentInChildren<JinjaController>();
				}
				return m_JinjaController;
			}
		}

		public LoadingIndicator LoadingIndicator
		{
			get
			{
                if (m_LoadingIndicator == null)
                {
                    // The indicator is created from the prefab on first access and parented under
                    // this controller.
                    m_LoadingIndicator = GameObject.Instantiate(m_LoadingIndicatorPrefab).GetComponent<LoadingIndicator>();
                    m_LoadingIndicator.transform.parent = this.transform;
                }
				return m_LoadingIndicator;
			}
		}

		public SolsaRel.Scenes.SceneReference NextScene
		{
			get { return m_NextSceneReference; }
		}

		public ScrollArea ScrollArea
		{
			get
			{
				if (m_ScrollArea == null)
				{
					m_ScrollArea = GetComponentInChildren<ScrollArea>();
				}
				return m_ScrollArea;
			}
		}

		public VehicleController SelectedVehicle
		{
			get;
			protected set;
		}

		protected override float FixedDeltaTime
		{
			// This gives about 30 fixed steps per second on slow devices and 50 on others.
			get { return DeviceUtil.IsSlowDevice ? 0.033333335f : 0.02f; }
		}

		#endregion

		#region Methods

		protected override void Start()
		{
			base.Start();
			TripBuilder.ClearSavedTrip();

			StartCoroutine(InitCamera());
		}

		private IEnumerator InitCamera()
		{
			var contentAreaTransform = this.transform.Find("ContentArea");
			var contentArea = contentAreaTransform.GetComponent<BoxCollider2D>().bounds;

			var camera = Camera.main;
			var cameraTransform = camera.GetComponent<Transform>();

			// This is the full visible width: half-height times aspect, doubled.
			var xDistance = camera.orthographicSize * camera.aspect * 2f;
			// The factor is at least 1, so the camera only zooms out to fit the content width. For
			// example, size 5 with aspect 1.5 gives width 15, and content 30 wide gives factor 2
			// and size 10.
			var scaleFactorCenter = Mathf.Max(contentArea.size.x / xDistance, 1f);
			camera.orthographicSize *= scaleFactorCenter;

			var cameraPosition = camera.transform.position;
			cameraPosition.x = contentArea.center.x;
			// This aligns the bottom of the view with the bottom of the content area.
			cameraPosition.y = contentArea.min.y + camera.orthographicSize;
			cameraTransform.position = cameraPosition;

			yield break;
		}

		public void OnVehicleSelected(VehicleController vehicle)
		{
			if (vehicle != null)
			{
				if (StoryManager.Instance)
				{
					StoryManager.Instance.Vehicle = vehicle.Type;
				}
				if (PelneTra.TouchDispatcher.Instance)
				{
					// Touch input stays off until OnSceneDidTransitionOut, so the player cannot
					// make another selection while the door closes.
					PelneTra.TouchDispatcher.Instance.enabled = false;
				}
				// The finished close raises OnDoorDidClose, which starts the preload that
				// navigates away.
				DoorController.Close(true, 0.5f);
				JinjaController.PlayHappyReaction(delegate(JinjaState state)
				{
					JinjaController.PlayOutAnimation(null);
				});
				SelectedVehicle = vehicle;
                StopSceneAudio();
			}
		}

		private void OnDoorDidClose(DoorController door)
		{
			// This stops the non-navigating preload started on transition in, if it is still
			// running, before starting the one that navigates.
			CoroutineHelper.StopCoroutine(CoPreloadHack);
			CoroutineHelper.StartCoroutine(CoPreloadHack, PreloadHackAsync(true));
		}

		private void OnDoorDidOpen(DoorController door)
		{
			ContinueButton.Appear();
			ScrollArea.TouchEnabled = true;
		}

		public override void OnSceneDidTransitionIn(SagoNavigation.SceneController sceneController, SagoNavigation.SceneTransition transition)
		{
			base.OnSceneDidTransitionIn(sceneController, transition);

			// The door is subscribed only after this call, and a non-animated, undelayed close
			// finishes inside the call, so this reset does not trigger the handler that navigates
			// away.
			DoorController.Close(false, 0f);
			DoorController.OnDoorDidOpen += OnDoorDidOpen;
			DoorController.OnDoorDidClose += OnDoorDidClose;
			// The one-second delay keeps the door closed briefly before it animates open, and
			// OnDoorDidOpen then enables the scene's controls.
			DoorController.Open(true, 1f);

			JinjaController.gameObject.SetActive(true);
			JinjaController.PlayInAnimation(null);

			CoroutineHelper.StartCoroutine(CoPreloadHack, PreloadHackAsync(false));
		}

		public override void OnSceneDidTransitionOut(SagoNavigation.SceneController sceneController, SagoNavigation.SceneTransition transition)
		{
			base.OnSceneDidTransitionOut(sceneController, transition);

			if (PelneTra.TouchDispatcher.Instance)
			{
				PelneTra.TouchDispatcher.Instance.enabled = true;
			}
		}

		private TalveLio.CoroutineHelper CoroutineHelper
		{
			get
			{
				m_CoroutineHelper = m_CoroutineHelper ?? new TalveLio.CoroutineHelper(this);
				return m_CoroutineHelper;
			}
		}

		private IEnumerator PreloadHackAsync(bool navigate)
		{
			// Each resource load is awaited before the next starts, so they load one at a time.
			foreach (ResourceReference resource in m_HackPreloadResources)
			{
				ResourceReferenceLoaderRequest req = ResourceReferenceLoader.LoadAsync<UnityEngine.Object>(resource);
				yield return req;
			}
			if (navigate)
			{
                // The navigate path moves to the next scene with fade transitions and shows the
                // loading indicator. The other path only calls LoadScene, with no transitions.
                SagoNavigation.SceneNavigator.Instance.NavigateToScene(NextScene, FadeTransition.Create(), FadeTransition.Create(), LoadingIndicator, true, true);
			}
			else
			{
				SagoNavigation.SceneNavigator.Instance.LoadScene(NextScene);
			}
		}

		#endregion
	}
}
