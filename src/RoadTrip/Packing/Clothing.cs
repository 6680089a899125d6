/*
 * Specializes a packable item that can hang from a clothesline through a DistanceJoint2D, and it
 * counts as attached while the joint has a connected body. While a touch holds an attached item,
 * FixedUpdate measures the drag in world space against the clothesline's detach distance and asks
 * the clothesline to release the item. Entering Dropped or Hide hands the item back to the
 * clothesline for recycling. A tap packs the item even while it hangs, detaching it first.
 */
namespace RoadTrip.Packing
{
	using UnityEngine;

	using PelneTra;

	public class Clothing : PackableObject
	{
		[SerializeField]
		protected Vector2 m_anchorOffsetLeft;

		[SerializeField]
		protected Vector2 m_anchorOffsetRight;

		private Clothesline m_clothesline;
		private DistanceJoint2D m_joint;

		#region Public Properties

		public Vector2 AnchorOffsetLeft
		{
			get { return m_anchorOffsetLeft; }
		}

		public Vector2 AnchorOffsetRight
		{
			get { return m_anchorOffsetRight; }
		}

		public Clothesline Clothesline
		{
			get
			{
				if (!m_clothesline)
				{
					m_clothesline = GetComponentInParent<Clothesline>();
				}
				return m_clothesline;
			}
		}

		public float DetachDistance
		{
			get { return Clothesline.DetachDistance; }
		}

		public DistanceJoint2D Joint
		{
			get
			{
				if (!m_joint)
				{
					m_joint = GetComponent<DistanceJoint2D>();
				}
				return m_joint;
			}
		}

		public override bool IsAttached
		{
			get { return Joint.connectedBody != null; }
		}

		#endregion

		#region Unity Methods

		protected override void Start()
		{
			base.Start();

			if (NormalVisuals && FoldedVisuals)
			{
				// Squashes the unfolded visuals to a quarter of their height and depth. The base
				// scaling code then eases NormalVisuals back toward InitialScale, so the item
				// grows into view.
				NormalVisuals.transform.localScale = new Vector3(1f, 0.25f, 0.25f);
			}
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			if (Touch != null && IsAttached)
			{
				Vector2 initialPosition = (Vector2)ScreenToWorldPoint(Touch.InitialPosition);
				Vector2 currentPosition = (Vector2)ScreenToWorldPoint(Touch.Position);
				// Measures from where the touch began, not from the last frame, so a slow steady
				// pull still adds up.
				float distanceSquared = (initialPosition - currentPosition).sqrMagnitude;

				// Squared lengths avoid a square root. With a detach distance of 1, a drag of 0.8
				// keeps the item hanging and a drag of 1.2 releases it.
				if (distanceSquared > DetachDistance * DetachDistance)
				{
					Clothesline.DetachClothing(this);
				}
			}
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color(0.5f, 1f, 0.1f, 1f);
			Gizmos.DrawWireSphere(Transform.TransformPoint(AnchorOffsetLeft), 0.1f);
			Gizmos.DrawWireSphere(Transform.TransformPoint(AnchorOffsetRight), 0.1f);
		}

		#endregion

		protected override void SetState(State newState)
		{
			State previousState = CurrentState;
			base.SetState(newState);

			// The base may turn Dropped into Waiting for an attached item, or ignore a repeated
			// state. Recycling therefore runs only when the state really changed.
			if (previousState != CurrentState)
			{
				if (CurrentState == State.Dropped)
				{
					Clothesline.RecycleClothing(this);
				}
				else if (CurrentState == State.Hide)
				{
					Clothesline.RecycleClothing(this);
				}
			}
		}

		#region Input Handling

		public override void OnTouchEnded(PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				base.OnTouchEnded(touch);

				if (IsTouchATap(touch) && !Suitcase.SuitcaseLid.IsPartiallyClosed)
				{
					// Unlike the base handler, a tap on a hanging item is allowed. The joint is
					// released first so the packing motion is not held back by it.
					if (IsAttached)
					{
						Clothesline.DetachClothing(this);
					}
					SetState(State.BeginPacking);
				}
				else
				{
					SetState(State.Dropped);
				}
			}
		}

		private Vector3 ScreenToWorldPoint(Vector2 screenPoint)
		{
			// Sets the screen point's z to the depth between the camera and the item, so the point
			// is unprojected onto the item's own plane.
			return Camera.ScreenToWorldPoint((Vector3)screenPoint + (Position.z - Camera.transform.position.z) * Vector3.forward);
		}

		private Vector3 TouchToWorldPoint(PelneTra.Touch touch)
		{
			return ScreenToWorldPoint(touch.Position);
		}

		#endregion
	}
}
