using UnityEngine;
using System.Collections;

namespace RoadTrip.PitStop.Fuel {

public class FuelingVehicle : MonoBehaviour, IVehicle {
	
	[SerializeField]
	private VehicleType m_vehicleType;
	
	[SerializeField]
	protected FuelType m_fuelType;
	
	[SerializeField]
	protected GameObject m_fuelTankPosition = null;
	
	
	
	private PelneTra.TouchArea m_touchArea;
	
	private MelvoRo.MeshAnimatorMultiplexer m_tankMux;
	
	
	
	#region Accessors 
	
	/// <summary>
	/// Gets the type of this vehicle (i.e. [Car, Truck, Bike])
	/// </summary>
	/// <value>The type of the vehicle</value>
	public VehicleType Type { get { return m_vehicleType; } }
	
	/// <summary>
	/// Gets the type of fuel this vehicle uses
	/// </summary>
	public FuelType FuelType { get { return m_fuelType; } }

	/// <summary>
	/// Gets the fuel tank position.
	/// </summary>
	/// <value>The fuel tank position.</value>
	public Vector3 FuelTankPosition
	{
		get
		{
			if (m_fuelTankPosition)
			{
				return m_fuelTankPosition.transform.position;
			}
			else
			{
				Debug.LogWarning(string.Format("Fuel Tank Position not set on {0}", gameObject.name), this);
				return Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Sets up or gets the gas tank touch area
	/// TouchAreaObserver automagically added and set with the OnTouchDown method when this is set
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
					m_touchArea.TouchAnywhere = false;
					m_touchArea.UseRendererBounds = false;
					m_touchArea.UseUnboundTouches = true;
					m_touchArea.Bounds = new Bounds(this.FuelTankPosition, 2.0f * new Vector3(1.0f, 1.0f, 0.5f));
					m_touchArea.Priority = 1;
					
					// Observer
					PelneTra.TouchAreaObserver observer = gameObject.AddComponent<PelneTra.TouchAreaObserver>();
					observer.TouchDownDelegate = OnTouchDown;
				}
			}
			return m_touchArea;
		}
	}
	
	/// <summary>
	/// Gets the animator multiplexer of the gas tank door
	/// </summary>
	public MelvoRo.MeshAnimatorMultiplexer TankMux
	{
		get
		{
			if (!m_tankMux)
			{
				m_tankMux = GetComponentInChildren<MelvoRo.MeshAnimatorMultiplexer>();
			}
			return m_tankMux;
		}
	}
	
	
	
	/// <summary>
	/// Gets or sets a value indicating whether this instance is bouncing.
	/// </summary>
	private bool IsBouncing { get; set; }
	
	/// <summary>
	/// Gets or sets the current FuelingVehicle in the game
	/// </summary>
	public static FuelingVehicle Current { get; protected set; }
	
	#endregion
	
	
	
	#region MonoBehaviour Methods
	
	private void OnEnable () { Current = this; }
	
	private void OnDisable ()
	{
		if (Current == this) { Current = null; }
	}
	
	private void Start ()
	{
		// This TouchArea now begins listening for touches
		this.TouchArea.enabled = true;
	
		// Apply layout and scaling to vehicle if necessary
		ZenneVex.LayoutComponent layoutComponent = GetComponentInParent<ZenneVex.LayoutComponent>();
		if (layoutComponent)
		{
			layoutComponent.Apply();
		}
	}
	
	#endregion
	
	
	
	#region Public Methods
	
	/// <summary>
	/// Configures the tank to open
	/// </summary>
	public void OpenTank ()
	{
		MelvoRo.MeshAnimator openAnimator = TankMux.GetAnimator("Open");
		bool isOpenTankCurrent = (TankMux.Animator == openAnimator)
								&& (openAnimator.IsPlaying || openAnimator.IsComplete);
		
		if (!isOpenTankCurrent)
		{
			TankMux.Play(openAnimator);
		
			// Start the bounce animation
			if (!this.IsBouncing)
			{
				StartCoroutine(BounceTank(openAnimator));
			}
		}
	}
	
	/// <summary>
	/// Configures the tank to close
	/// </summary>
	public void CloseTank ()
	{
		MelvoRo.MeshAnimator closeAnimator = TankMux.GetAnimator("Close");
		bool isCloseTankCurrent = (TankMux.Animator == closeAnimator)
								&& (closeAnimator.IsPlaying || closeAnimator.IsComplete);
		
		if (!isCloseTankCurrent)
		{
			TankMux.Play(closeAnimator);
			
			// Play the closing sound
			if (GetComponent<AudioSource>() != null) {
				GetComponent<AudioSource>().PlayDelayed (0.8f);
			}
		}
	}
	
	private IEnumerator BounceTank (MelvoRo.MeshAnimator openTank)
	{
		if (this.IsBouncing) { yield break; }
		this.IsBouncing = true;
		
		Transform tank = openTank.GetComponent<Transform>();
		Vector3 tankCenter = tank.InverseTransformPoint(this.FuelTankPosition);
		Vector3 initialPosition = tank.position;
		Vector3 initialScale = tank.localScale;
		
		// Wait until the open tank animation is finished before bouncing
		while (!openTank.IsComplete) { yield return null; }
		
		// Bounce for a short period of time
		float startTime = Time.time;
		while (Time.time <= startTime + 1.5f*0.25f)
		{
			float t = Time.time - startTime;
			
			float sin = 1.0f + 0.15f*Mathf.Sin(4.0f * (3.0f/2.25f) * Mathf.PI * t);
			Vector3 localScale = new Vector3(sin, sin, sin);
			
			tank.localScale = localScale;
			Vector3 delta = localScale - initialScale;
			tank.position = initialPosition - Vector3.Scale(tankCenter, delta);
			
			yield return null;
		}
		
		// Reset
		tank.localScale = initialScale;
		tank.position = initialPosition;
		this.IsBouncing = false;
	}
	
	#endregion
	
	
	
	private void OnTouchDown (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		FuelNozzle nozzle = FindObjectOfType<FuelNozzle>();
		
		if (nozzle)
		{
			nozzle.TouchedTank(touch);
		}
	}
}
}
