using UnityEngine;

namespace RoadTrip.PitStop.Fuel {
public class FuelNozzle : MonoBehaviour, IFuelType
{
	
	[SerializeField]
	protected FuelType m_fuelType;
	
	[SerializeField]
	protected GameObject m_hoseAttach;
	
	[SerializeField]
	protected Vector3[] m_hoseAttachPositions;
	
	/// <summary>
	/// Sets the position where the initial point of the fueling
	/// will originate when attempting to insert it in the tank.
	/// NOTE: This is also used as the center of mass when rotating
	/// the fuel nozzle.
	/// </summary>
	[SerializeField]
	protected GameObject m_outputOffset = null;
	
	/// <summary>
	/// Sets the angle which the inserted output will make with the
	/// normal when inserting the output in the tank for fueling.
	/// </summary>
	[SerializeField]
	protected float m_fuelingAngle;
	
	[SerializeField]
	protected AudioClip m_soundLoopPumping;
	
	
	
	// Cached components
	private JalteTra.AudioSet m_AudioSet;
	private float m_angularVelocity;
	private PelneTra.TouchArea m_touchArea;
	private Transform m_transform;
	private float m_fuelValue;
	private Vector3 m_scaleVelocity;
	private FuelSceneController m_fuelSceneController;
	private AudioSource m_audioSource;
	private Renderer m_renderer;
	
	
	
	// Constants
	private const float MAX_TOUCH_DISTANCE = 10;
	private const float SMOOTH_TIME_NONDRAG = 0.2f;	// Movement to pump, inserting nozzle into tank
	private const float SMOOTH_TIME_DRAG = 0.1f;	// Movement while dragging
	
	
	
	#region Nested Types
	
	private enum State
	{
		Unknown			     = 0,
		WaitingOnPump 	     = 1,	// Waiting on row of .., user to touch down
		Dragging		     = 2,	// Touch is down, user can drag around
		FuelStart		     = 3,	// Join the vehicle to the nozzle, start the fuel instance
		Fueling			     = 4,	// Actively fuiling animation, sound
		FuelFinished	     = 5,	// Finished fueling, waiting for user to touch pump to
								    // stop the fueling sound and pul nozzle from vehicle
		ReturningToPump      = 6,	// Moving nozzle back to pump, waiting for hose to detach itself
		Exiting			     = 7,   // Finished up
	}
	
	#endregion
	
	
	
	#region Accessors
	
	/// <summary>
	/// Gets the type of the fuel [Regular, Premium, Diesel]
	/// </summary>
	/// <value>The type of the fuel.</value>
	public FuelType FuelType { get { return m_fuelType; } }
	
	/// <summary>
	/// Gets the hose attachment object
	/// </summary>
	public GameObject HoseAttach { get { return m_hoseAttach; } }

	/// <summary>
	/// Gets the hose attach positions.
	/// </summary>
	/// <value>The hose attach positions.</value>
	public Vector3[] HoseAttachPositions { get { return m_hoseAttachPositions; } }
	
	/// <summary>
	/// Gets the output offset.
	/// </summary>
	/// <value>The output offset.</value>
	protected GameObject OutputOffset { get { return m_outputOffset; } }

	/// <summary>
	/// Gets the fueling angle.
	/// </summary>
	/// <value>The fueling angle.</value>
	protected float FuelingAngle { get { return m_fuelingAngle; } }

	/// <summary>
	/// Gets the sound loop pumping.
	/// </summary>
	/// <value>The sound loop pumping.</value>
	protected AudioClip SoundLoopPumping { get { return m_soundLoopPumping; } }

	/// <summary>
	/// Gets the automatic exit time.
	/// </summary>
	/// <value>The automatic exit time.</value>
	protected float AutoExitTime { get { return FuelSceneController.AutoExitTime; } }

