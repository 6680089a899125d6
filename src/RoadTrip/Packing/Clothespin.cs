/*
 * Throws a pinned sprite clear once Detach is called. The object moves to the hierarchy root,
 * becomes a dynamic body and gets a random impulse and spin. It is destroyed after it has fallen
 * out of view. Each random range in the Inspector is a base value plus or minus an offset. The
 * Transform, Rigidbody and Renderer properties look up their components on first use and cache
 * them.
 */
namespace RoadTrip.Packing
{
	using System.Collections;

	using UnityEngine;

	public class Clothespin : MonoBehaviour
	{
		[SerializeField]
		protected Vector2 m_baseVelocity;

		[SerializeField]
		protected Vector2 m_velocityOffset;

		[SerializeField]
		protected float m_baseAngularSpeed;

		[SerializeField]
		protected float m_angularSpeedOffset;

		private Transform m_transform;
		private Rigidbody2D m_rigidbody;
		private Renderer m_renderer;

		#region Public Properties

		public Vector2 BaseVelocity
		{
			get { return m_baseVelocity; }
		}

		public Vector2 VelocityOffset
		{
			get { return m_velocityOffset; }
		}

		public float BaseAngularSpeed
		{
			get { return m_baseAngularSpeed; }
		}

		public float AngularSpeedOffset
		{
			get { return m_angularSpeedOffset; }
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

		public Rigidbody2D Rigidbody
		{
			get
			{
				if (!m_rigidbody)
				{
					m_rigidbody = GetComponent<Rigidbody2D>();
				}
				return m_rigidbody;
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

		/// <summary>
		/// Unity calls this when the component is added or reset in the Inspector, and it seeds the
		/// default launch ranges.
		/// </summary>
		public void Reset()
		{
			m_baseVelocity = new Vector2(0f, 5f);
			m_velocityOffset = new Vector2(0.25f, 1f);
			m_baseAngularSpeed = 0f;
			m_angularSpeedOffset = 20f;
		}

		public void Detach()
		{
			StartCoroutine(DoLife());
		}

		private IEnumerator DoLife()
		{
			// Reparenting to the root detaches the pin from whatever it was riding on, so it falls
			// in world space.
			Transform.parent = Transform.root;
			Rigidbody.isKinematic = false;
			// Each axis is the base plus the offset times a value in [-1, 1]. With the defaults, x
			// lands in [-0.25, 0.25] and y in [4, 6].
			Vector2 force = BaseVelocity + new Vector2((Random.value - 0.5f) * 2f * VelocityOffset.x, (Random.value - 0.5f) * 2f * VelocityOffset.y);;
			Rigidbody.AddForce(force, ForceMode2D.Impulse);
			// With the defaults the spin impulse falls in [-20, 20].
			float torque = BaseAngularSpeed + (Random.value - 0.5f) * 2f * AngularSpeedOffset;
			Rigidbody.AddTorque(torque, ForceMode2D.Impulse);

			// The parent is now the root. The pin stays alive while it is still visible or above
			// the root's height, and is destroyed once it is both off screen and below that
			// height.
			while (Renderer.isVisible || Transform.position.y > Transform.parent.position.y)
			{
				yield return null;
			}

			Destroy(gameObject);
		}
	}
}
