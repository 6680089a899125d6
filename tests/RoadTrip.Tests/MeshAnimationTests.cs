/*
 * Exercises mesh animators against simulated time. Each animator is built through the Art helpers,
 * and time is stepped with EngineLoop.Run. A MeshAnimatorObserver's delegates write play, jump and
 * stop events into a string log. The frame on screen is read from the mesh name the animator's
 * MeshFilter holds. Multiplexers are built from named child animators and solo one at a time, and
 * a pool's hand-out order is checked for repeats.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRo;
using UnityEngine;
using Xunit;
using static RoadTrip.Example.Art;

namespace RoadTrip.Tests
{
    public class MeshAnimationTests : EngineTest
    {
        /// <summary>
        /// Supplies the animation to an animator whose own animation is null; the sparkle test adds
        /// it to show that fallback.
        /// </summary>
        private class AnimationSource : MonoBehaviour, IMeshAnimatorSource
        {
            public MeshAnimation Frames;
            public MeshAnimation Animation { get { return Frames; } }
        }

        /// <summary>
        /// The observer logs "play", "jump &lt;index&gt;" and, on stop, "complete" or "stop"
        /// depending on IsComplete at that moment. This lets a test compare the whole event
        /// sequence with one Assert.Equal.
        /// </summary>
        private static List<string> Observe(MeshAnimator animator)
        {
            var log = new List<string>();
            var observer = animator.gameObject.AddComponent<MeshAnimatorObserver>();
            observer.PlayDelegate = a => log.Add("play");
            observer.JumpDelegate = a => log.Add("jump " + a.CurrentIndex);
            observer.StopDelegate = a => log.Add(a.IsComplete ? "complete" : "stop");
            return log;
        }

        /// <summary>
        /// The tests' animations name their meshes "frame N", so this name tells which frame is on
        /// screen.
        /// </summary>
        private static string Shown(MeshAnimator animator)
        {
            return animator.GetComponent<MeshFilter>().sharedMesh.name;
        }

        [Fact]
        public void AnimatorPlaysItsFramesForwardOrInReverseReportsAndCompletes_AMultiplexerSolosOneByName()
        {
            // The first child, Idle, becomes the current animator and the other child starts
            // inactive, as the asserts below check.
            MeshAnimatorMultiplexer goat = Make<MeshAnimatorMultiplexer>("Goat", mux =>
            {
                Animator("Idle", Animation(2, 10, loop: true), mux.transform);
                Animator("Hit", Animation(3, 10), mux.transform);
            });
            MeshAnimator idle = goat.GetAnimator("Idle"), hit = goat.GetAnimator("Hit");
            Assert.Same(idle, goat.Animator);
            Assert.False(hit.gameObject.activeSelf);
            Assert.Null(goat.GetAnimator("Jump"));
            List<string> log = Observe(hit);

            // Soloing makes hit the current animator and deactivates idle.
            goat.Solo(hit);
            Assert.Same(hit, goat.Animator);
            Assert.False(idle.gameObject.activeSelf);
            // The asserts fit a frame every tenth of a second: 0.05 s shows frame 0 and 0.1 s
            // frame 1. After a further 0.2 s the three-frame clip has run out, holds its last
            // frame and reports completion.
            EngineLoop.Run(0.05f);
            Assert.Equal("frame 0", Shown(hit));
            EngineLoop.Run(0.05f);
            Assert.Equal("frame 1", Shown(hit));
            EngineLoop.Run(0.2f);
            Assert.True(hit.IsComplete);
            Assert.False(hit.IsPlaying);
            Assert.Equal("frame 2", Shown(hit));
            // One play, a jump per frame, then a completion rather than a plain stop.
            Assert.Equal(new[] { "play", "jump 0", "jump 1", "jump 2", "complete" }, log);

            log.Clear();
            // Reverse before Play makes the same clip run from frame 2 back to 0, with the jumps
            // logged in that order.
            hit.Reverse();
            goat.Play(hit);
            EngineLoop.Run(0.3f);
            Assert.Equal(new[] { "play", "jump 2", "jump 1", "jump 0", "complete" }, log);
        }

        [Fact]
        public void ALoopStartsOverInEitherDirectionNeverCompletes_SoloingStartsAnAnimator()
        {
            MeshAnimatorMultiplexer pigeon = Make<MeshAnimatorMultiplexer>("Pigeon", mux =>
            {
                Animator("Takeoff", Animation(2, 10), mux.transform);
                Animator("FlyingLoop", Animation(3, 10, loop: true), mux.transform);
            });
            // Takeoff, the first child, is already playing without any call to Play.
            MeshAnimator takeoff = pigeon.Animator, flying = pigeon.GetAnimator("FlyingLoop");
            Assert.True(takeoff.IsPlaying);

            pigeon.Solo(flying);
            Assert.True(flying.IsPlaying);
            // A looping three-frame clip wraps: after 0.3 s at a frame per tenth it is back at
            // index 0 and never completes.
            EngineLoop.Run(0.3f);
            Assert.Equal(0, flying.CurrentIndex);
            Assert.False(flying.IsComplete);

            // Reversed, one step back from index 0 wraps to the last index, 2, and playback
            // continues.
            flying.Reverse();
            EngineLoop.Run(0.1f);
            Assert.Equal(2, flying.CurrentIndex);
            Assert.True(flying.IsPlaying);
        }

        [Fact]
        public void StopHoldsTheCurrentFrameAndIsNoCompletion()
        {
            // The driver's skid stop: the halt animation is stopped as it reaches frame 10.
            MeshAnimator halt = Animator("VehicleHalt", Animation(20, 30));
            // Two observers sit on this animator: the first logs, the second calls Stop from
            // inside the jump event for index 10.
            List<string> log = Observe(halt);
            halt.gameObject.AddComponent<MeshAnimatorObserver>().JumpDelegate = a => { if (a.CurrentIndex == 10) a.Stop(); };

            halt.Play();
            // A full second is long enough to run past frame 10, so ending there shows the stop in
            // the jump callback took hold.
            EngineLoop.Run(1f);
            Assert.Equal("frame 10", Shown(halt));
            Assert.False(halt.IsPlaying);
            Assert.False(halt.IsComplete);
            // Only the tail of the log is compared: the last jump is to 10 and it ends in a stop,
            // not a completion.
            Assert.Equal(new[] { "jump 10", "stop" }, log.Skip(log.Count - 2));
        }

        [Fact]
        public void JumpShowsAFrameWithoutPlayingEvenWhileHiddenAndPlayGoesOnFromAFrame()
        {
            // The face's anchor: jumped while hidden, its bounds read as soon as it is shown.
            MeshAnimator anchor = Animator("Anchor", Animation(4, 10));
            anchor.transform.position = new Vector3(10, 0, 0);
            anchor.gameObject.SetActive(false);
            // Jump works on an inactive object and sets the frame without starting playback, so
            // Bounds is already valid the moment the object is shown again.
            anchor.Jump(2);
            anchor.gameObject.SetActive(true);
            Assert.Equal(new Vector3(12.5f, 0.5f, 0), anchor.Bounds.center);
            EngineLoop.Run(0.5f);
            Assert.Equal(2, anchor.CurrentIndex);
            Assert.False(anchor.IsPlaying);

            // Play(1) starts from index 1 rather than where the jump left it; two frame steps
            // later the index is 3.
            anchor.Play(1);
            EngineLoop.Run(0.2f);
            Assert.Equal(3, anchor.CurrentIndex);
        }

        [Fact]
        public void AVariableFramerateHoldsEachFrameForItsOwnTicks()
        {
            MeshAnimation wave = Animation(3, 10);
            // With a variable framerate each frame lasts its own count of ticks, so frame 1 holds
            // three times as long as frames 0 and 2. At a tick of a tenth of a second frame 1
            // shows from 0.1 s to 0.4 s, so 0.35 s reads 1 and 0.45 s reads 2.
            wave.Framerate = MeshAnimatorFramerate.Variable;
            wave.FrameTicks = new[] { 1, 3, 1 };
            MeshAnimator animator = Animator("Wave", wave);

            animator.Play();
            EngineLoop.Run(0.35f);
            Assert.Equal(1, animator.CurrentIndex);
            EngineLoop.Run(0.1f);
            Assert.Equal(2, animator.CurrentIndex);
        }

        [Fact]
        public void AnAnimatorWithoutAnAnimationPlaysTheOneItsSourceGives()
        {
            MeshAnimator sparkle = Animator("Sparkle", null);
            // The animator was made with no animation, so the source component on the same object
            // supplies a two-frame one; 0.1 s in, frame 1 is shown.
            sparkle.gameObject.AddComponent<AnimationSource>().Frames = Animation(2, 10);

            sparkle.Play();
            EngineLoop.Run(0.1f);
            Assert.Equal("frame 1", Shown(sparkle));
        }

        [Fact]
        public void APoolHandsOutEachAnimatorOnceBeforeRepeatingAndNeverOneTwiceInARow()
        {
            // Animators without animations are enough here, since only the order NextAnimator
            // hands them out in is checked.
            MeshAnimatorPool pool = Make<MeshAnimatorPool>("Crashes", p => p.AllAnimators = new List<MeshAnimator>
            {
                Animator("Crash1", null), Animator("Crash2", null), Animator("Crash3", null),
            });

            var round = new[] { pool.NextAnimator, pool.NextAnimator, pool.NextAnimator };
            // Sorted by name, the first three picks equal the whole pool, so each animator came
            // out once.
            Assert.Equal(pool.AllAnimators.OrderBy(a => a.name), round.OrderBy(a => a.name));
            MeshAnimator last = round[2];
            // Across the next twenty picks, including the step from the first round into the
            // second, no pick repeats the one just before it.
            for (int i = 0; i < 20; i++)
            {
                MeshAnimator next = pool.NextAnimator;
                Assert.NotSame(last, next);
                last = next;
            }
        }
    }
}
