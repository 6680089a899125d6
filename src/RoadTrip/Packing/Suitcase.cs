namespace RoadTrip.Packing
{
	using System.Collections.Generic;

	using UnityEngine;

	/// <summary>
	/// The open suitcase that the items are packed into. It holds them as a stack: the top item shows
	/// a little above the rim, and when another lands on it, it moves down out of sight. It tells the
	/// items where they fold, land and settle, and keeps the items on their way in through the opening.
	/// </summary>
	public class Suitcase : MonoBehaviour
	{
		#region Exposed Properties

		/// <summary>
		/// The rim of the suitcase, where the top item shows.
		/// </summary>
		[SerializeField]
		protected Transform m_top;

		/// <summary>
		/// Where the top of the item below the top one goes, out of sight.
		/// </summary>
		[SerializeField]
		protected Transform m_secondPosition;

		/// <summary>
		/// Where an item is folded before it goes in.
		/// </summary>
		[SerializeField]
		protected Transform m_foldingPosition;

		/// <summary>
		/// The area over the opening where a dropped item gets packed.
		/// </summary>
		[SerializeField]
		protected Collider2D m_hotspot;

		/// <summary>
		/// The widest an item may be inside; wider ones are scaled down.
		/// </summary>
		[SerializeField]
		protected float m_maxItemWidth;

		#endregion

		#region Local variables

		private Transform m_transform;
		private SuitcaseLid m_suitcaseLid;
		private readonly List<PackableObject> m_contents = new List<PackableObject>();
		private readonly List<PackableObject> m_opening = new List<PackableObject>();

		#endregion

		#region Public Properties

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

		public SuitcaseLid SuitcaseLid
		{
			get
			{
				if (!m_suitcaseLid)
				{
					m_suitcaseLid = GetComponentInChildren<SuitcaseLid>();
				}
				return m_suitcaseLid;
			}
		}

		/// <summary>
		/// The packed items, from the bottom up.
		/// </summary>
		public IList<PackableObject> Contents
		{
			get { return m_contents.AsReadOnly(); }
		}

		public PackableObject Top
		{
			get { return m_contents.Count > 0 ? m_contents[m_contents.Count - 1] : null; }
		}

		/// <summary>
		/// Where the next item lands: on the top item, or on the rim when the suitcase is empty.
		/// </summary>
		public Vector3 TopOfContents
		{
			get
			{
				Vector3 position = TopOfSuitcase;
				if (Top)
				{
					position.y = Top.Renderer.bounds.max.y;
				}
				return position;
			}
		}

		public Vector3 TopOfSuitcase
		{
			get { return m_top.position; }
		}

		public Vector3 SecondPosition
		{
			get { return m_secondPosition.position; }
		}

		public Vector3 FoldingPosition
		{
			get { return m_foldingPosition.position; }
		}

		public float MaxItemWidth
		{
			get { return m_maxItemWidth; }
		}

		#endregion

		#region Public Methods

		public bool IsInHotspot(Vector3 position)
		{
			return m_hotspot.OverlapPoint(position);
		}

		/// <summary>
		/// An item starts on its way in.
		/// </summary>
		public void InOpening(PackableObject item)
		{
			if (!m_opening.Contains(item))
			{
				m_opening.Add(item);
			}
		}

		/// <summary>
		/// An item has settled or moved down, out of the way of the opening.
		/// </summary>
		public void ClearOfOpening(PackableObject item)
		{
			m_opening.Remove(item);
		}

		/// <summary>
		/// Puts an item on top; the one it lands on moves down. An item that comes back up to the top
		/// is already there.
		/// </summary>
		public void Add(PackableObject item)
		{
			PackableObject below = Top;
			if (below == item)
			{
				return;
			}

			m_contents.Add(item);
			if (below)
			{
				below.MoveDown();
			}
		}

		/// <summary>
		/// Takes the top item out; the one below comes back up.
		/// </summary>
		public void Remove()
		{
			if (m_contents.Count == 0)
			{
				return;
			}

			m_contents.RemoveAt(m_contents.Count - 1);
			if (Top)
			{
				Top.MoveUp();
			}
		}

		/// <summary>
		/// The items on their way in land at once, everything settles and the lid closes.
		/// </summary>
		public void Close()
		{
			foreach (PackableObject item in m_opening.ToArray())
			{
				if (item)
				{
					item.InstantPack();
				}
			}
			foreach (PackableObject item in m_contents.ToArray())
			{
				item.InstantMoveDown();
			}
			SuitcaseLid.Close();
		}

		#endregion
	}
}
