/*
 * Each frame Update reads Input.touches and maps each fingerId to one Touch object for the
 * finger's life. A Began input makes a new Touch, gives it an empty claim list and offers it down
 * the priority-sorted observers. Later inputs update that Touch and send its phase to the
 * observers that claimed it. A Moved touch with no claimants is offered again to unbound takers.
 * Ended or cancelled touches are dropped from both maps in the same frame. Add and Remove may be
 * called from inside these callbacks.
 */
using System.Collections.Generic;
using UnityEngine;


namespace PelneTra
{
    /// <summary>
    /// Reads the screen's touches each frame and hands them to its observers. A new touch is offered
    /// from the highest priority down; an observer that claims it gets its moves, end and cancel, and
    /// a claim by an observer that swallows touches ends the offer. While disabled nothing is
    /// dispatched, and the touches in flight are cancelled. A touch that nothing holds is offered again
    /// as it moves, to the observers added to take unbound touches.
    /// </summary>
    public class TouchDispatcher : MonoBehaviour
    {
        #region Types
        /// <summary>
        /// One registration: the observer, its place in the priority order, and how it joins in
        /// offers.
        /// </summary>
        private class Observer
        {
            public ISingleTouchObserver Target;
            public int Priority;
            public bool SwallowsTouches;
            public bool TakesUnboundTouches;
        }
        #endregion

        #region Static Properties
        public static TouchDispatcher Instance
        {
            get
            {
                // Unity's overloaded == counts a destroyed instance as null, so a lost dispatcher
                // is found again, or made anew.
                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<TouchDispatcher>();
                }

                if (s_Instance == null)
                {
                    // Only a dispatcher made here is kept across scene loads; one found in the
                    // scene stays bound to that scene.
                    s_Instance = new GameObject("TouchDispatcher").AddComponent<TouchDispatcher>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }

                return s_Instance;
            }
        }
        #endregion

        #region Member Variables
        private static TouchDispatcher s_Instance;

        /// <summary>
        /// Kept sorted from highest priority to lowest, so an offer walks it front to back.
        /// </summary>
        private readonly List<Observer> m_Observers = new List<Observer>();
        private readonly Dictionary<int, Touch> m_Touches = new Dictionary<int, Touch>();
        /// <summary>
        /// For each live touch, the observers that claimed it, in the order they claimed. The entry
        /// lasts from Began until the touch ends or is cancelled.
        /// </summary>
        private readonly Dictionary<Touch, List<Observer>> m_Claims = new Dictionary<Touch, List<Observer>>();
        #endregion

        #region Class Methods
        public void Add(ISingleTouchObserver observer, int priority, bool swallowsTouches, bool takesUnboundTouches = false)
        {
            // Adding an observer again updates its settings and moves it, rather than making a
            // second entry.
            Observer entry = m_Observers.Find(o => o.Target == observer);
            if (entry != null)
            {
                m_Observers.Remove(entry);
            }
            else
            {
                entry = new Observer { Target = observer };
            }
            entry.Priority = priority;
            entry.SwallowsTouches = swallowsTouches;
            entry.TakesUnboundTouches = takesUnboundTouches;

            // The entry goes in front of the first lower priority, so it comes after all equal
            // ones. Priorities [5,3,1] plus a new 3 gives [5,3,3new,1].
            int index = m_Observers.FindIndex(o => o.Priority < priority);
            m_Observers.Insert(index < 0 ? m_Observers.Count : index, entry);
        }

        public void Remove(ISingleTouchObserver observer)
        {
            Observer entry = m_Observers.Find(o => o.Target == observer);
            if (entry == null)
            {
                return;
            }
            m_Observers.Remove(entry);
            // Taking the entry out of every claim list stops all further moves, ends and cancels
            // for touches it held, with no cancel sent.
            foreach (List<Observer> claims in m_Claims.Values)
            {
                claims.Remove(entry);
            }
        }

