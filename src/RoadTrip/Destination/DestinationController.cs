/*
 * Runs an arrival sequence as a state machine: when a vehicle body stays in this object's trigger,
 * the car is steered to a stop, honks, the driver gets out, spawned characters greet, a photo is
 * taken behind a camera flash, and the game moves to the next scene. SetState runs each state's
 * entry action once and restarts the state timer, while Update moves on from timed states.
 * Callbacks from the driver, touch input and the scene controller can also advance the state.
 * PhotoFlash draws the full-screen black-white-fade overlay that the photo step waits on.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using SolsaRel.Scenes;
using PelneTra;
using DradeFen;
using RoadTrip.Core;
using RoadTrip.Driving;
using JalteTra;
using Nav = SagoNavigation;

namespace RoadTrip.Destination
{
	public class DestinationController : MonoBehaviour, ISingleTouchObserver
	{
		/// <summary>
		/// States are entered in declaration order from Park to Navigating. Disabled and Waiting
		/// form a side loop before parking.
		/// </summary>
		private enum State { Unknown, Disabled, Waiting, Park, Parked, Honk, JumpOut, Greeting, Photo, WaitForExit, Navigate, Navigating }

		[SerializeField()]
		protected SceneReference m_NextScene;

		[Tooltip("The location to spawn the Characters Prefab")]
		[SerializeField()]
		protected GameObject m_charactersLocation;

		[Tooltip("The prefab containing all the characters. We reference it here so it remains its own prefab, and not a part of the tiles.")]
		[SerializeField()]
		protected GameObject m_charactersPrefab;

		[SerializeField()]
		protected GameObject m_photosPrefab;

		AudioSet m_AudioSet;

		private Vector3 m_photoVelocity;

		private DrivingController m_drivingSceneController;

		const float PHOTO_DISTANCE_Z = 2.1f;

		const float FLASH_DISTANCE_Z = 2f;

		RoadTrip.Audio.DestinationAudio m_Audio;

		public SceneReference NextScene { get { return m_NextScene; } }

		public GameObject CharactersLocation { get { return m_charactersLocation; } }

		public GameObject CharactersPrefab { get { return m_charactersPrefab; } }

		public GameObject PhotosPrefab { get { return m_photosPrefab; } }

		private State CurrentState { get; set; }

		private float CurrentStateStartTime { get; set; }

		/// <summary>
		/// Seconds since the last real state change, because SetState resets CurrentStateStartTime
		/// only when the state differs.
		/// </summary>
		private float CurrentStateTime { get { return Time.time - CurrentStateStartTime; } }

		private Transform SpawnedCharacters { get; set; }

		private Transform SpawnedPhoto { get; set; }

		private Vector3 PhotoOffscreenPosition { get; set; }

		private AutoPilot AutoPilot { get; set; }

		/// <summary>
		/// Resolved on every access through VehicleController.Current, so it follows whichever
		/// vehicle is current at that moment.
		/// </summary>
		private DriverController Driver { get { return VehicleController.Current.Driver; } }

		private DrivingController DrivingSceneController
		{
			get
			{
				if(m_drivingSceneController == null)
				{
					m_drivingSceneController = GetComponentInParent<DrivingController>();
				}

				return m_drivingSceneController;
			}
		}

		RoadTrip.Audio.DestinationAudio Audio
		{
			get
			{
				m_Audio = m_Audio ?? FindObjectOfType<RoadTrip.Audio.DestinationAudio>();
				return m_Audio;
			}
		}

		public AudioSet AudioSet
		{
			get
			{
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		/// <summary>
		/// Entering Waiting spawns the characters. SetState ignores a repeat of the current state,
		/// so re-enabling while already Waiting has no effect, and SpawnCharacters also refuses to
		/// spawn twice.
		/// </summary>
		private void OnEnable()
		{
			if (Application.isPlaying && TouchDispatcher.Instance)
				TouchDispatcher.Instance.Add(this, 99, true);

			SceneController l_sceneController = transform.root.GetComponent<SceneController> ();
			if (l_sceneController) {
				l_sceneController.SceneWillTransitionOut += OnSceneWillTransitionOut;
			}
			
			SetState(State.Waiting);
		}

		private void OnDisable()
		{
			if (Application.isPlaying && TouchDispatcher.Instance)
				TouchDispatcher.Instance.Remove(this);

			SceneController l_sceneController = transform.root.GetComponent<SceneController> ();
			if (l_sceneController) {
				l_sceneController.SceneWillTransitionOut -= OnSceneWillTransitionOut;
			}
		}

		private void Reset()
		{
		}

		/// <summary>
		/// Only a Waiting controller reacts. A vehicle already overlapping during the first second
		/// of the level puts this in Disabled instead of Park, so a car that starts on the
		/// destination must leave the trigger before it can arrive.
		/// </summary>
		private void OnTriggerStay2D(Collider2D col)
		{
			if(CurrentState != State.Waiting) return;

			VehicleBody l_body = col.GetComponent<VehicleBody>();

			if(l_body)
			{
				if(Time.timeSinceLevelLoad < 1) 
					SetState(State.Disabled);
				else
					SetState(State.Park);
			}
		}

		private void OnTriggerExit2D(Collider2D col)
		{
			// Leaving the trigger only re-arms from Disabled. Exits in later states are ignored.
			if(CurrentState == State.Disabled)
			{
				VehicleBody l_body = col.GetComponent<VehicleBody>();
				
				if(l_body)
				{
					SetState(State.Waiting);
				}
			}
		}

		void Start ()
		{
			SceneController l_sceneController = transform.root.GetComponent<SceneController>();
			if(l_sceneController)
			{
				// Removing before adding keeps exactly one subscription, even though OnEnable has
				// already added the same handler.
				l_sceneController.SceneWillTransitionOut -= OnSceneWillTransitionOut;
				l_sceneController.SceneWillTransitionOut += OnSceneWillTransitionOut;
			}
			else
			{
				Debug.LogError(string.Format("Failed to find controller in {0}", transform.root.name), transform.root);
			}
		}
		
		void Update()
		{
			switch(CurrentState)
			{
			case State.Unknown:
				break;
			case State.Disabled:
				break;
			case State.Waiting:
				break;
			case State.Park:
				// With an AutoPilot, Park lasts until the drive finishes. With no AutoPilot, the
				// state becomes Parked on the next frame.
				if(AutoPilot)
				{
					if(AutoPilot.IsDriveToComplete)
					{
						SetState(State.Parked);
					}
				}
				else
				{
					SetState(State.Parked);
				}
				break;
			case State.Parked:
				// Any positive elapsed time passes, so Parked lasts about one frame before the
				// horn.
				if(CurrentStateTime > 0.0f)
				{
					SetState(State.Honk);
				}
				break;
			case State.Honk:
				if(CurrentStateTime > 0.5f)
				{
					SetState(State.JumpOut);
				}
				break;
			case State.JumpOut:
				// Seven seconds is the fallback. OnArrivedAtDestination moves to Greeting as soon
				// as the driver reports arrival.
				if(CurrentStateTime > 7.0f)
				{
					SetState(State.Greeting);
				}
				break;
			case State.Greeting:
				if(CurrentStateTime > 3.0f)
				{
					// Starts this object's AudioSource 0.4 s after entering Photo.
					GetComponent<AudioSource>().PlayDelayed(0.4f);
					SetState(State.Photo);
				}
				break;
			case State.Photo:
				// SpawnedPhoto stays null until the SpawnPhotos coroutine finishes the flash. The
				// photo then eases toward the camera centre, and the state ends once its local y
				// is within 0.001 of zero. Without a photo prefab, the state ends after 2 s.
				if(SpawnedPhoto)
				{
					MovePhotoTowards(Vector2.zero, 0.35f);
					if(Mathf.Abs(SpawnedPhoto.localPosition.y) < 0.001f)
					{
						SetState(State.WaitForExit);
					}
				}
				else if(CurrentStateTime > 2.0f)
				{
					SetState(State.WaitForExit);
				}
				break;
			case State.WaitForExit:
				// After 3 s this moves to Navigate. A tap in OnTouchBegan can move it there
				// sooner.
				if(CurrentStateTime > 3.0f)
				{
					SetState(State.Navigate);
				}
				break;
			case State.Navigate:
				break;
			case State.Navigating:
				// While the scene fades, the photo eases back to the position stored by
				// SpawnPhotos.
				if(SpawnedPhoto)
				{
					MovePhotoTowards((Vector2)PhotoOffscreenPosition, 0.35f);
				}
				break;
			}
		}
		
		void SetState(State newState)
		{
			// Re-entering the current state is ignored, so entry actions never run twice in a row
			// and the timer is not reset.
			if(CurrentState == newState) return;
			CurrentState = newState;
			CurrentStateStartTime = Time.time;

			switch(CurrentState)
			{
			case State.Unknown:
				break;

			case State.Disabled:
				break;

			case State.Waiting:
				SpawnCharacters();
				break;
			
			case State.Park:
				DrivingSceneController.State = DrivingState.StoppingAtDestination;
				AutoPilot = VehicleController.Current.GetComponent<AutoPilot>();
				if(AutoPilot)
				{
					// The car is driven to a point 0.75 units left of this object. The driver
					// later walks to a point 0.5 units right of it.
					AutoPilot.DriveTo(transform.position + new Vector3(-0.75f, 0, 0));
				}

				if (Audio)
					Audio.StartPlayback ();

				break;

			case State.Parked:
				DrivingSceneController.State = DrivingState.StoppedAtDestination;
				break;
			
			case State.Honk:
				VehicleController.Current.GetComponentInChildren<VehicleAudio>().HonkHorn();
				break;
			
			case State.JumpOut:
				DrivingSceneController.State = DrivingState.GettingOut;
				// Arrival calls OnArrivedAtDestination when done, which moves the state to
				// Greeting.
				Driver.Arrival(transform.position + new Vector3(0.5f, 0, 0), OnArrivedAtDestination);
				break;
			
			case State.Greeting:
				DrivingSceneController.State = DrivingState.MeetingFriend;
				if(SpawnedCharacters)
				{
					ArrivalCharacter arrivalCharacter = SpawnedCharacters.GetComponentInChildren<ArrivalCharacter>();
					
					arrivalCharacter.Greet();
				}
				break;
			
			case State.Photo:
				DrivingSceneController.State = DrivingState.Postcard;
				AudioSet.Play("Take Photo");
				StartCoroutine(SpawnPhotos());
				break;

			case State.WaitForExit:
				break;

			case State.Navigate:
				// If no SceneNavigator exists, nothing is started and the state stays in Navigate.
				// Navigating is entered only when the scene controller raises
				// SceneWillTransitionOut.
				if (Nav.SceneNavigator.Instance != null) {
					Nav.FadeTransition fadeTransition = Nav.FadeTransition.Create ();
					fadeTransition.Duration = 1f;
					Nav.SceneNavigator.Instance.NavigateToScene (NextScene, fadeTransition, null, null, true, true);

					if (Audio)
						Audio.StopPlayback ();
				}
				break;

			case State.Navigating:
				break;
			}
		}
		
		void SpawnCharacters()
		{
			// Spawns only in play mode and at most once. Both the prefab and the location must be
			// set. The instance is placed at the location's origin.
			if(!Application.isPlaying) return;
			if(!SpawnedCharacters && CharactersPrefab && CharactersLocation)
			{
				GameObject newCharacter = Instantiate(CharactersPrefab);
				SpawnedCharacters = newCharacter.transform;
				SpawnedCharacters.parent = CharactersLocation.transform;
				SpawnedCharacters.localPosition = Vector3.zero;
			}
		}

		/// <summary>
		/// The photo is created at local z -10 under the main camera and is repositioned only after
		/// the flash reaches Fade. SpawnedPhoto is assigned last, so Update cannot move the photo
		/// before it is placed and scaled.
		/// </summary>
		IEnumerator SpawnPhotos()
		{
			if(!Application.isPlaying) yield break;
			if(!SpawnedPhoto && PhotosPrefab)
			{
				GameObject newPhoto = Instantiate(PhotosPrefab);
				Transform newPhotoTransform = newPhoto.transform;
				newPhotoTransform.parent = Camera.main.GetComponent<Transform>();
				newPhotoTransform.localPosition = new Vector3(0, 0, -10);

				PhotoFlash flash = PhotoFlash.Create(Camera.main, FLASH_DISTANCE_Z);
				// The loop also ends if the flash object has been destroyed, because Unity then
				// treats it as null.
				while(flash && (flash.State != PhotoFlashState.Fade))
				{
					yield return null;
				}

				Bounds bounds = newPhotoTransform.GetComponentInChildren<MeshRenderer>().bounds;
				Vector3 pCorner = Camera.main.ViewportToWorldPoint(new Vector3(0.95f, 0.95f, PHOTO_DISTANCE_Z));
				Vector3 pMid = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, PHOTO_DISTANCE_Z));
				// The viewport points at 0.95 and 0.5 are 0.9 half-view-widths apart. For example,
				// if the half-view width at depth 2.1 is 2 and the photo's extents.x is 0.5, then
				// xScale is 1.8 / 0.5 = 3.6. Taking the smaller axis keeps the photo within 90% of
				// the view on both axes.
				float xScale = (pCorner.x - pMid.x) / bounds.extents.x;
				float yScale = (pCorner.y - pMid.y) / bounds.extents.y;
				float scale = Mathf.Min(xScale, yScale);

				// The photo's centre is placed one scaled photo height below the camera centre.
				PhotoOffscreenPosition = new Vector3(0.0f, -scale * 2.0f * bounds.extents.y, PHOTO_DISTANCE_Z);

				newPhotoTransform.localPosition = PhotoOffscreenPosition;
				newPhotoTransform.localScale = new Vector3(scale, scale, scale);

				SpawnedPhoto = newPhotoTransform;
			}
		}

		void MovePhotoTowards(Vector2 targetPosition, float smoothTime = 0.35f)
		{
			Vector3 target3 = targetPosition;
			target3.z = SpawnedPhoto.localPosition.z;
			// Only x and y are targeted and z is kept. m_photoVelocity is shared, so momentum
			// carries over from the Photo slide into the Navigating slide.
			SpawnedPhoto.localPosition = Vector3.SmoothDamp(SpawnedPhoto.localPosition, target3, ref m_photoVelocity, smoothTime);
		}

		private void OnSceneWillTransitionOut(SagoNavigation.SceneController sceneController, SagoNavigation.SceneTransition transition)
		{
			// Only the transition this controller started through Navigate moves the state to
			// Navigating.
			if(CurrentState == State.Navigate)
			{
				SetState(State.Navigating);
			}
		}

		private void OnArrivedAtDestination(DriverController driver)
		{
			SetState(State.Greeting);
		}

		#region ITouchObserver
		
		public bool OnTouchBegan(PelneTra.Touch touch)
		{
			// The tap is claimed by returning true only while waiting to exit. Other touches are
			// left for other observers.
			if(CurrentState == State.WaitForExit)
			{
				SetState(State.Navigate);
				return true;
			}
			return false;
		}
		
		public void OnTouchMoved(PelneTra.Touch touch)
		{
		}
		
		public void OnTouchEnded(PelneTra.Touch touch)
		{
		}
		
		public void OnTouchCancelled(PelneTra.Touch touch)
		{
		}
		
		#endregion ITouchObserver
	}

	/// <summary>
	/// Creates a full-screen quad in front of the camera that is black for 2/24 s, then white for
	/// 2/24 s, then fades its alpha to zero over 0.5 s and destroys itself. State reports the
	/// current phase to callers.
	/// </summary>
	public class PhotoFlash : MonoBehaviour
	{
		Transform m_transform;

		public Transform Transform
		{
			get
			{
				if(!m_transform)
				{
					m_transform = GetComponent<Transform>();
				}
				return m_transform;
			}
		}

		Camera m_camera;

		public Camera Camera
		{
			get
			{
				if(!m_camera)
				{
					m_camera = Camera.main;
				}
				return m_camera;
			}
			protected set
			{
				m_camera = value;
			}
		}

		public PhotoFlashState State { get; protected set; }

		IEnumerator Start()
		{
			GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
			Transform quadTransform = quad.GetComponent<Transform>();
			quadTransform.parent = Transform;
			quadTransform.localPosition = Vector3.zero;
			quad.GetComponent<MeshCollider>().enabled = false;
			MeshRenderer quadRenderer = quadTransform.GetComponent<MeshRenderer>();
			quadRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			quadRenderer.receiveShadows = false;
			quadRenderer.material = CreateMaterial();

			Bounds bounds = quadRenderer.bounds;
			// The depth is the local z given to Create, because the flash is parented to the
			// camera. Corner (1,1) against mid (0.5,0.5) gives the half-view size, so the quad
			// fills the view on each axis independently.
			Vector3 pCorner = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, Transform.localPosition.z));
			Vector3 pMid = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, Transform.localPosition.z));
			float xScale = (pCorner.x - pMid.x) / bounds.extents.x;
			float yScale = (pCorner.y - pMid.y) / bounds.extents.y;
			quadTransform.localScale = new Vector3(xScale, yScale, 1);

			State = PhotoFlashState.Black;
			quadRenderer.material.color = Color.black;
			yield return new WaitForSeconds(2.0f / 24.0f);

			State = PhotoFlashState.White;
			quadRenderer.material.color = Color.white;
			yield return new WaitForSeconds(2.0f / 24.0f);


			State = PhotoFlashState.Fade;
			Color color = Color.white;
			float elapsed = 0;
			float duration = 0.5f;
			while(elapsed < duration)
			{
				elapsed += Time.deltaTime;
				// The clamp makes the last frame reach alpha 0 even when elapsed overshoots 0.5 s.
				color.a = SagoEasing.Cubic.EaseIn(1, 0, Mathf.Clamp(elapsed / duration, 0.0f, 1.0f));
				quadRenderer.material.color = color;
				yield return null;
			}

			State = PhotoFlashState.Complete;
			Destroy(this.gameObject);
		}

		public static PhotoFlash Create(Camera camera, float camZ)
		{
			GameObject newFlash = new GameObject("PhotoFlash");
			Transform newFlashTransform = newFlash.GetComponent<Transform>();
			// The flash is parented to the camera that is passed in, but the quad is sized with
			// Camera.main in Start.
			newFlashTransform.parent = camera.GetComponent<Transform>();
			newFlashTransform.localPosition = new Vector3(0, 0, camZ);
			PhotoFlash flash = newFlash.AddComponent<PhotoFlash>();
			flash.Camera = camera;
			return flash;
		}

		Material CreateMaterial()
		{
			return new Material(Shader.Find("Sago/Transparent Color"));
		}
	}
}
