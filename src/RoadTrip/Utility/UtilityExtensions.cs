/*
 * Returns true as soon as any active T renderer on the object or its descendants is visible, and
 * false when none are or none exist.
 */
using UnityEngine;

namespace RoadTrip.Utility
{
    public static class UtilityExtensions
    {
        public static bool IsVisible<T>(this GameObject go) where T : Renderer
        {
            foreach (var r in go.GetComponentsInChildren<T>())
            {
                if (r.isVisible) { return true; }
            }
            return false;
        }
    }
}