	/// <summary>
	/// Gets the automatic exit fuel minimum.
	/// </summary>
	/// <value>The automatic exit fuel minimum.</value>
	protected int AutoExitFuelMinimum { get { return FuelSceneController.AutoExitFuelMinimum; } }

	/// <summary>
	/// Gets the full tank automatic exit time.
	/// </summary>
	/// <value>The full tank automatic exit time.</value>
	protected float FullTankAutoExitTime { get { return FuelSceneController.FullTankAutoExitTime; } }
	
	/// <summary>
	/// Gets the bounds of this nozzle.
	/// </summary>
	/// <value>The bounds.</value>
	public Bounds Bounds { get { return TouchArea.Bounds; } }
	/// <summary>
	/// Gets the camera used for the touch area
	/// </summary>
	/// <value>The camera.</value>
	public Camera Camera { get { return TouchArea.Camera; } }
	/// <summary>
	/// Gets a value indicating whether this instance is grabbed.
	/// </summary>
	/// <value><c>true</c> if this instance is grabbed; otherwise, <c>false</c>.</value>
	public bool IsGrabbed { get { return Touch != null; } }
	/// <summary>
	/// Gets the Touch attached to this nozzle
	/// </summary>
	/// <value>The touch.</value>
	public PelneTra.Touch Touch { get; private set; }
	
	/// <summary>
	/// Sets up or gets the associated TouchArea
	/// TouchAreaObserver automagically added and set with OnTouchDown method.
	/// </summary>
	public PelneTra.TouchArea TouchArea
	{
		get
		{
			if (!m_touchArea)
			{
				m_touchArea = gameObject.GetComponent<PelneTra.TouchArea>();
				if (!m_touchArea)
				{
					m_touchArea = gameObject.AddComponent<PelneTra.TouchArea>();
					m_touchArea.Camera = Camera.main;
					m_touchArea.TouchAnywhere = true;
					m_touchArea.UseRendererBounds = true;
					m_touchArea.UseUnboundTouches = true;
					m_touchArea.Priority = -1;
					
					// Observer
					PelneTra.TouchAreaObserver observer = gameObject.AddComponent<PelneTra.TouchAreaObserver>();
					// The observer and these TouchArea settings are applied only when the
					// TouchArea is created here. An existing TouchArea keeps its own settings and
					// is not wired to OnTouchDown by this getter.
					observer.TouchDownDelegate = OnTouchDown;
				}
			}
			return m_touchArea;
		}
	}
	
	public Vector3 Position
	{
		get { return this.Transform.position; }
		set { this.Transform.position = value; }
	}
	
	public float Rotation
	{
		get { return this.Transform.eulerAngles.z; }
		set { this.Transform.eulerAngles = new Vector3(0,0,value); }
	}
	
	public Vector3 Velocity { get; set; }
	
	public Transform Transform
	{
		get
		{
			if (!m_transform)
			{
				m_transform = GetComponent<Transform>();
			}
			return m_transform;
		}
	}
	
	protected Vector3 TouchOffset { get; set; }
	
	/// <summary>
	/// Negated half of the output's local offset. With no rotation or scaling, a local offset of
	/// (2, 1) gives a target of (-1, -0.5). This puts the finger roughly halfway between the nozzle
	/// pivot and its output tip while dragging.
	/// </summary>
	private Vector2 TouchOffsetTarget { get { return -0.5f * (Vector2)OutputOffset.transform.localPosition; } }
	
	protected Vector2 TouchOffsetVelocity { get; set; }
	
	/// <summary>
	/// Gets the current vehicle we are aiming to fuel
	/// </summary>
	/// <value>The fuel tank position.</value>
	protected Vector3 FuelTankPosition
	{
		get
		{
			if (FuelingVehicle.Current)
			{
				return FuelingVehicle.Current.FuelTankPosition;
			}
			else { return Vector3.zero; }
		}
	}
	
	/// <summary>
	/// Gets or sets the fuel pump this nozzle is attached to
	/// </summary>
	/// <value>The fuel pump.</value>
	protected FuelPump FuelPump { get; set; }
	
