using UnityEngine;

namespace RoadTrip.Map
{
    /// <summary>
    /// Controller for scrolling destinations
    /// </summary>
    public class ScrollController : MonoBehaviour
    {
    } // class ScrollController

} // namespace RoadTrip.Map
