// Replacement for the SagoNavigation library: a fade to black on the way out and from black on the way in.
using System.Collections;
using UnityEngine;

namespace SagoNavigation
{
    public class FadeTransition : SceneTransition
    {
        /// <summary>The length of the fade in seconds.</summary>
        public float Duration { get; set; } = 0.5f;

        /// <summary>How far the screen is covered: 0 clear, 1 black.</summary>
        public float Alpha { get; private set; }

        public static FadeTransition Create()
        {
            return new GameObject("FadeTransition").AddComponent<FadeTransition>();
        }

        public override IEnumerator Run()
        {
            float from = Direction == Directions.Out ? 0f : 1f;
            float to = 1f - from;
            for (float t = 0f; t < Duration; t += Time.deltaTime)
            {
                Alpha = Mathf.Lerp(from, to, t / Duration);
                yield return null;
            }
            Alpha = to;
        }
    }
}
