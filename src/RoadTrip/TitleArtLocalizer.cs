/*
 * On start, loads the localized prefab and spawns one instance under this object, doing nothing if
 * the reference or the loaded asset is null.
 */
using UnityEngine;
using CalterelLocalization;

namespace RoadTrip
{
    public class TitleArtLocalizer : MonoBehaviour
    {
        [SerializeField]
        LocalizedPrefabReference m_LocalizedTitlePrefabs;

        void Start()
        {
            if (m_LocalizedTitlePrefabs != null)
            {
                var prefabAsset = m_LocalizedTitlePrefabs.Load();
                if (prefabAsset != null)
                {
                    var instance = Instantiate(prefabAsset.asset) as GameObject;

                    instance.transform.parent = transform;
                    // Setting the parent keeps the world position, so this line moves the instance
                    // to the parent's origin.
                    instance.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
