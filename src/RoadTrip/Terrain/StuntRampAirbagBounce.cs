using UnityEngine;
using JalteTra;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Calls the <see cref="AudioSet"/> when the airbag bounces.
    /// </summary>
    public class StuntRampAirbagBounce : MonoBehaviour
    {
        [System.NonSerialized]
        protected AudioSet m_AudioSet;
        
        /// <summary>
        /// Gets the audio set.
        /// </summary>
        /// <value>The audio set.</value>
        public AudioSet AudioSet
        {
            get
            {
                m_AudioSet = m_AudioSet ?? this.GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }
        
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("VehicleWheel"))
            {
                if (collision.relativeVelocity.magnitude > 3)
                {
                    this.AudioSet.Play("Bounce");
                }
            }
        }
    }
}
