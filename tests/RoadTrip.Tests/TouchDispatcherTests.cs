/*
 * Checks the dispatcher that offers each new touch to single-touch observers, highest priority
 * first. An observer claims a touch by returning true from OnTouchBegan, and a claim from an
 * observer added as swallowing ends the offer. Claimers then get the moves and the end in priority
 * order. Disabling the dispatcher cancels touches in flight, and a removed observer hears nothing
 * more.
 */
using System.Collections.Generic;
using PelneTra;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class TouchDispatcherTests : EngineTest
    {
        private readonly List<string> m_Log = new List<string>();

        private class Observer : ISingleTouchObserver
        {
            private readonly string m_Name;
            private readonly bool m_Claims;
            private readonly List<string> m_Log;

            public Observer(string name, bool claims, List<string> log) { m_Name = name; m_Claims = claims; m_Log = log; }

            /// <summary>
            /// The claims flag is what OnTouchBegan returns, and so decides whether this observer
            /// keeps the touch.
            /// </summary>
            public bool OnTouchBegan(PelneTra.Touch touch) { m_Log.Add(m_Name + " began"); return m_Claims; }
            public void OnTouchMoved(PelneTra.Touch touch) { m_Log.Add(m_Name + " moved " + touch.DistanceMovedInPixels); }
            public void OnTouchEnded(PelneTra.Touch touch) { m_Log.Add(m_Name + " ended " + touch.IsCancelledOrEnded); }
            public void OnTouchCancelled(PelneTra.Touch touch) { m_Log.Add(m_Name + " cancelled"); }
        }

        private void Add(string name, int priority, bool claims, bool swallows)
        {
            TouchDispatcher.Instance.Add(new Observer(name, claims, m_Log), priority, swallows);
        }

        [Fact]
        public void ATouchIsOfferedFromTheHighestPriorityUntilASwallowingClaim()
        {
            // Offered at 20, 10, 5 and 1: the refuser declines, the watcher claims without
            // swallowing, and the swallower claims and ends the offer, so low never hears the
            // touch.
            Add("low", 1, true, true);
            Add("swallower", 5, true, true);
            Add("watcher", 10, true, false);
            Add("refuser", 20, false, true);

            EngineLoop.SetTouch(0, new Vector2(10f, 10f), UnityEngine.TouchPhase.Began);
            EngineLoop.Step();
            EngineLoop.SetTouch(0, new Vector2(13f, 14f), UnityEngine.TouchPhase.Moved);
            EngineLoop.Step();
            EngineLoop.SetTouch(0, new Vector2(13f, 14f), UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();

            // The finger moved from (10, 10) to (13, 14), 3 by 4 pixels, so the distance is 5.
            Assert.Equal(new[]
            {
                "refuser began", "watcher began", "swallower began",
                "watcher moved 5", "swallower moved 5",
                "watcher ended True", "swallower ended True",
            }, m_Log);
        }

        [Fact]
        public void WhileDisabledTouchesInFlightAreCancelledAndNoneIsDispatched()
        {
            Add("observer", 0, true, true);
            EngineLoop.SetTouch(0, Vector2.zero, UnityEngine.TouchPhase.Began);
            EngineLoop.Step();

            TouchDispatcher.Instance.enabled = false;
            // The tap made while disabled reaches nobody; touch 0, already cancelled, is not
            // reported as ended after re-enabling.
            EngineLoop.Tap(Vector2.zero, 1);
            TouchDispatcher.Instance.enabled = true;
            EngineLoop.SetTouch(0, Vector2.zero, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();

            Assert.Equal(new[] { "observer began", "observer cancelled" }, m_Log);
        }

        [Fact]
        public void AnObserverRemovedDuringATouchHearsNoMoreOfIt()
        {
            var observer = new Observer("removed", true, m_Log);
            TouchDispatcher.Instance.Add(observer, 1, false);
            Add("kept", 0, true, true);
            EngineLoop.SetTouch(0, Vector2.zero, UnityEngine.TouchPhase.Began);
            EngineLoop.Step();

            // After removal only the kept observer hears the end of a touch that both had claimed.
            TouchDispatcher.Instance.Remove(observer);
            EngineLoop.SetTouch(0, Vector2.zero, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();

            Assert.Equal(new[] { "removed began", "kept began", "kept ended True" }, m_Log);
        }
    }
}
