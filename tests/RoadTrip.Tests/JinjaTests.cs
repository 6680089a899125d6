/*
 * Checks Jinja's animation states and face on a prefab built with no parent. The first test shows
 * that each play call sets its state at once, and that the callback receives the state that has
 * just finished, which lets one reaction chain into the next. The second test checks that her face
 * parts move toward a look target within a limited range, return when she looks forward, and that
 * her eyes blink.
 */
using System.Collections.Generic;
using MelvoRo;
using RoadTrip.Jinja;
using UnityEngine;
using Xunit;
using RoadTrip.Example;

namespace RoadTrip.Tests
{
    public class JinjaTests : EngineTest
    {
        private readonly List<string> m_Log = new List<string>();

        [Fact]
        public void JinjaComesInReactsAndGoesOutTellingEachFinishedState()
        {
            JinjaController jinja = Prefabs.Jinja(null);
            Assert.Equal(JinjaState.Out, jinja.State);

            jinja.PlayInAnimation(state => m_Log.Add("in done: " + state + ", now " + jinja.State));
            Assert.Equal(JinjaState.In, jinja.State);
            EngineLoop.RunUntil(() => jinja.State == JinjaState.Idle, 2f);
            // Once the happy reaction ends, its callback starts the out animation, so a single
            // second of running reaches Out.
            jinja.PlayHappyReaction(state => jinja.PlayOutAnimation(s => m_Log.Add("out done: " + s)));
            Assert.Equal(JinjaState.Happy, jinja.State);
            EngineLoop.Run(1f);

            Assert.Equal(new[] { "in done: In, now Idle", "out done: Out" }, m_Log);
            Assert.Equal(JinjaState.Out, jinja.State);
        }

        [Fact]
        public void HerFaceFollowsALookTargetUntilSheLooksForwardAndHerEyesBlink()
        {
            JinjaController jinja = Prefabs.Jinja(null);
            jinja.PlayInAnimation();
            Transform parts = jinja.transform.Find("Face/Parts");
            var blinks = new List<int>();
            // The observer records the frame of each eye animation play and counts it as a blink.
            parts.Find("EyeLeft").gameObject.AddComponent<MeshAnimatorObserver>().PlayDelegate = eye => blinks.Add(Time.frameCount);
            Vector3 rest = parts.position;
            jinja.Face.LookTarget = new GameObject("Host").transform;
            jinja.Face.LookTarget.position = rest + new Vector3(10f, 0f, 0f);

            EngineLoop.Step(40);
            // A target 10 units to the right moves the face parts only between 0.45 and 0.501
            // units. Within 40 frames there is exactly one blink.
            Assert.InRange(parts.position.x - rest.x, 0.45f, 0.501f);
            Assert.Single(blinks);

            jinja.LookForward();
            EngineLoop.Step(40);
            Assert.InRange(parts.position.x - rest.x, -0.01f, 0.01f);
        }
    }
}
