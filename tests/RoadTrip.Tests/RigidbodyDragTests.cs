/*
 * Drives a 2D drag component with simulated touches: each Touch call maps a world point to screen
 * space through the camera, sets touch 0 with a phase and steps one frame. The box's Recorder logs
 * the observer callbacks the drag sends, and tests compare that log with the expected order.
 * Limits clamps the grab offset and the touch position to show the drag consults both limit
 * interfaces. Catcher is a second single-touch observer on the PelneTra dispatcher that holds a
 * touch the disabled drag refused.
 */
using System.Collections.Generic;
using RoadTrip.Physics;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class RigidbodyDragTests : EngineTest
    {
        /// <summary>
        /// Logging whether Touch is still set on "ended" shows the drag still holds its touch while
        /// reporting the end; the first test expects True.
        /// </summary>
        private class Recorder : MonoBehaviour, IRigidbodyDragObserver2D
        {
            public readonly List<string> Log = new List<string>();

            public void OnDragBegan2D(RigidbodyDrag2D drag) { Log.Add("began"); }
            public void OnDragMoved2D(RigidbodyDrag2D drag) { Log.Add("moved"); }
            public void OnDragEnded2D(RigidbodyDrag2D drag) { Log.Add("ended " + (drag.Touch != null)); }
            public void OnDragCancelled2D(RigidbodyDrag2D drag) { Log.Add("cancelled"); }
        }

        /// <summary>
        /// The grab offset is clamped to length 0.1 and touch x to at most 1: a grab at x 0.4 gives
        /// an offset of 0.1, and a pull to x 3 holds the box at 1 - 0.1 = 0.9.
        /// </summary>
        private class Limits : MonoBehaviour, IRigidbodyDragLimitOffsetFromCenterOfMass2D, IRigidbodyDragLimitTouchPosition2D
        {
            public Vector2 LimitOffsetFromCenterOfMass(RigidbodyDrag2D drag, Vector2 offset) { return Vector2.ClampMagnitude(offset, 0.1f); }
            public Vector3 LimitTouchPosition(RigidbodyDrag2D drag, Vector3 position) { position.x = Mathf.Min(position.x, 1f); return position; }
        }

        private class Catcher : PelneTra.ISingleTouchObserver
        {
            public PelneTra.Touch Touch;

            /// <summary>
            /// Returning true claims the touch, so the catcher keeps it even though the drag is
            /// off.
            /// </summary>
            public bool OnTouchBegan(PelneTra.Touch touch) { Touch = touch; return true; }
            public void OnTouchMoved(PelneTra.Touch touch) { }
            public void OnTouchEnded(PelneTra.Touch touch) { }
            public void OnTouchCancelled(PelneTra.Touch touch) { }
        }

        private Camera m_Camera;

        public RigidbodyDragTests()
        {
            // The MainCamera tag makes it Camera.main, and it sits 10 back on z so the z = 0 plane
            // is in view for WorldToScreenPoint.
            m_Camera = Make<Camera>("Camera", c => { c.gameObject.tag = "MainCamera"; c.transform.position = new Vector3(0f, 0f, -10f); });
        }

        /// <summary>A 1x1 box at the origin with a drag and a recording observer.</summary>
        private static RigidbodyDrag2D MakeBox(float gravityScale = 0f)
        {
            return Make<RigidbodyDrag2D>("Box", drag =>
            {
                // Gravity defaults to 0 so the box stays put unless dragged; the first test turns
                // it on to show the drag holds the body up against it.
                drag.gameObject.AddComponent<Rigidbody2D>().gravityScale = gravityScale;
                drag.gameObject.AddComponent<BoxCollider2D>();
                drag.gameObject.AddComponent<Recorder>();
            });
        }

        private void Touch(float x, float y, UnityEngine.TouchPhase phase)
        {
            // Always finger 0, so successive calls continue or replace the same touch.
            EngineLoop.SetTouch(0, m_Camera.WorldToScreenPoint(new Vector3(x, y, 0f)), phase);
            EngineLoop.Step();
        }

        private static List<string> Log(RigidbodyDrag2D drag) { return drag.GetComponent<Recorder>().Log; }

        [Fact]
        public void DragMovesItsBodyTowardADraggingTouchAndReportsBeganEndedAndCancelled()
        {
            RigidbodyDrag2D drag = MakeBox(gravityScale: 1f);

            // A Began at the centre claims the box; after the move to (2, 1), half a second lets
            // the body reach the touch to within 0.05 on each axis despite gravity.
            Touch(0f, 0f, UnityEngine.TouchPhase.Began);
            Touch(2f, 1f, UnityEngine.TouchPhase.Moved);
            EngineLoop.Run(0.5f);
            Vector3 held = drag.transform.position;
            // After Ended, a new Began on the box is claimed again and Canceled ends it as
            // cancelled, leaving no touch.
            Touch(2f, 1f, UnityEngine.TouchPhase.Ended);
            Touch(2f, 1f, UnityEngine.TouchPhase.Began);
            Touch(2f, 1f, UnityEngine.TouchPhase.Canceled);

            Assert.InRange(held.x, 1.95f, 2.05f);
            Assert.InRange(held.y, 0.95f, 1.05f);
            Assert.Equal(new[] { "began", "moved", "ended True", "began", "cancelled" }, Log(drag));
            Assert.False(drag.IsDragging);
            Assert.Null(drag.Touch);
        }

        [Theory]
        [InlineData(0.45f, true)]
        [InlineData(0.55f, false)]
        public void OnlyATouchOnTheBodysCollidersIsClaimed(float x, bool claimed)
        {
            RigidbodyDrag2D drag = MakeBox();

            // The 1x1 collider's edge is at x 0.5, so 0.45 lands on it and is claimed while 0.55
            // misses and nothing is logged.
            Touch(x, 0f, UnityEngine.TouchPhase.Began);

            Assert.Equal(claimed, drag.IsDragging);
            Assert.Equal(claimed ? new[] { "began" } : new string[0], Log(drag));
        }

        [Fact]
        public void TheLimitsClampTheGrabPointAndTheTouchPosition()
        {
            RigidbodyDrag2D drag = MakeBox();
            drag.gameObject.AddComponent<Limits>();

            Touch(0.4f, 0f, UnityEngine.TouchPhase.Began);
            Vector3 offset = drag.Offset;
            Touch(3f, 0f, UnityEngine.TouchPhase.Moved);
            EngineLoop.Run(0.5f);

            Assert.Equal(0.1f, offset.x, 3);
            Assert.Equal(0.9f, drag.transform.position.x, 2);
        }

        [Fact]
        public void ADisabledDragTakesNoTouchFromTheDispatcherNorForwardedByHand()
        {
            RigidbodyDrag2D drag = MakeBox();
            var catcher = new Catcher();
            // The catcher claims the touch while the drag is disabled, and the test then forwards
            // that same touch to the drag by hand.
            PelneTra.TouchDispatcher.Instance.Add(catcher, -10, true);
            drag.enabled = false;

            Touch(0f, 0f, UnityEngine.TouchPhase.Began);

            Assert.NotNull(catcher.Touch);
            Assert.False(drag.OnTouchBegan(catcher.Touch));
            Assert.False(drag.IsDragging);
            Assert.Empty(Log(drag));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CancelOrDisablingEndsTheDragAsCancelledAndLetsGoOfTheBody(bool disable)
        {
            RigidbodyDrag2D drag = MakeBox();
            Touch(0f, 0f, UnityEngine.TouchPhase.Began);

            // Both ways end the drag alike: the log stops at cancelled, the later move and end are
            // ignored, and the box stays at x 0.
            if (disable) drag.enabled = false;
            else drag.Cancel();
            Touch(2f, 0f, UnityEngine.TouchPhase.Moved);
            EngineLoop.Run(0.5f);
            Touch(2f, 0f, UnityEngine.TouchPhase.Ended);

            Assert.Equal(new[] { "began", "cancelled" }, Log(drag));
            Assert.Null(drag.Touch);
            Assert.Equal(0f, drag.transform.position.x);
        }
    }
}
