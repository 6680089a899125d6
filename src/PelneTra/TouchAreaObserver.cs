/*
 * TouchArea calls these five methods on every ITouchAreaObserver on its own GameObject, and each
 * one passes its arguments unchanged to the matching delegate. A delegate left null makes that
 * event do nothing, so a script sets only the events it needs.
 */
using System;
using UnityEngine;


namespace PelneTra
{
    /// <summary>
    /// Hands the touches of the TouchArea beside it to whichever methods are set on its delegates.
    /// </summary>
    public class TouchAreaObserver : MonoBehaviour, ITouchAreaObserver
    {
        #region Delegates
        /// <summary>
        /// NonSerialized, so Unity neither saves nor restores these: code must assign them at
        /// runtime, and several handlers can share one field through +=.
        /// </summary>
        [NonSerialized] public Action<TouchArea, Touch> TouchDownDelegate;
        [NonSerialized] public Action<TouchArea, Touch> TouchUpDelegate;
        [NonSerialized] public Action<TouchArea, Touch> TouchEnterDelegate;
        [NonSerialized] public Action<TouchArea, Touch> TouchExitDelegate;
        [NonSerialized] public Action<TouchArea, Touch> TouchCancelledDelegate;
        #endregion

        #region ITouchAreaObserver Methods
        public void OnTouchDown(TouchArea touchArea, Touch touch)
        {
            TouchDownDelegate?.Invoke(touchArea, touch);
        }

        public void OnTouchUp(TouchArea touchArea, Touch touch)
        {
            TouchUpDelegate?.Invoke(touchArea, touch);
        }

        public void OnTouchEnter(TouchArea touchArea, Touch touch)
        {
            TouchEnterDelegate?.Invoke(touchArea, touch);
        }

        public void OnTouchExit(TouchArea touchArea, Touch touch)
        {
            TouchExitDelegate?.Invoke(touchArea, touch);
        }

        public void OnTouchCancelled(TouchArea touchArea, Touch touch)
        {
            TouchCancelledDelegate?.Invoke(touchArea, touch);
        }
        #endregion
    }
}
