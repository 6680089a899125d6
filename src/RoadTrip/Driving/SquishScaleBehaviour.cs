using UnityEngine;

namespace RoadTrip.Driving
{
	/// <summary>
	/// A squash and stretch: the bounce of TalsaVio.BounceScaleBehaviour with width and height in opposite
	/// phase (a squish first widens and flattens), taken about LocalBottom so that the feet stay on the ground.
	/// </summary>
	public class SquishScaleBehaviour : TalsaVio.BounceScaleBehaviour
	{
		#region Properties
		/// <summary>
		/// The point in local space that stays where it is while the scale changes: the bottom centre of the mesh.
		/// </summary>
		public Vector3 LocalBottom
		{
			get { return m_LocalBottom; }
			set { m_LocalBottom = value; }
		}
		#endregion

		#region Member Variables
		[SerializeField]
		private Vector3 m_LocalBottom;
		#endregion

		#region Class Methods
		/// <summary>
		/// Ends the squish early and puts the scale back at rest.
		/// </summary>
		public void Stop()
		{
			Settle();
		}

		protected override void ApplyOffset(float offset)
		{
			Vector3 scale = Vector3.Scale(InitialScale, new Vector3(1f + offset, 1f - offset, 1f));
			transform.localPosition += transform.localRotation * Vector3.Scale(transform.localScale - scale, LocalBottom);
			transform.localScale = scale;
		}
		#endregion
	}
}
