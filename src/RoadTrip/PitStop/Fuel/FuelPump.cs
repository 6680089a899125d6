using UnityEngine;
using System.Collections.Generic;

namespace RoadTrip.PitStop.Fuel {
public class FuelPump : MonoBehaviour, PelneTra.ITouchAreaObserver
{
	
	[SerializeField]
	protected GameObject[] m_digits = null;
	
	[SerializeField]
	protected GameObject m_fuelNozzleRestingSpot = null;
	
	[SerializeField]
	protected GameObject m_fuelHoseConnection = null;
	
	[SerializeField]
	protected AudioClip m_soundPumpTap = null;
	
	[SerializeField]
	protected int m_fillAmount;
	
	[SerializeField]
	protected float m_fuelRate;
	
	
	
	private Transform m_transform;
	
	
	
	#region Accessors
	
	/// <summary>
	/// Gets the digits objects to the pump that are displayed 
	/// for the amount of fuel being fed to their vehicle.
	/// </summary>
	public GameObject[] DigitObjects { get { return m_digits; } }

	/// <summary>
	/// Gets the fuel nozzle resting position.
	/// </summary>
	/// <value>The fuel nozzle resting position.</value>
	public Vector3 FuelNozzleRestingPosition
	{
		get
		{
			if (m_fuelNozzleRestingSpot)
			{
				return m_fuelNozzleRestingSpot.transform.position;
			}
			
			return transform.position;
		}
	}

	/// <summary>
	/// Gets the fuel hose connection.
	/// </summary>
	/// <value>The fuel hose connection.</value>
	public Transform FuelHoseConnection { get { return m_fuelHoseConnection.transform; } }

	/// <summary>
	/// Gets the sound pump tap.
	/// </summary>
	/// <value>The sound pump tap.</value>
	public AudioClip SoundPumpTap { get { return m_soundPumpTap; } }

	/// <summary>
	/// Gets the amount of fuel the player can pump.  In most
	/// instances, this will be the total number of digits
	/// that can be held by the fuel pump.
	/// </summary>
	/// <value>The fill amount.</value>
	public int FillAmount { get { return m_fillAmount; } }

	/// <summary>
	/// Gets the fuel rate.  Indicates how fast the pump
	/// will add fuel to the readout.
	/// </summary>
	/// <value>The fuel rate.</value>
	public float FuelRate { get { return m_fuelRate; } }

	/// <summary>
	/// Gets or sets the digit text meshes
	/// </summary>
	protected List<TextMesh> DigitTextMeshes { get; set; }

	/// <summary>
	/// Gets the transform.
	/// </summary>
	/// <value>The transform.</value>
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
	#endregion
	
	
	
	#region MonoBehaviour Methods
	
	private void OnEnable ()
	{
		DigitTextMeshes = new List<TextMesh>();
		// Cache the objects.
		foreach (GameObject digitObject in DigitObjects)
		{
			TextMesh mesh = digitObject.GetComponentInChildren<TextMesh>();
			if (mesh)
			{
				DigitTextMeshes.Add(mesh);
			}
		}
		
		// Setup the observer
		PelneTra.TouchAreaObserver observer = GetComponent<PelneTra.TouchAreaObserver>();
		if (observer)
		{
			observer.TouchDownDelegate = OnTouchDown;
		}
	}
	#endregion
	
	
	
	#region ITouchAreaObserver Methods
	public void OnTouchCancelled (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		// Do nothing
	}
	
	public void OnTouchDown (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		FuelNozzle nozzle = FindObjectOfType<FuelNozzle>();
		
		if (nozzle)
		{
			nozzle.TouchedPump(touch);
		}
	}
	
	public void OnTouchEnter (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		// Do nothing
	}
	
	public void OnTouchExit (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		// Do nothing
	}
	
	public void OnTouchUp (PelneTra.TouchArea touchArea, PelneTra.Touch touch)
	{
		// Do nothing
	}
	
	#endregion
	
	
	
	#region Public Methods
	
	/// <summary>
	/// Sets the digit objects to the given fuel amount number
	/// </summary>
	/// <param name="fuelReading">A value from 0 to the largest number the digits can show.</param>
	public void SetReadout (int fuelReading)
	{
		// Get each digit and set it accordingly
		int digitCount = DigitTextMeshes.Count;
		if (digitCount == 0)
		{
			return;
		}
		
		fuelReading = (int)Mathf.Clamp(fuelReading, 0, Mathf.Pow(10, digitCount) - 1);
		string format = "{0:D" + digitCount + "}";
		string fuelText = string.Format(format, fuelReading);
		for (int i = 0; i < fuelText.Length; ++i)
		{
			DigitTextMeshes[i].text = fuelText.Substring(i,1);
		}
	}
	
	/// <summary>
	/// Sets the digit objects to the given fuel amount number
	/// </summary>
	/// <param name="fuelAmount">A value from 0.0f to FillAmount for the fuel pump</param>
	public void SetReadout (float fuelAmount)
	{
		SetReadout(Mathf.RoundToInt(fuelAmount));
	}
	
	#endregion
}

}
