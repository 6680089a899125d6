namespace RoadTrip.Packing
{
	using System.Collections;

	using UnityEngine;

	/// <summary>
	/// The suitcase's lid. It stands open until the suitcase closes, then swings shut; from the moment
	/// it starts to move nothing more goes in or comes out.
	/// </summary>
	public class SuitcaseLid : MonoBehaviour
	{
		#region Exposed Properties

		/// <summary>
		/// The lid's angle when shut, in degrees.
		/// </summary>
		[SerializeField]
		protected float m_closedAngle;

		/// <summary>
		/// How long the lid takes to shut, in seconds.
		/// </summary>
		[SerializeField]
		protected float m_closeTime;

		#endregion

		#region Public Properties

		public bool IsPartiallyClosed { get; protected set; }

		public bool IsClosed { get; protected set; }

		#endregion

		#region Unity Methods

		protected void Reset()
		{
			m_closedAngle = 0f;
			m_closeTime = 0.5f;
		}

		#endregion

		public void Close()
		{
			if (!IsPartiallyClosed)
			{
				IsPartiallyClosed = true;
				StartCoroutine(DoClose());
			}
		}

		private IEnumerator DoClose()
		{
			float openAngle = transform.localEulerAngles.z;
			for (float time = 0f; time < m_closeTime; time += Time.deltaTime)
			{
				transform.localEulerAngles = new Vector3(0f, 0f, Mathf.LerpAngle(openAngle, m_closedAngle, time / m_closeTime));
				yield return null;
			}
			transform.localEulerAngles = new Vector3(0f, 0f, m_closedAngle);
			IsClosed = true;
		}
	}
}
