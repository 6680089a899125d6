/*
 * Plays the animation for the host's current state through a MeshAnimatorMultiplexer, finding the
 * animator by the state's enum name. Setting State triggers playback only when the value actually
 * changes. Start plays the initial state and attaches a stop observer to every animator. When the
 * Appear animation stops complete, the host moves to Idle.
 */
using UnityEngine;
using MelvoRo;

namespace RoadTrip.Map
{
    public class HostController : MonoBehaviour
    {
        protected HostState m_State;

        private Transform m_Transform;

        #region Properties

        public MeshAnimatorMultiplexer Mux
        {
            get
            {
                // Not cached, so each access calls GetComponent.
                return this.GetComponent<MeshAnimatorMultiplexer>();
            }
        }

        public HostState State
        {
            get
            {
                return m_State;
            }

            set
            {
                if( m_State != value )
                {
                    m_State = value;
                    this.ChangeState();
                }
            }
        }

        public Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? this.GetComponent<Transform>();
                return m_Transform;
            }
        }

        #endregion

        #region MonoBehaviours

        void Start()
        {
            this.ChangeState();
            foreach (var animator in this.Mux.Animators)
            {
                var observer = animator.gameObject.AddComponent<MeshAnimatorObserver>();
                observer.StopDelegate = OnMeshAnimatorStop;
            }
            return;
        }

        #endregion

        #region Implementation

        private void ChangeState()
        {
            this.Mux.Play( this.Mux.GetAnimator( this.State.ToString() ) );
        }

        private void OnMeshAnimatorStop(MeshAnimator animator)
        {
            var appearAnimator = this.Mux.GetAnimator( HostState.Appear.ToString() );
            // Stops from other animators, or an Appear that stops before completing, leave the
            // state unchanged.
            if( animator == appearAnimator && animator.IsComplete )
            {
                this.State = HostState.Idle;
            }
        }

        #endregion
    }
}