	/// <summary>
	/// Gets or sets the fuel hose belonging to the stored in the fuel pump
	/// </summary>
	/// <value>The fuel hose.</value>
	protected FuelHose FuelHose { get; set; }
	
	/// <summary>
	/// The amount of fuel readout for this single fueling instance
	/// </summary>
	/// <value>The fuel value.</value>
	protected float FuelValue
	{
		get { return m_fuelValue; }
		// MaxFuelValue only ever grows. Resetting FuelValue to 0 in FuelStart does not lower it,
		// so the auto-exit minimum counts the largest readout reached in any earlier fill.
		set { m_fuelValue = value; MaxFuelValue = Mathf.Max(MaxFuelValue, m_fuelValue); }
	}

	/// <summary>
	/// Gets or sets the max fuel value.
	/// </summary>
	/// <value>The max fuel value.</value>
	protected float MaxFuelValue { get; set; } 
	
	/// <summary>
	/// Indicates whether the current fueling instance has reached
	/// the maximum readout the fuel pump can show
	/// </summary>
	/// <value><c>true</c> if this instance is fuel full; otherwise, <c>false</c>.</value>
	public bool IsFuelFull { get { return FuelValue >= FuelPump.FillAmount; } }
	
	private State CurrentState { get; set; }
	
	/// <summary>
	/// Gets or sets the start time of the CurrentState
	/// </summary>
	/// <value>The start time of the current state.</value>
	private float CurrentStateStartTime { get; set; }
	
	/// <summary>
	/// Gets or sets the previous state.
	/// </summary>
	/// <value>The previous state.</value>
	private State PreviousState { get; set; }

	/// <summary>
	/// Gets the mesh animator.
	/// </summary>
	/// <value>The mesh animator.</value>
	private MelvoRo.MeshAnimator MeshAnimator { get; set; }

	/// <summary>
	/// Gets a value indicating whether this <see cref="RoadTrip.PitStop.Fuel.FuelNozzle"/> do not snap to tank.
	/// </summary>
	/// <value><c>true</c> if do not snap to tank; otherwise, <c>false</c>.</value>
	private bool DoNotSnapToTank { get; set; }

	/// <summary>
	/// Gets the fuel scene controller.
	/// </summary>
	/// <value>The fuel scene controller.</value>
	private FuelSceneController FuelSceneController
	{
		get
		{
			if (!m_fuelSceneController)
			{
				m_fuelSceneController = GetComponentInParent<FuelSceneController>();
			}
			return m_fuelSceneController;
		}
	}

	/// <summary>
	/// Gets the initial scale.
	/// </summary>
	/// <value>The initial scale.</value>
	private Vector3 InitialScale { get; set; }

	/// <summary>
	/// Gets the pumping loop source.
	/// </summary>
	/// <value>The pumping loop source.</value>
	private AudioSource PumpingLoopSource
	{
		get
		{
			if (!m_audioSource) 
			{
				m_audioSource = GetComponent<AudioSource>();
				
				if (!m_audioSource)
				{
					m_audioSource = gameObject.AddComponent<AudioSource>();
					m_audioSource.loop = true;
					// Loop and clip are set only on an AudioSource created here. An existing one
					// keeps its own.
					m_audioSource.clip = this.SoundLoopPumping;
				}
			}
			return m_audioSource;
		}
	}
	
	public JalteTra.AudioSet AudioSet
	{
		get
		{
			m_AudioSet = m_AudioSet ?? GetComponentInChildren<JalteTra.AudioSet>();
			return m_AudioSet;
		}
	}
	
	public Renderer Renderer
	{
		get
		{
			if (!m_renderer) 
			{
				m_renderer = GetComponentInChildren<Renderer>();
			}
			return m_renderer;
		}
	}
	#endregion
	
	
	
	
	
	#region MonoBehaviour Methods
	
