/*
 * Drives Jinja's animations through a multiplexer by state name. Play records the state and
 * callback and starts the animator named after the state. Update polls until that animator
 * completes, and then Complete switches to Idle unless the state was Out and calls the callback
 * with the finished state. Update also keeps the face's gaze, blink and anchor in step with the
 * current animation frame.
 */
using System;
using MelvoRo;
using UnityEngine;

namespace RoadTrip.Jinja
{
    /// <summary>
    /// Jinja, who comes in, idles, reacts and goes out again, each with the animation named after
    /// its state. A callback given with an animation is told of the state that has just finished.
    /// </summary>
    public class JinjaController : MonoBehaviour
    {
        #region Properties

        public JinjaState State { get; private set; }

        public JinjaFace Face
        {
            get
            {
                // Passing true also finds a face on an inactive child, and a found face is cached
                // for later calls.
                m_Face = m_Face ?? GetComponentInChildren<JinjaFace>(true);
                return m_Face;
            }
        }

        private MeshAnimatorMultiplexer Multiplexer
        {
            get
            {
                m_Multiplexer = m_Multiplexer ?? GetComponentInChildren<MeshAnimatorMultiplexer>(true);
                return m_Multiplexer;
            }
        }

        #endregion

        #region Member Variables

        [NonSerialized]
        private JinjaFace m_Face;

        [NonSerialized]
        private MeshAnimatorMultiplexer m_Multiplexer;

        [NonSerialized]
        private Action<JinjaState> m_Callback;

        [NonSerialized]
        private bool m_Animating;

        #endregion

        #region Class Methods

        public void PlayInAnimation(Action<JinjaState> callback = null)
        {
            Play(JinjaState.In, callback);
        }

        public void PlayOutAnimation(Action<JinjaState> callback)
        {
            Play(JinjaState.Out, callback);
        }

        public void PlayHappyReaction(Action<JinjaState> callback)
        {
            Play(JinjaState.Happy, callback);
        }

        public void LookForward()
        {
            Face.LookTarget = null;
        }

        /// <summary>
        /// A new Play replaces any pending callback, so an interrupted animation's callback is
        /// never called.
        /// </summary>
        private void Play(JinjaState state, Action<JinjaState> callback)
        {
            State = state;
            m_Callback = callback;
            m_Animating = true;
            Multiplexer.Play(Multiplexer.GetAnimator(state.ToString()));
        }

        /// <summary>
        /// The callback and flag are cleared and Idle is started before calling back, so an
        /// animation that the callback starts is not overridden.
        /// </summary>
        private void Complete()
        {
            JinjaState finished = State;
            Action<JinjaState> callback = m_Callback;
            m_Callback = null;
            m_Animating = false;

            // Out stays as it is, and every other state falls back to Idle, which is not flagged
            // as animating and so keeps playing.
            if (finished != JinjaState.Out)
            {
                State = JinjaState.Idle;
                Multiplexer.Play(Multiplexer.GetAnimator(State.ToString()));
            }

            if (callback != null)
            {
                callback(finished);
            }
        }

        #endregion

        #region MonoBehaviour Methods

        private void Update()
        {
            if (m_Animating && Multiplexer.Animator.IsComplete)
            {
                Complete();
            }

            if (Face)
            {
                Face.TrackLookTarget();
                Face.UpdateBlink();
                Face.UpdateAnchor(Multiplexer.Animator.CurrentIndex);
            }
        }

        #endregion
    }
}
