// Replacement for the SagoEasing library: easing that winds up with a growing spring before it snaps to the target.
using System;
using UnityEngine;

namespace SagoEasing
{
    public static class Elastic
    {
        /// <summary>
        /// Amplitude is the largest swing as a share of the distance (at least 1); period is the length of a swing in t.
        /// </summary>
        public static Vector3 EaseIn(Vector3 from, Vector3 to, float t, float amplitude, float period)
        {
            if (t <= 0f)
            {
                return from;
            }
            if (t >= 1f)
            {
                return to;
            }
            float a = Mathf.Max(amplitude, 1f);
            float s = period / (2f * Mathf.PI) * (float)Math.Asin(1f / a);
            float u = t - 1f;
            float e = -a * Mathf.Pow(2f, 10f * u) * Mathf.Sin((u - s) * 2f * Mathf.PI / period);
            return from + (to - from) * e;
        }
    }
}