	private void OnEnable ()
	{
		// This TouchArea now begins listening for touches
		this.TouchArea.enabled = true;
		
		// Setup the nozzle for the fuel system
		this.FuelPump = GetComponentInParent<FuelPump>();
		// OnEnable requires a FuelPump in a parent and a FuelHose under that pump. IsFuelFull also
		// depends on the FuelPump set here.
		this.FuelHose = this.FuelPump.GetComponentInChildren<FuelHose>();
		this.FuelHose.BuildHose(this);
		
		// Setup the mesh animator observer
		MeshAnimator = GetComponentInChildren<MelvoRo.MeshAnimator>();
		if (MeshAnimator)
		{
			MelvoRo.MeshAnimatorObserver observer = MeshAnimator.GetComponentInChildren<MelvoRo.MeshAnimatorObserver>();
			if (observer)
			{
				observer.JumpDelegate = OnMeshAnimatorJump;
			}
		}
		
		// Move the hose's attach position to the beginning position
		if (this.HoseAttachPositions != null && this.HoseAttachPositions.Length > 0)
		{
			// Slot 0 is overwritten with the hose attach's current local position, so animation
			// frame 0 matches the scene layout.
			this.HoseAttachPositions[0] = this.HoseAttach.transform.localPosition;
		}
		
		// Setup the inital scale for pulsating effect
		InitialScale = Transform.localScale;
		
		// Finally, setup the initial state
		SetState(State.WaitingOnPump);
		
	}

	private void OnDisable ()
	{
		// Undoes any pulse scaling left on the transform.
		Transform.localScale = InitialScale;
	}
	
