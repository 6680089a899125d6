using UnityEngine;

namespace RoadTrip.PitStop.Fuel {
/// <summary>
/// The hose of the fuel pump. It hangs from the pump's hose connection
/// to the hose attach point of the nozzle, and its mesh is rebuilt as
/// either of them moves. While the pump is pumping, swells of fuel run
/// along the hose from the pump to the nozzle.
/// </summary>
public class FuelHose : MonoBehaviour
{
	
	[SerializeField]
	protected float m_thickness = 0.15f;
	
	[SerializeField]
	protected float m_sag = 1.0f;
	
	[SerializeField]
	protected int m_segmentCount = 24;
	
	[SerializeField]
	protected float m_pulseSpeed = 3.0f;
	
	[SerializeField]
	protected float m_pulseSpacing = 1.0f;
	
	[SerializeField]
	protected float m_pulseSwell = 0.6f;
	
	
	
	private Transform m_transform;
	private FuelPump m_fuelPump;
	private Mesh m_mesh;
	
	
	
	#region Accessors
	
	/// <summary>
	/// Gets the width of the hose in world units.
	/// </summary>
	protected float Thickness { get { return m_thickness; } }
	
	/// <summary>
	/// Gets how far the middle of the hose hangs below its two ends.
	/// </summary>
	protected float Sag { get { return m_sag; } }
	
	/// <summary>
	/// Gets the number of straight pieces the hose is made of.
	/// </summary>
	protected int SegmentCount { get { return Mathf.Max(1, m_segmentCount); } }
	
	/// <summary>
	/// Gets how fast the swells of fuel run along the hose, in world units a second.
	/// </summary>
	protected float PulseSpeed { get { return m_pulseSpeed; } }
	
	/// <summary>
	/// Gets the distance between two swells of fuel along the hose.
	/// </summary>
	protected float PulseSpacing { get { return m_pulseSpacing; } }
	
	/// <summary>
	/// Gets how much wider the hose is at a swell, as a fraction of its width.
	/// </summary>
	protected float PulseSwell { get { return m_pulseSwell; } }
	
	/// <summary>
	/// Gets or sets the nozzle at the free end of the hose.
	/// </summary>
	protected FuelNozzle Nozzle { get; set; }
	
	/// <summary>
	/// Gets a value indicating whether fuel is flowing through the hose.
	/// </summary>
	protected bool IsPumping { get; private set; }
	
	/// <summary>
	/// Gets the time the fuel started to flow.
	/// </summary>
	protected float PumpingStartTime { get; private set; }
	
	/// <summary>
	/// Gets the pump the hose belongs to.
	/// </summary>
	protected FuelPump FuelPump
	{
		get
		{
			if (!m_fuelPump)
			{
				m_fuelPump = GetComponentInParent<FuelPump>();
			}
			return m_fuelPump;
		}
	}
	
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
	
	/// <summary>
	/// Gets the end of the hose at the pump, in the plane of the hose.
	/// </summary>
	private Vector3 PumpEnd { get { return InHosePlane(FuelPump.FuelHoseConnection.position); } }
	
	/// <summary>
	/// Gets the end of the hose at the nozzle, in the plane of the hose.
	/// </summary>
	private Vector3 NozzleEnd { get { return InHosePlane(Nozzle.HoseAttach.transform.position); } }
	
	/// <summary>
	/// Gets or sets the ends the mesh was last built between.
	/// </summary>
	private Vector3 BuiltPumpEnd { get; set; }
	private Vector3 BuiltNozzleEnd { get; set; }
	
	/// <summary>
	/// Gets or sets a value indicating whether the mesh was last built with swells.
	/// </summary>
	private bool IsBuiltSwollen { get; set; }
	#endregion
	
	
	
	#region Public Methods
	
	/// <summary>
	/// Joins the hose to the given nozzle and builds its mesh.
	/// </summary>
	/// <param name="nozzle">The nozzle at the free end of the hose.</param>
	public void BuildHose (FuelNozzle nozzle)
	{
		Nozzle = nozzle;
		
		if (!m_mesh)
		{
			m_mesh = new Mesh();
			m_mesh.name = "Fuel Hose";
			m_mesh.MarkDynamic();
			
			MeshFilter filter = GetComponent<MeshFilter>();
			if (!filter)
			{
				filter = gameObject.AddComponent<MeshFilter>();
			}
			filter.sharedMesh = m_mesh;
			
			if (!GetComponent<MeshRenderer>())
			{
				gameObject.AddComponent<MeshRenderer>();
			}
		}
		
		Rebuild();
	}
	
