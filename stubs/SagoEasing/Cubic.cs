// Replacement for the SagoEasing library: cubic easing from one value to another over t from 0 to 1.
using UnityEngine;

namespace SagoEasing
{
    public static class Cubic
    {
        public static float EaseIn(float from, float to, float t)
        {
            return from + (to - from) * t * t * t;
        }

        public static Vector3 EaseIn(Vector3 from, Vector3 to, float t)
        {
            return from + (to - from) * (t * t * t);
        }

        public static Vector3 EaseOut(Vector3 from, Vector3 to, float t)
        {
            float u = t - 1f;
            return from + (to - from) * (u * u * u + 1f);
        }

        public static float EaseInOut(float from, float to, float t)
        {
            float u = 2f * t - 2f;
            return from + (to - from) * (t < 0.5f ? 4f * t * t * t : 0.5f * u * u * u + 1f);
        }
    }
}
