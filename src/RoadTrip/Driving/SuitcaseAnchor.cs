using UnityEngine;

namespace RoadTrip.Driving {
	/// <summary>
	/// The point on the vehicle where the suitcase rides in the trunk.
	/// </summary>
	public class SuitcaseAnchor : MonoBehaviour {
		[System.NonSerialized] protected Transform m_Transform;

		public Transform Transform {
			get {
				this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
				return this.m_Transform;
			}
		}
	}
}
