using UnityEngine;

namespace RoadTrip.Driving.Interactive
{
	/// <summary>
	/// Dandelion particles.
	/// 
	/// Exists for the sole purpose of finding the
	/// ParticleSystem associated with the Dandelion parent
	/// </summary>
	public class DandelionParticles : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
		{

		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}
	}
}
