/*
 * Drives a pit stop character's animations through a small state machine. Start seeds an end time
 * for every state and enters Idle. Each frame, Update picks a transition from the distance to the
 * current vehicle and from how long ago states ended. SetState records the old state's end time
 * and solos the matching animator in the child MeshAnimatorMultiplexer. Wave, LongWave and Sleep
 * let other code ask for an animation, but only from Idle. Timed states go back to Idle, or on to
 * Sleeping, once their animator reports it is complete.
 */
namespace RoadTrip.PitStop {
    using MelvoRo;
    using RoadTrip.Driving;
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    public class PitStopRosie : MonoBehaviour {
        [Tooltip("The minimum amount of time that Rosie must be idle before waving to the player again")]
        [SerializeField]
        protected float m_minWaveRepeatInterval;
        [Tooltip("The minimum distance that the player must be closer than before Rosie will wave")]
        [SerializeField]
        protected float m_waveReactionDistance;
        [Tooltip("The minimum amount of time that Rosie must be idle before doing a long wave again")]
        [SerializeField]
        protected float m_minLongWaveRepeatInterval;
        [Tooltip("The minimum distance that the player must be away from Rosie before falling asleep")]
        [SerializeField]
        protected float m_minSleepDistance;
        [SerializeField]
        protected float m_minSleepRepeatInterval;

        protected enum State {
            Unknown = 0,
            Idle,
            Wave,
            LongWave,
            FallAsleep,
            Sleeping,
            WakeUp
        }

        private Transform m_transform;
        private MeshAnimatorMultiplexer m_animationMux;

        const string ANIM_IDLE_LOOP = "Idle";
        const string ANIM_WAVE = "Idle to Excited";
        const string ANIM_LONGWAVE = "Wave";
        const string ANIM_SLEEP_LOOP = "Sleeping Loop";
        const string ANIM_WAKEUP = "Sleep to Wakeup";

        public float MinWaveRepeatInterval { get { return m_minWaveRepeatInterval; } }
        public float WaveReactionDistance { get { return m_waveReactionDistance; } }
        public float MinLongWaveRepeatInterval { get { return m_minLongWaveRepeatInterval; } }
        public float MinSleepDistance { get { return m_minSleepDistance; } }
        public float MinSleepRepeatInterval { get { return m_minSleepRepeatInterval; } }
        public Transform Transform { get { if (!m_transform) { m_transform = GetComponent<Transform>(); } return m_transform; } }

        protected State CurrentState { get; set; }
        protected float CurrentStateStartTime { get; set; }
        protected float CurrentStateTime { get { return Time.time - CurrentStateStartTime; } }
        protected Dictionary<State, float> StateLastEndTimes { get; set; }

        public MeshAnimatorMultiplexer AnimationMux { get { if (!m_animationMux) { m_animationMux = GetComponentInChildren<MeshAnimatorMultiplexer>(); } return m_animationMux; } }
        protected MeshAnimator CurrentAnimator { get; set; }

        /// <summary>
        /// Unity calls this when the component is added or reset in the inspector, giving these
        /// defaults in seconds and world units.
        /// </summary>
        private void Reset() {
            m_minWaveRepeatInterval = 5.0f;
            m_waveReactionDistance = 2.0f;
            m_minLongWaveRepeatInterval = 8.0f;
            m_minSleepDistance = 2.25f;
            m_minSleepRepeatInterval = 5.0f;
        }

        private void Start() {
            StateLastEndTimes = new Dictionary<State, float>();
            foreach(State state in Enum.GetValues(typeof(State))) {
                // -1 means the state has never ended. TimeSince turns it into infinity, so the
                // first wave, long wave or sleep is never held back by a repeat interval.
                StateLastEndTimes.Add(state, -1);
            }			
            // CurrentState still holds its default, Unknown, here, so this call is not ignored as
            // a repeat, and Unknown gets an end time.
            SetState(State.Idle);
        }
        private void Update() {
            switch(CurrentState) {
                case State.Idle:
                    // The checks run in order and only the first true one fires. Wave's end time
                    // is stamped when it returns to Idle, so this waits MinWaveRepeatInterval
                    // after the last wave finished. With the defaults, a car within 2 units is
                    // waved at again 5 seconds after the previous wave ended.
                    if(TimeSince(State.Wave) > MinWaveRepeatInterval && IsVehicleInRange(WaveReactionDistance)) {
                        SetState(State.Wave);
                    } else if(TimeSince(State.LongWave) > MinLongWaveRepeatInterval && CurrentStateTime > 0.5f * MinWaveRepeatInterval) {
                        SetState(State.LongWave);
                    } else if(!IsVehicleInRange(MinSleepDistance) && TimeSince(State.Sleeping) > MinSleepRepeatInterval) {
                        SetState(State.FallAsleep);
                    }
                    break;
                case State.Wave:
                    if(CurrentAnimator.IsComplete) {
                        SetState(State.Idle);
                    }
                    break;
                case State.LongWave:
                    if(CurrentAnimator.IsComplete) {
                        SetState(State.Idle);
                    }
                    break;
                case State.FallAsleep:
                    if(CurrentAnimator.IsComplete) {
                        SetState(State.Sleeping);
                    }
                    break;
                case State.Sleeping:
                    // Either radius wakes her, so in effect the larger of the two applies.
                    if(IsVehicleInRange(MinSleepDistance) || IsVehicleInRange(WaveReactionDistance)) {
                        SetState(State.WakeUp);
                    }
                    break;
                case State.WakeUp:
                    if(CurrentAnimator.IsComplete) {
                        SetState(State.Idle);
                    }
                    break;
            }
        }
        
        public void Wave() {
            if(CurrentState == State.Idle) {
                SetState(State.Wave);
            }
        }
        public void LongWave() {
            if(CurrentState == State.Idle) {
                SetState(State.LongWave);
            }
        }
        public void Sleep() {
            if(CurrentState == State.Idle) {
                SetState(State.FallAsleep);
            }
        }

        /// <summary>
        /// Re-entering the current state does nothing, leaving its end time, start time and
        /// animation untouched.
        /// </summary>
        protected void SetState(State newState) {
            if(CurrentState == newState) {
                return;
            }
            
            // This is stamped before the state changes, so it is the end time of the state being
            // left, which TimeSince reads later.
            StateLastEndTimes[CurrentState] = Time.time;
            CurrentState = newState;
            CurrentStateStartTime = Time.time;

            switch(CurrentState) {
					
                case State.Idle:
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_IDLE_LOOP);
                    AnimationMux.Solo(CurrentAnimator);
                    break;
                case State.Wave:
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_WAVE);
                    AnimationMux.Solo(CurrentAnimator);
                    CurrentAnimator.Play();
                    break;
                case State.LongWave:
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_LONGWAVE);
                    AnimationMux.Solo(CurrentAnimator);
                    CurrentAnimator.Play();
                    break;
                case State.FallAsleep:
                    // Falling asleep reuses the wake-up clip played backwards. WakeUp below sets
                    // it forward again, since both states share the same animator.
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_WAKEUP);
                    CurrentAnimator.Reverse();
                    AnimationMux.Solo(CurrentAnimator);
                    CurrentAnimator.Play();
                    break;
                case State.Sleeping:
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_SLEEP_LOOP);
                    AnimationMux.Solo(CurrentAnimator);
                    CurrentAnimator.Play();
                    break;
                case State.WakeUp:
                    CurrentAnimator = AnimationMux.GetAnimator(ANIM_WAKEUP);
                    CurrentAnimator.Forward();
                    AnimationMux.Solo(CurrentAnimator);
                    CurrentAnimator.Play();
                    break;

            }
        }

        protected bool IsVehicleInRange(float range) {
            if(VehicleController.Current) {
                // Positions are cast to Vector2, so z is ignored, and squared lengths are compared
                // to skip a square root: a range of 2 means a squared distance under 4.
                return ((Vector2)VehicleController.Current.Body.VehicleTransform.position - (Vector2)Transform.position).sqrMagnitude < range * range;
            }
            return false;
        }
        /// <summary>
        /// Returns the seconds since the given state was last left, or infinity if it never has
        /// been.
        /// </summary>
        protected float TimeSince(State sinceStateLastFinished) {
            float at = StateLastEndTimes[sinceStateLastFinished];
            if(at < 0) {
                return Mathf.Infinity;
            }
            return Time.time - at;
        }
    }
}
