/*
 * Hands out mesh animators in random rounds: NextAnimator draws without replacement from
 * UnusedAnimators, which refills itself from AllAnimators when it is null or empty. Setting
 * AllAnimators clears the unused list, so the next draw starts from the new set.
 */
using System.Collections.Generic;
using UnityEngine;
using MelvoRo;
namespace RoadTrip
{
    public class MeshAnimatorPool : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// List Of All Animators
        /// </summary>
        [SerializeField]
        protected List<MeshAnimator> m_AllAnimators;

        #endregion

        #region Non Serialized Fields

        /// <summary>
        /// List Of Unused Animators
        /// </summary>
        [System.NonSerialized]
        protected List<MeshAnimator> m_UnusedAnimators;

        #endregion


        /// <summary>
        /// Gets or sets a list of all mesh animators in the pool.
        /// </summary>
        public List<MeshAnimator> AllAnimators
        {
            get
            {
                m_AllAnimators = m_AllAnimators ?? new List<MeshAnimator>();
                return m_AllAnimators;
            }
            set
            {
                m_AllAnimators = value;
                m_UnusedAnimators = null;
            }
        }

        public MeshAnimator NextAnimator
        {
            get
            {
                MeshAnimator result = null;
                // An empty pool yields null.
                if (AllAnimators.Count > 0)
                {
                    // get animator
                    if (UnusedAnimators.Count == 1)
                    {
                        result = UnusedAnimators[0];
                        // Clearing here makes the Remove below act on a refilled list, so the last
                        // animator of a round is left out of the start of the next round: with A,
                        // B and C, ending on C leaves A and B.
                        UnusedAnimators = null;
                    }
                    else
                    {
                        result = UnusedAnimators[Random.Range(0, UnusedAnimators.Count)];
                    }

                    // Remove drops only the first match, so an animator listed twice can be drawn
                    // twice per round.
                    UnusedAnimators.Remove(result);
                }

                return result;
            }
        }

        public List<MeshAnimator> UnusedAnimators
        {
            get
            {
                // Refilling when the list is empty, not just null, starts a new round once every
                // animator has been drawn.
                if (m_UnusedAnimators == null || m_UnusedAnimators.Count == 0)
                {
                    m_UnusedAnimators = new List<MeshAnimator>(AllAnimators);
                }

                return m_UnusedAnimators;
            }
            set { m_UnusedAnimators = value; }
        }
    }
}
