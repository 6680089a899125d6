// Replacement for the CalterelLocalization library: a prefab per language, loaded for the player's language.
using System;
using System.Globalization;
using UnityEngine;

namespace CalterelLocalization
{
    [Serializable]
    public class LocalizedPrefabReference
    {
        /// <summary>Two-letter language codes ("en", "fr", ...), one per prefab.</summary>
        [SerializeField] private string[] m_Languages = new string[0];
        [SerializeField] private GameObject[] m_Prefabs = new GameObject[0];

        /// <summary>The prefab for the current UI language, else the first one; null when there is none.</summary>
        public LocalizedAsset Load()
        {
            if (m_Prefabs.Length == 0) return null;
            int index = Array.IndexOf(m_Languages, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            return new LocalizedAsset(m_Prefabs[index >= 0 && index < m_Prefabs.Length ? index : 0]);
        }
    }
}
