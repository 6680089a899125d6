/*
 * Restarts this object's legacy Animation whenever the scroll animator jumps to index 7. Start
 * adds a MeshAnimatorObserver to the ScrollController's object and sends its jump callback here.
 * OnDestroy removes that observer so it does not outlive this controller.
 */
using MelvoRo;
using UnityEngine;

namespace RoadTrip.Map
{
    public class MapController : MonoBehaviour
    {
        [System.NonSerialized]
        protected MeshAnimatorObserver m_ScrollObserver;

        [System.NonSerialized]
        protected ScrollController m_ScrollController;

        #region Properties

        public MeshAnimatorObserver ScrollObserver
        {
            get
            {
                return m_ScrollObserver;
            }
            protected set
            {
                m_ScrollObserver = value;
            }
        }

        public ScrollController ScrollController
        {
            get
            {
                // Searched for in the scene on first access and cached. Start depends on it being
                // present.
                m_ScrollController = m_ScrollController ?? FindObjectOfType<ScrollController>();
                return m_ScrollController;
            }
        }

        #endregion

        private void OnDestroy()
        {
            if (this.m_ScrollObserver != null)
            {
                Destroy(this.m_ScrollObserver);
                this.m_ScrollObserver = null;
            }
        }

        private void Start()
        {
            this.ScrollObserver = this.ScrollController.gameObject.AddComponent<MeshAnimatorObserver>();
            this.ScrollObserver.JumpDelegate = OnScrollAnimatorJump;
        }

        #region Implementation

        private void OnScrollAnimatorJump(MeshAnimator animator)
        {
            if (animator.CurrentIndex == 7)
            {
                var animation = this.GetComponent<UnityEngine.Animation>();
                if (animation)
                {
                    animation.Stop();
                    // Calling Stop, Rewind and Play in this order restarts the clip from its
                    // beginning, even when it is already playing.
                    animation.Rewind();
                    animation.Play();
                }
            }
            return;
        }

        #endregion
    }
}
