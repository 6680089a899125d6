using UnityEngine;

namespace TalveLio
{
    /// <summary>
    /// A group of objects ordered by depth; its elements name it through IDepthGroupElement.
    /// </summary>
    public class DepthGroup : MonoBehaviour
    {
    }
}
