// Replacement for the SagoNavigation library: the default loading indicator.
using UnityEngine;

namespace SagoNavigation
{
    public class LoadingSpinner : LoadingIndicator
    {
        public static LoadingSpinner Create()
        {
            return new GameObject("LoadingSpinner").AddComponent<LoadingSpinner>();
        }
    }
}
