/*
 * A layer is a name's index in the map, and a name that is not found gives -1. GetMask ORs
 * together one bit for each name it finds, and LayerToName reads the map back, giving an empty
 * string for any missing entry.
 */
namespace TalsaVio.Content
{
    /// <summary>
    /// The layer lookups of UnityEngine.LayerMask, done against a content's own
    /// layer table (index = layer number) instead of the host project's.
    /// </summary>
    public static class LayerMask
    {
        #region Public Methods
        public static int GetMask(string[] map, params string[] names)
        {
            int mask = 0;
            if (names != null)
            {
                foreach (string name in names)
                {
                    int layer = NameToLayer(map, name);
                    // Unknown, null or empty names add no bit: with map {"Default", "UI", "Water"}
                    // and names "Water" and "Fog", the mask is 1 << 2 = 4.
                    if (layer != -1)
                    {
                        mask |= 1 << layer;
                    }
                }
            }
            return mask;
        }

        public static string LayerToName(string[] map, int layer)
        {
            if (map == null || layer < 0 || layer >= map.Length)
            {
                return string.Empty;
            }
            return map[layer] ?? string.Empty;
        }

        public static int NameToLayer(string[] map, string name)
        {
            if (map == null || string.IsNullOrEmpty(name))
            {
                return -1;
            }
            return System.Array.IndexOf(map, name);
        }
        #endregion
    }
}
