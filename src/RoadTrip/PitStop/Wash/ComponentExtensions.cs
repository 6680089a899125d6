/*
 * Returns the first T found on a component's own object or its children, optionally searching
 * inactive objects too.
 */
using UnityEngine;

namespace RoadTrip.PitStop.Wash {
  public static class ComponentExtensions {
    public static T GetComponentInChildren<T>(this Component component, bool includeInactive)
        where T : Component {
      T[] child = component.GetComponentsInChildren<T>(includeInactive);
      // An empty or null result array yields null instead of an index error.
      return child != null && child.Length > 0 ? child[0] : null;
    }
  }
}
