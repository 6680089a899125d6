/*
 * Drives one character's mesh animations through a small state machine. Start enters Idle, which
 * solos the idle animator. Greet enters Greeting, which picks a greeting name for the story
 * manager's current location, or else from the defaults, then solos and plays it. Update watches
 * the playing animator: when an intro whose name ends in "In" completes, it moves on to the
 * matching loop, and when any other greeting completes, it returns to Idle. Relax forces Idle.
 * Every animator is looked up by name through the MeshAnimatorMultiplexer found among the
 * children.
 */
using MelvoRo;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Destination
{
    /// <summary>
    /// ArrivalCharacter works with the MeshAnimatorMultiplexer to play one loop over and over.
    /// When ArrivalCharacter gets the Greet() call, it jumps to a greeting animation and then
    /// returns to it's loop.
    /// </summary>
    public class ArrivalCharacter : MonoBehaviour, ICharacter
    {
        #region Inner Classes 
        // State setting helper class
        [Serializable]
        public class LocationGreeting
        {
            /// <summary>
            /// Starts with an empty greeting list so names can be added at once, as Reset does.
            /// </summary>
            public LocationGreeting(LocationType locationType)
            {
                LocationType = locationType;
                Greetings = new List<string>();
            }

            public LocationType LocationType
            {
                get { return m_locationType; }
                set { m_locationType = value; }
            }

            public List<string> Greetings
            {
                get { return m_greetings; }
                set { m_greetings = value; }
            }

            [SerializeField]
            protected LocationType m_locationType;

            [SerializeField]
            protected List<string> m_greetings;
        }
        #endregion

        #region Properties
        public CharacterType CharacterType
        {
            get { return m_characterType; }
        }

        public string  IdleLoop
        {
            get { return m_idleLoop; }
            protected set { m_idleLoop = value; }
        }

        public List<string> DefaultGreetings
        {
            get { return m_defaultGreetings; }
            protected set { m_defaultGreetings = value; }
        }

        public List<LocationGreeting> LocationGreetings
        {
            get { return m_locationGreetings; }
            protected set { m_locationGreetings = value; }
        }

        public Transform Transform
        {
            get
            {
                if (!m_transform)
                {
                    m_transform = GetComponent<Transform>();
                }
                return m_transform;
            }
        }

        public MeshAnimatorMultiplexer AnimationMux
        {
            get
            {
                // Found once and cached; Unity's null test repeats the search on each access while
                // none is found or after the cached one is destroyed.
                if (!m_animationMux)
                {
                    m_animationMux = GetComponentInChildren<MeshAnimatorMultiplexer>();
                }
                return m_animationMux;
            }
        }

        /// <summary>
        /// Unknown is the first value, so a new instance starts in Unknown and the Idle request in
        /// Start passes SetState's same-state check.
        /// </summary>
        protected enum State { Unknown, Idle, Greeting }

        protected State CurrentState { get; set; }
        protected float CurrentStateStartTime { get; set; }
        protected MeshAnimator CurrentAnimator { get; set; }
        #endregion

        #region Member Variables
        [SerializeField]
        protected CharacterType m_characterType;

        [SerializeField]
        protected string m_idleLoop;

        [Tooltip("If there are no location-specific greetings, then one of these will be randomly chosen")]
        [SerializeField]
        protected List<string> m_defaultGreetings;

        [Tooltip("If there is a specific set of greetings for a location, one will be selected from it; otherwise a default greeting will be used")]
        [SerializeField]
        protected List<LocationGreeting> m_locationGreetings;

        private Transform m_transform;
        private MeshAnimatorMultiplexer m_animationMux;
        #endregion

        #region MonoBehaviour Methods

        private void Start()
        {
            SetState(State.Idle);
        }

        private void Update()
        {
            switch(CurrentState)
            {
                case State.Unknown:
                    break;
                case State.Idle:
                    break;
                case State.Greeting:
                {
                    // Only an animator named with an "In" suffix chains into a loop. The state
                    // stays Greeting while that loop plays, and Idle follows only when it reports
                    // completion or Relax is called.
                    if(CurrentAnimator.IsComplete && CurrentAnimator.name.EndsWith("In"))
                    {
                        string loopName = CurrentAnimator.name.Substring(0, CurrentAnimator.name.Length - 2); // "ExcitedLoopIn" -> "ExcitedLoop"
                        MeshAnimator loopAnimator = AnimationMux.GetAnimator(loopName);
                        if (loopAnimator)
                        {
                            CurrentAnimator = loopAnimator;
                            AnimationMux.Solo(CurrentAnimator);
                            CurrentAnimator.Play();
                        }
                        else
                        {
                            // With no animator under the stripped name, the character falls back
                            // to Idle.
                            SetState(State.Idle);
                        }
                    }
                    else if(CurrentAnimator.IsComplete)
                    {
                        // One-shot greetings such as "Bow", and loops played without an "In"
                        // intro, end here once complete.
                        SetState(State.Idle);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. These defaults
        /// give an idle loop, one default looped greeting and a bow used only for Japan.
        /// </summary>
        private void Reset()
        {
            IdleLoop = "Idle";

            DefaultGreetings = new List<string>();
            DefaultGreetings.Add("ExcitedLoop");

            LocationGreetings = new List<LocationGreeting>();
            LocationGreeting greet = new LocationGreeting(LocationType.Japan);
            greet.Greetings.Add("Bow");
            LocationGreetings.Add(greet);
        }
        #endregion

        #region Class Methods

        public void Greet()
        {
            // Calling Greet while already greeting does nothing, because SetState ignores a repeat
            // of the current state, so the greeting is not restarted.
            SetState(State.Greeting);
        }

        public void Relax()
        {
            SetState(State.Idle);
        }

        #endregion

        private void SetState(State newState)
        {
            if(newState == CurrentState)
            {
                return;
            }

            CurrentState = newState;
            CurrentStateStartTime = Time.time;

            switch (CurrentState)
            {
                case State.Unknown:
                    break;
                case State.Idle:
                    // Idle only solos the idle animator and does not call Play, unlike both
                    // greeting paths.
                    CurrentAnimator = AnimationMux.GetAnimator(IdleLoop);
                    AnimationMux.Solo(CurrentAnimator);
                    break;
                case State.Greeting:
                    MeshAnimator anim = GetGreetingAnimation();
                    if(anim)
                    {
                        CurrentAnimator = anim;
                        AnimationMux.Solo(CurrentAnimator);
                        CurrentAnimator.Play();
                    }
                    else
                    {
                        // The state is already Greeting here, so this recursive call passes the
                        // same-state check and settles in Idle.
                        SetState(State.Idle);
                    }
                    break;
            }
        }

        private MeshAnimator GetGreetingAnimation()
        {
            string greeting = null;

            if(Core.StoryManager.Instance)
            {
                LocationType locType = Core.StoryManager.Instance.Location;

                if (LocationGreetings != null)
                {
                    // Find returns the first entry for the location, so later entries for the same
                    // location are ignored.
                    LocationGreeting locGreet = LocationGreetings.Find(locationGreeting => locationGreeting.LocationType == locType);

                    if (locGreet != null && locGreet.Greetings != null && locGreet.Greetings.Count > 0)
                    {
                        // With int arguments Random.Range excludes the upper bound, so with three
                        // greetings the index is 0, 1 or 2.
                        greeting = locGreet.Greetings[UnityEngine.Random.Range(0, locGreet.Greetings.Count)];
                    }
                }
            }

            // Defaults are used when there is no story manager, no entry for the location, or an
            // empty list for it.
            if (greeting == null && DefaultGreetings != null && DefaultGreetings.Count > 0)
            {
                greeting = DefaultGreetings[UnityEngine.Random.Range(0, DefaultGreetings.Count)];
            }

            // Returning null makes SetState fall back to Idle.
            if(greeting == null)
            {
                Debug.LogError(string.Format("ArrivalCharacter {0} has no animations", name), this);
                return null;
            }

            // If we ended with "Loop" then we probably want two animations: "XXXLoopIn" and the
            // loop itself. If we ended with something else, we'll treat it as a one-shot and just
            // play it.

            if(greeting.EndsWith("Loop"))
            {
                string greetingIn = string.Format("{0}In", greeting); // "ExcitedLoop" -> "ExcitedLoopIn"
                // If the "In" intro is missing, the loop itself is played below. Its name lacks
                // the suffix, so Update sends the character to Idle when it completes.
                MeshAnimator anim = AnimationMux.GetAnimator(greetingIn);
                if(anim)
                {
                    return anim;
                }
            }

            // Example: "Bow" is played directly as a one-shot. If the multiplexer returns no
            // animator for the name, SetState falls back to Idle.
            MeshAnimator oneShot = AnimationMux.GetAnimator(greeting);
            return oneShot;
        }
    }
}
