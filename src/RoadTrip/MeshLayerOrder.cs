using UnityEngine;

namespace RoadTrip
{
    /// <summary>
    /// Controller for determining a mesh layer order
    /// </summary>
    public class MeshLayerOrder : MonoBehaviour {

        /// <summary>
        /// name of the sortinglayer to be set
        /// </summary>
        [SerializeField]
        private string m_SortingLayerName = default;
        /// <summary>
        /// integer value for where it is displayed
        /// </summary>
        [SerializeField]
        private int m_SortingOrder = default;

        private void Start()
        {
            MeshRenderer[] rs = GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer r in rs)
            {
                r.sortingLayerName = m_SortingLayerName;
                r.sortingOrder = m_SortingOrder;
            }
        }
    }
}
