// Stand-in for the Unity engine: Resources, which loads the assets the game ships under src/Resources/.
// The build copies them beside the assemblies; each asset is a JSON file of its serialized fields
// (with "m_Script", the asset's class, and "m_Name"), read by AssetFile.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        /// <summary>The asset at the path (relative to a Resources folder, without extension) if it is of the type, else null.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!s_Loaded.TryGetValue(path, out Object asset) || asset == null)
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources", path + ".json");
                if (!File.Exists(file)) return null;
                asset = AssetFile.Read(File.ReadAllText(file), systemTypeInstance);
                if (asset == null) return null;
                s_Loaded[path] = asset;
            }
            return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
        }
    }
}