	private void Update ()
	{
		UpdatePulse();
		
		switch (CurrentState)
		{
			case State.Unknown:
				break;
				
			case State.WaitingOnPump:
				float timeElapsed = Time.time - CurrentStateStartTime;
				// Both timers run from entering WaitingOnPump, and a time of zero or less disables
				// its check. A pending exit wins over a new touch.
				bool fuelingFinishedTimeout = IsFuelFull && FullTankAutoExitTime > 0.0f && timeElapsed > FullTankAutoExitTime;
				bool noFuelingTimeout = MaxFuelValue >= AutoExitFuelMinimum && AutoExitTime > 0.0f && timeElapsed > AutoExitTime;
				if (fuelingFinishedTimeout || noFuelingTimeout)
				{
					SetState(State.Exiting);
				}
				// Active touch?
				else if (this.Touch != null)
				{
					SetState(State.Dragging);
				}
				break;
				
			case State.ReturningToPump:
				RotateTowards(0.0f);
				MoveTowards(this.Transform.parent.position);
				if (IsAtPump())
				{
					// Waits for any nozzle mesh animation to finish before accepting new touches
					// at the pump.
					if (MeshAnimator == null || !MeshAnimator.IsPlaying)
					{
						SetState(State.WaitingOnPump);
					}
				}
				break;
				
			case State.FuelStart:
				// No control anymore
				Touch = null;
				RotateTowards(FuelingAngle, SMOOTH_TIME_DRAG);
				// Target is the tank position offset by (pivot - output), so the output tip, not
				// the pivot, lands on the tank.
				MoveTowards(FuelTankPosition + (Transform.position - OutputOffset.transform.position), SMOOTH_TIME_NONDRAG);
				if (IsAtTank())
				{
					// Wait until any nozzle animations finish before fueling
					if (MeshAnimator == null || !MeshAnimator.IsPlaying)
					{
						// Play a sound
						AudioSet.Play("InsertNozzle");
						SetState(State.Fueling);
					}
				}
				break;
				
			case State.Fueling:
				// Automatically play the fueling animation (assume one animation) and sound
				FuelValue += FuelPump.FuelRate * Time.deltaTime;
				FuelPump.SetReadout(Mathf.Clamp(FuelValue, 0, FuelPump.FillAmount));

				// Check for auto-advance (i.e. prime effect on tablets)
				if (this.Touch != null || IsFuelFull)
				{
					SetState(State.FuelFinished);
					
					AudioSet.Play("TankFull");
				}
				break;
				
			case State.FuelFinished:
				// While finished, the nozzle is pinned to the tank every frame with no smoothing.
				MoveInstant(FuelTankPosition + (Transform.position - OutputOffset.transform.position));
				if (this.Touch != null) {
					SetState(State.Dragging);
				}
				break;
				
			case State.Dragging:
				// SetState refuses to enter Dragging without a Touch, so Touch is set on arrival
				// here.
				if (Touch.IsCancelledOrEnded)
				{
					// Touch ended without dragging, give them incentive to try touch down (instead of just up)
					// on the object first.
					if (Touch.DistanceMovedInPixels < MAX_TOUCH_DISTANCE)
					{
						// Only return to pump if we haven't finished fueling yet
						if (PreviousState == State.WaitingOnPump)
						{
							// TouchAnywhere is turned off only for this hit test, so it checks the
							// nozzle's real bounds. It is restored at once so later touches still
							// reach the nozzle from anywhere.
							TouchArea.TouchAnywhere = false;
							bool hitTest = TouchArea.HitTest(Touch);
							TouchArea.TouchAnywhere = true;

							if (hitTest)
							{
								SetState(State.FuelStart);
							}
							else
							{
								SetState(State.ReturningToPump);
							}
						}
						else if (PreviousState == State.FuelFinished)
						{
							// If the player hits the pump to pull the fuel nozzle
							// away from the vehicle, make sure at least a small
							// touch was initiated on the fuel nozzle (this method)
							// then continue with the following code
							SetState(State.ReturningToPump);
						}
						else
						{
							Debug.LogError(string.Format("Previous state unexpected: {0}", PreviousState));
							// Can't recover from here
							SetState(State.ReturningToPump);
						}
					}
					// User dragged onto the pump but finished, even if already
					// over the vehicle, not the pump, their intent was to not start
					// fueling, so push back
					else
					{
						SetState(State.ReturningToPump);
					}
				}
				else if (!DoNotSnapToTank && IsTankInRange())
				{
					SetState(State.FuelStart);
				} else {
					// The snap block is lifted only once the tank is out of a 1.5 scaled range
					// (squared threshold 2.25) and the tank is not full. A full tank keeps
					// snapping disabled for the rest of this drag.
					if (DoNotSnapToTank && !IsTankInRange (1.5f) && !IsFuelFull)
					{
						DoNotSnapToTank = false;
					}
					RotateTowards(0.0f);
					// See how long its been since we've last touched the nozzle
					// interpolate back so we don't abruptly jump to a new offset
					// value
					Vector3 offsetVelocity = TouchOffsetVelocity;
					// The Vector2 cast drops z, so TouchOffset is stored with z = 0.
					TouchOffset = (Vector2)Vector3.SmoothDamp(TouchOffset, TouchOffsetTarget, ref offsetVelocity, SMOOTH_TIME_NONDRAG);
					TouchOffsetVelocity = offsetVelocity;
					Vector3 touchPosition = TouchToWorldPoint(Touch);
					MoveTowards(touchPosition + TouchOffset, SMOOTH_TIME_DRAG);
				}
				break;
				
			case State.Exiting:
				// We're going to navigate away now, pause the process
				// so we don't run code that will break.
				break;
			
			default:
				Debug.LogWarning("Unhandled set state: " + CurrentState, this);
				break;
		}
		
		// Update the hose for dragging
		FuelHose.UpdateHose();
	}
	
	#endregion
	
	
	
