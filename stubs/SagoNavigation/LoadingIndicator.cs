// Replacement for the SagoNavigation library: what the navigator shows while the next scene loads.
using UnityEngine;

namespace SagoNavigation
{
    public class LoadingIndicator : MonoBehaviour
    {
    }
}