        private void Began(Touch touch)
        {
            m_Claims[touch] = new List<Observer>();
            Offer(touch, false);
        }

        private void Offer(Touch touch, bool unboundOnly)
        {
            List<Observer> claims = m_Claims[touch];
            // A copy is walked because OnTouchBegan may add or remove observers. The Contains
            // check skips any removed during an earlier call. In unboundOnly offers, an observer
            // that does not take unbound touches is never asked.
            foreach (Observer observer in m_Observers.ToArray())
            {
                if (!m_Observers.Contains(observer) || (unboundOnly && !observer.TakesUnboundTouches) || !observer.Target.OnTouchBegan(touch))
                {
                    continue;
                }
                claims.Add(observer);
                if (observer.SwallowsTouches)
                {
                    break;
                }
            }
        }

        private void Dispatch(Touch touch)
        {
            // The claims are walked from a copy and checked again before each call, since a
            // callback may remove an observer or end the touch.
            foreach (Observer observer in m_Claims[touch].ToArray())
            {
                if (!m_Claims.TryGetValue(touch, out List<Observer> claims) || !claims.Contains(observer))
                {
                    continue;
                }
                // Began and Stationary send nothing.
                switch (touch.Phase)
                {
                    case TouchPhase.Moved:
                        observer.Target.OnTouchMoved(touch);
                        break;
                    case TouchPhase.Ended:
                        observer.Target.OnTouchEnded(touch);
                        break;
                    case TouchPhase.Cancelled:
                        observer.Target.OnTouchCancelled(touch);
                        break;
                }
            }
        }

        private static TouchPhase ToPhase(UnityEngine.TouchPhase phase)
        {
            switch (phase)
            {
                case UnityEngine.TouchPhase.Began: return TouchPhase.Began;
                case UnityEngine.TouchPhase.Moved: return TouchPhase.Moved;
                case UnityEngine.TouchPhase.Ended: return TouchPhase.Ended;
                case UnityEngine.TouchPhase.Canceled: return TouchPhase.Cancelled;
                // Every other Unity phase, Stationary included, counts as Stationary.
                default: return TouchPhase.Stationary;
            }
        }
        #endregion

        #region MonoBehaviour Methods
        private void Update()
        {
            foreach (UnityEngine.Touch input in Input.touches)
            {
                Touch touch;
                if (input.phase == UnityEngine.TouchPhase.Began)
                {
                    // A new Touch replaces any earlier one stored for the same fingerId.
                    touch = new Touch(input.position);
                    m_Touches[input.fingerId] = touch;
                    Began(touch);
                    continue;
                }

                // A finger whose Began this dispatcher never saw, for example while it was
                // disabled, is ignored until it lifts.
                if (!m_Touches.TryGetValue(input.fingerId, out touch))
                {
                    continue;
                }

                touch.Update(input.position, ToPhase(input.phase));
                Dispatch(touch);
                // The re-offer comes after Dispatch, so an observer that claims the touch here
                // hears its first move only in a later frame. A TouchArea hit-tests the current
                // position, so it claims when the finger enters it.
                if (touch.Phase == TouchPhase.Moved && m_Claims.TryGetValue(touch, out List<Observer> claims) && claims.Count == 0)
                {
                    Offer(touch, true);
                }

                if (touch.IsCancelledOrEnded)
                {
                    m_Touches.Remove(input.fingerId);
                    m_Claims.Remove(touch);
                }
            }
        }

        private void OnDisable()
        {
            foreach (Touch touch in new List<Touch>(m_Touches.Values))
            {
                // Marking each touch Cancelled before Dispatch makes its claimants hear
                // OnTouchCancelled; then all bookkeeping is cleared.
                touch.Phase = TouchPhase.Cancelled;
                Dispatch(touch);
            }
            m_Touches.Clear();
            m_Claims.Clear();
        }
        #endregion
    }
}
