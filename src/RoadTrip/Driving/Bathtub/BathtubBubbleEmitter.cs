using System.Collections.Generic;
using UnityEngine;


namespace RoadTrip.Driving.Bathtub
{
    /// <summary>
    /// Blows the bathtub's bubbles: every few frames a copy of the bubble rises from here with a little
    /// push sideways. An expired bubble rests, hidden, until it is blown again.
    /// </summary>
    public class BathtubBubbleEmitter : MonoBehaviour
    {
        [SerializeField]
        private BathtubBubble m_Bubble;

        [SerializeField]
        private int m_MinFramesBetweenBubbles = 8;

        [SerializeField]
        private int m_MaxFramesBetweenBubbles = 16;

        private readonly Stack<BathtubBubble> m_Resting = new Stack<BathtubBubble>();

        private int FramesBeforeBubble { get; set; }

        #region Unity

        protected void Update()
        {
            if (--FramesBeforeBubble < 1)
            {
                Blow();
            }
        }

        #endregion

        #region Bubbles

        private void Blow()
        {
            var bubble = m_Resting.Count > 0 ? m_Resting.Pop() : Instantiate(m_Bubble);
            bubble.gameObject.SetActive(true);
            bubble.ExpireAction = OnBubbleExpire;
            bubble.Transform.position = transform.position;
            bubble.Velocity = UnityEngine.Random.Range(-0.02f, 0.02f) * Vector3.right;
            FramesBeforeBubble = UnityEngine.Random.Range(m_MinFramesBetweenBubbles, m_MaxFramesBetweenBubbles);
        }

        private void OnBubbleExpire(BathtubBubble bubble)
        {
            bubble.gameObject.SetActive(false);
            m_Resting.Push(bubble);
        }

        #endregion
    }
}