	#region Public Methods
	/// <summary>
	/// Touch inputs from the TouchHandler that signal a FuelingVehicle was touched
	/// </summary>
	/// <param name="touch">Touch instance that touched the FuelingVehicle</param>
	public void TouchedTank(PelneTra.Touch touch)
	{
		if (CurrentState == State.WaitingOnPump)
		{
			// Add the fuel nozzle for dragging
			Touch = touch;
			SetState(State.FuelStart);
		}
		else if (CurrentState == State.Fueling)
		{
			// Fueling finished by pressing the tank cap, otherwise the
			// fueling finishes automatically once fueling completes
			Touch = touch;
			SetState(State.FuelFinished);
		}
		else if (CurrentState == State.FuelFinished) {
			// Pick the cap back up
			Touch = touch;
		}
	}

	/// <summary>
	/// Toucheds the pump.
	/// </summary>
	/// <param name="touch">Touch.</param>
	public void TouchedPump (PelneTra.Touch touch)
	{
		// No action here. Touches that end fueling arrive through TouchedTank.
		if (CurrentState == State.Fueling) {
			// User can touch the nozzle while fueling and it will finish up
			// Handled by TouchedTank for now
		}
	}
	#endregion
	
	
	
	#region State Methods
	
	private void SetState (State newState)
	{
		// Re-entering the current state is ignored, so CurrentStateStartTime and the pulse timing
		// are not restarted.
		if (newState == CurrentState)
		{
			return;
		}
		if (newState == State.Dragging && Touch == null)
		{
			Debug.LogWarning(string.Format("Cannot switch to {0} if Touch is null", newState), this);
			return;
		}
		// PreviousState is what Dragging reads to decide what a tap means.
		PreviousState = CurrentState;
		CurrentState = newState;
		CurrentStateStartTime = Time.time;
		switch (CurrentState) {
		case State.Unknown:
		
			break;
		case State.WaitingOnPump:

			Touch = null;
			DoNotSnapToTank = false;
			StartPulse();
			break;
		case State.ReturningToPump:

			// No more control 
			Touch = null;
			// Stop pulsating
			StopPulse();
			// The tank is closed only when the readout reached FillAmount. Otherwise it is left
			// open.
			if (IsFuelFull) {
				FuelingVehicle.Current.CloseTank();
			}
			break;
		case State.FuelStart:
			
			Touch = null;
			// Reset the value to display
			if (IsFuelFull)
			{
				// Reset only after a full fill. A partial fill continues counting from where it
				// stopped.
				FuelValue = 0;
			}
			// Setup
			StopPulse();
			if (MeshAnimator) {
				MeshAnimator.Forward();
				MeshAnimator.Play();
			}
			FuelingVehicle.Current.OpenTank();
			break;
		case State.Fueling:
		
			// Nozzle no longer under user control
			Touch = null;
			// Stop pulsing
			StopPulse();
			// Update the display
			FuelPump.SetReadout(FuelValue);
			// Start the pump animation
			FuelHose.StartPumping();
			// Play a pumping loop sound
			PlayPumpingLoop(true);
			break;
		case State.FuelFinished:
			
			FuelHose.StopPumping(); // Stop fuel flow from hose
			StartPulse();
			// Play the mesh animation for withdrawing the fuel nozzle
			if (MeshAnimator)
			{
				MeshAnimator.Reverse();
				MeshAnimator.Play();
			}
			// Stop pumping sound loop
			PlayPumpingLoop(false);
			break;
		case State.Dragging:
			
			// Leaving FuelFinished by dragging sets DoNotSnapToTank. Without it, the nozzle would
			// snap straight back into the tank it was just pulled from.
			DoNotSnapToTank = PreviousState == State.FuelFinished;
			// Remove the pulsing if currently pulsing
			StopPulse();
			// Keep tank open as it is already open if State.FuelFinished
			FuelingVehicle.Current.OpenTank();

			break;
		case State.Exiting:
			// Remove any controls
			Touch = null;
			// Navigate to exit scene
			if (SagoNavigation.SceneNavigator.Instance != null) 
			{
				FuelSceneController.NavigateToAutoExitScene();
			}
			else
			{
				Debug.LogError("Couldn't find scene navigator in " + gameObject.name, this);
				// We can't recover from this without some serious programming, set
				// the nozzle back to normal so the player can continue playing.
				// This must happen in the scene GameObject
				SetState(State.ReturningToPump);
			}
			break;
		default:
			Debug.LogWarning("Unhandled set state: " + CurrentState, this);
			break;
		}
	}
	
