using UnityEngine;

namespace TalsaVio
{
    /// <summary>
    /// The frame-rate meter that every scene controller carries.
    /// </summary>
    public class FramesPerSecond : MonoBehaviour
    {
    }
}
