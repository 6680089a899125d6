// Replacement for the SagoEasing library: easing that lands on the target and bounces to rest on it.
using UnityEngine;

namespace SagoEasing
{
    public static class Bounce
    {
        public static Vector3 EaseOut(Vector3 from, Vector3 to, float t)
        {
            float e;
            if (t < 1f / 2.75f)
            {
                e = 7.5625f * t * t;
            }
            else if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                e = 7.5625f * t * t + 0.75f;
            }
            else if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                e = 7.5625f * t * t + 0.9375f;
            }
            else
            {
                t -= 2.625f / 2.75f;
                e = 7.5625f * t * t + 0.984375f;
            }
            return from + (to - from) * e;
        }
    }
}