	#endregion
	
	
	
	#region Test Methods
	// Checks to see whether the tip the output of the nozzle is in range
	// of the intended tank position.  Similarly, checks to see whether
	// the rotated model is within range.
	private bool IsTankInRange(float distanceScale = 1.0f)
	{
		// To prevent accidental magnetism we should only check a very close
		// range to have the user be precise.  This will also make a cool effect
		// where it feels like we are actually pushing the nozzle into the fuel tank
		// without having to be very precise.
		float distanceThreshold = 1.0f * distanceScale * distanceScale;
		
		// The nozzle's position (aka the nozzle output in the scene) is within range
		return ((Vector2)FuelTankPosition - (Vector2)OutputOffset.transform.position).sqrMagnitude < distanceThreshold
			// The renderered nozzle's bounds center is within range (allows us to check
			// the full mesh of the nozzle and not just its output position, see above)
			|| ((Vector2)FuelTankPosition - (Vector2)Renderer.bounds.center).sqrMagnitude < distanceThreshold;
	}
	
	private bool IsAtTank ()
	{
		// Check to see whether we're close to our target position.
		// The approximate nozzle output position is within range of the target
		return (((Vector2)FuelTankPosition - (Vector2)OutputOffset.transform.position).sqrMagnitude < 0.0001f
				// and the rotated nozzle angle is within range of the target angle
				&& Mathf.Abs(Rotation - FuelingAngle) < 0.5f);
	}
	
	private bool IsAtPump ()
	{
		// The parent's origin is the rest point at the pump, matching the parent position that
		// ReturningToPump moves towards.
		return ((Vector2)Transform.localPosition).sqrMagnitude < 0.0001f
			&& Mathf.Abs(Rotation) < 0.5f;
	}
	
	#endregion
	
	
	
	#region Pulsate Methods
	
	private void StartPulse ()
	{
		this.m_scaleVelocity = Vector3.zero;
	}
	
	private void StopPulse ()
	{
		// Do nothing, state machine handles this, but must
		// define it so that the summary comments make sense in
		// the state machine
	}
	
	private void UpdatePulse ()
	{
		// Only want to bounce if waiting on pump and about to fuel, or fuel finished
		if ((CurrentState == State.WaitingOnPump && !IsFuelFull) || CurrentState == State.FuelFinished)
		{
			// Dividing by 0.5 gives a one second sine period, and the scale swings by 10%. At 0.25
			// s, t is π/2 and the scale is 1.1 times InitialScale.
			float t = Mathf.PI * (Time.time - CurrentStateStartTime) / 0.5f;
			float f = 1.0f + Mathf.Sin(t) * 0.1f;
			this.Transform.localScale = f * InitialScale;
		}
		else
		{
			// Eases back to InitialScale. StartPulse zeroes m_scaleVelocity so each ease starts
			// from rest.
			this.Transform.localScale = Vector3.SmoothDamp(Transform.localScale, InitialScale, ref this.m_scaleVelocity, SMOOTH_TIME_NONDRAG);
		}
	}
	
	#endregion
	
	
	
	#region TouchArea Delegates
	
	/// <summary>
	/// The treat to grab the fuel nozzle and pull it to a position
	/// More often then not we'll want the touch position to be the position of the fuel nozzle
	/// but the user may initiate a touch near the middle, or in some allowed threshold.  
	/// </summary>
	/// <param name="touchArea">Touch area that should be checked to ensure we only store proper touches</param>
	/// <param name="touch">Touch to store the touch value of the nozzle</param>
	private void OnTouchDown (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		// If we are in a fixed position and no tank, allow the user to drag us around
		if (CurrentState != State.Dragging)
		{
			Touch = touch;
			// Keeps the grab point where the finger landed, so the nozzle does not jump to the
			// touch. Dragging then eases this offset toward TouchOffsetTarget.
			TouchOffset = Position - TouchToWorldPoint(touch);
			TouchOffsetVelocity = Vector2.zero;
			
			AudioSet.Play("PickUp");
		}
	}
	