	/// <summary>
	/// Rebuilds the hose when the pump or the nozzle has moved, and
	/// every frame while fuel is flowing through it.
	/// </summary>
	public void UpdateHose ()
	{
		if (!Nozzle || !m_mesh)
		{
			return;
		}
		
		if (IsPumping || IsBuiltSwollen || PumpEnd != BuiltPumpEnd || NozzleEnd != BuiltNozzleEnd)
		{
			Rebuild();
		}
	}
	
	/// <summary>
	/// Starts the fuel flowing from the pump to the nozzle.
	/// </summary>
	public void StartPumping ()
	{
		if (!IsPumping)
		{
			IsPumping = true;
			PumpingStartTime = Time.time;
		}
	}
	
	/// <summary>
	/// Stops the fuel flowing; the hose goes back to its even width.
	/// </summary>
	public void StopPumping ()
	{
		IsPumping = false;
	}
	
	#endregion
	
	
	
	#region Mesh Methods
	
	/// <summary>
	/// Builds the hose as a strip along the curve from the pump to the nozzle.
	/// </summary>
	private void Rebuild ()
	{
		Vector3 pumpEnd = PumpEnd;
		Vector3 nozzleEnd = NozzleEnd;
		BuiltPumpEnd = pumpEnd;
		BuiltNozzleEnd = nozzleEnd;
		IsBuiltSwollen = IsPumping;
		
		int count = SegmentCount;
		Vector3[] points = new Vector3[count + 1];
		float[] distances = new float[count + 1];
		for (int i = 0; i <= count; ++i)
		{
			points[i] = PointAt((float)i / count, pumpEnd, nozzleEnd);
			if (i > 0)
			{
				distances[i] = distances[i - 1] + (points[i] - points[i - 1]).magnitude;
			}
		}
		
		Vector3[] vertices = new Vector3[2 * (count + 1)];
		for (int i = 0; i <= count; ++i)
		{
			Vector3 direction = points[i < count ? i + 1 : count] - points[i > 0 ? i - 1 : 0];
			direction = direction.sqrMagnitude > 0.0f ? direction.normalized : Vector3.right;
			Vector3 side = 0.5f * WidthAt(distances[i]) * new Vector3(-direction.y, direction.x, 0.0f);
			vertices[2 * i] = Transform.InverseTransformPoint(points[i] + side);
			vertices[2 * i + 1] = Transform.InverseTransformPoint(points[i] - side);
		}
		
		int[] triangles = new int[6 * count];
		for (int i = 0; i < count; ++i)
		{
			triangles[6 * i] = 2 * i;
			triangles[6 * i + 1] = 2 * i + 1;
			triangles[6 * i + 2] = 2 * i + 2;
			triangles[6 * i + 3] = 2 * i + 2;
			triangles[6 * i + 4] = 2 * i + 1;
			triangles[6 * i + 5] = 2 * i + 3;
		}
		
		m_mesh.Clear();
		m_mesh.vertices = vertices;
		m_mesh.triangles = triangles;
	}
	
	/// <summary>
	/// A point along the hose: a curve whose middle hangs below both ends.
	/// </summary>
	/// <param name="t">0 at the pump, 1 at the nozzle.</param>
	private Vector3 PointAt (float t, Vector3 pumpEnd, Vector3 nozzleEnd)
	{
		Vector3 sag = Sag * Vector3.down;
		float u = 1.0f - t;
		return u * u * u * pumpEnd
			+ 3.0f * u * u * t * (pumpEnd + sag)
			+ 3.0f * u * t * t * (nozzleEnd + sag)
			+ t * t * t * nozzleEnd;
	}
	
	/// <summary>
	/// The width of the hose at a distance along it from the pump. While
	/// pumping, the swells leave the pump one spacing apart and run on
	/// to the nozzle; the hose is even where the fuel has not reached.
	/// </summary>
	private float WidthAt (float distance)
	{
		if (!IsPumping || PulseSpacing <= 0.0f)
		{
			return Thickness;
		}
		
		float behindFront = PulseSpeed * (Time.time - PumpingStartTime) - distance;
		if (behindFront < 0.0f)
		{
			return Thickness;
		}
		
		float swell = 0.5f - 0.5f * Mathf.Cos(2.0f * Mathf.PI * behindFront / PulseSpacing);
		return Thickness * (1.0f + PulseSwell * swell);
	}
	
	private Vector3 InHosePlane (Vector3 position)
	{
		position.z = Transform.position.z;
		return position;
	}
	
	#endregion
}
}
