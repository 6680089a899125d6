// Replacement for the CalterelFX library: the sparkle effect, a marker on the object whose mesh animator
// plays the sparkle's frames.
using UnityEngine;

namespace CalterelFX
{
    public class Sparkle : MonoBehaviour { }
}