	#endregion
	
	
	#region Movement Methods
	
	private void MoveTowards (Vector3 targetPosition, float smoothTime = SMOOTH_TIME_NONDRAG)
	{
		Vector3 velocity = Velocity;
		// Keeps the current z, so movement stays in the xy plane.
		targetPosition.z = Position.z;
		Position = Vector3.SmoothDamp(Position, targetPosition, ref velocity, smoothTime);
		Velocity = velocity;
	}
	
	private void MoveInstant(Vector3 targetPosition)
	{
		targetPosition.z = Position.z;
		Position = targetPosition;
	}
	
	
	
	private void RotateTowards (float angle, float time = 0.25f)
	{
		angle = Mathf.SmoothDampAngle(Rotation, angle, ref m_angularVelocity, time);
		// Rotates about the output tip instead of the pivot, so the tip stays put while the body
		// turns. Only the smoothed delta from the current z angle is applied.
		this.Transform.RotateAround(this.OutputOffset.transform.position, Vector3.forward, angle - Rotation);
	}

	#endregion
	
	
	#region Utility Methods

	/// <summary>
	/// Takes a point in screen space and returns it in view space at the nozzles depth in front of the camera
	/// </summary>
	/// <returns>Point, stored within a Vector3, displaced to the actual position coinciding with the depth of the nozzle</returns>
	/// <param name="screenPoint">Screen point.</param>
	private Vector3 ScreenToWorldPoint (Vector2 screenPoint)
	{
		return Camera.ScreenToWorldPoint((Vector3)screenPoint
			// There is an inherent z displacement the user might want between the fuel nozzle and the camera.
			// In orthographic games this should remain zero, however, for those set up in perspective
			// projection there will be some depth the user wants to maintain.
			+ (Position.z - Camera.transform.position.z)
			// View space adjusting only adjusts screen space, we still need to scale
			// to compensate for the z offset we had
			* Vector3.forward);
	}
	
	
	/// <summary>
	/// Converts a touch (from TouchArea / TouchArea Observer / TouchHandler) in screen space into view space
	/// </summary>
	/// <returns>Touch point in orld space where the Fuel Nozzle's z-depth is considered</returns>
	/// <param name="touch">Touch.</param>
	private Vector3 TouchToWorldPoint (PelneTra.Touch touch)
	{
		return ScreenToWorldPoint(touch.Position);
	}
	
	#endregion
	
	#region Mesh Animator Delegates
	
	public void OnMeshAnimatorJump(MelvoRo.MeshAnimator animator)
	{
		if (MeshAnimator && animator == MeshAnimator && HoseAttachPositions != null)
		{
			// Frames past the end of the array reuse the last attach position.
			int index = Mathf.Clamp(animator.CurrentIndex, 0, HoseAttachPositions.Length-1);
			HoseAttach.transform.localPosition = HoseAttachPositions[index];
		}
	}
	
	#endregion
	#region Audio
	
	private void PlayPumpingLoop (bool play)
	{
		if (!SoundLoopPumping)
		{
			return;
		}
		
		// Without an AudioManager instance, the loop is neither started nor stopped.
		if (!JalteTra.AudioManager.Instance)
		{
			return;
		}
		
		// Play or Stop is called only on a change, so an already playing loop is not restarted.
		if (PumpingLoopSource.isPlaying != play)
		{
			if (play)
			{
				PumpingLoopSource.Play();
			}
			else
			{
				PumpingLoopSource.Stop();
			}
		}
	}
	
	#endregion
	
}

}
