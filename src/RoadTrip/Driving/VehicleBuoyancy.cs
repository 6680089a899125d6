using RoadTrip.Physics;
using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// Lets the vehicle float: in water its body is lifted by the share of it that is under the surface,
	/// and it spins and splashes the less the more buoyant it is.
	/// </summary>
	public class VehicleBuoyancy : MonoBehaviour, IBuoyant {
		/// <summary>
		/// How strongly the water lifts the body, from 0 (it sinks) to 1.
		/// </summary>
		[SerializeField] protected float m_Buoyancy = 0.5f;

		[System.NonSerialized] protected Collider2D m_Collider;

		public float Buoyancy {
			get { return this.m_Buoyancy; }
		}

		private Collider2D Collider {
			get {
				if (this.m_Collider == null) {
					this.m_Collider = this.GetComponent<Collider2D>();
				}
				return this.m_Collider;
			}
		}

		/// <summary>
		/// The share of the body below the water level: 0 clear of the water, 1 under it.
		/// </summary>
		public float GetAreaUnder(float waterLevel) {
			Bounds bounds = this.Collider.bounds;
			if (bounds.size.y <= 0f) {
				return 0f;
			}
			return Mathf.Clamp01((waterLevel - bounds.min.y) / bounds.size.y);
		}
	}
}
