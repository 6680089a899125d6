using System.Collections.Generic;
using MelvoRo;
using RoadTrip.Jinja;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class JinjaTests : EngineTest
    {
        private readonly List<string> m_Log = new List<string>();

        /// <summary>Jinja as her prefab holds her: the body's animations by state, the face's anchor, eyes and parts.</summary>
        private static JinjaController MakeJinja()
        {
            return Make<JinjaController>("Jinja", jinja =>
            {
                GameObject body = new GameObject("Body");
                body.transform.parent = jinja.transform;
                body.AddComponent<MeshAnimatorMultiplexer>();
                Animator("In", Animation(6, 30), body.transform);
                Animator("Idle", Animation(4, 30, loop: true), body.transform);
                Animator("Happy", Animation(9, 30), body.transform);
                Animator("Out", Animation(6, 30), body.transform);

                GameObject face = new GameObject("Face");
                face.transform.parent = jinja.transform;
                face.AddComponent<JinjaFace>().MotionRange = new Vector2(0.5f, 0.25f);
                Animator("Anchor", Animation(1, 30), face.transform);
                Transform parts = new GameObject("Parts").transform;
                parts.parent = face.transform;
                parts.localPosition = new Vector3(0.5f, 0.5f, 0f);
                Animator("EyeLeft", Animation(3, 30), parts);
                Animator("EyeRight", Animation(3, 30), parts);
            });
        }

        [Fact]
        public void JinjaComesInReactsAndGoesOutTellingEachFinishedState()
        {
            JinjaController jinja = MakeJinja();
            Assert.Equal(JinjaState.Out, jinja.State);

            jinja.PlayInAnimation(state => m_Log.Add("in done: " + state + ", now " + jinja.State));
            Assert.Equal(JinjaState.In, jinja.State);
            EngineLoop.RunUntil(() => jinja.State == JinjaState.Idle, 2f);
            jinja.PlayHappyReaction(state => jinja.PlayOutAnimation(s => m_Log.Add("out done: " + s)));
            Assert.Equal(JinjaState.Happy, jinja.State);
            EngineLoop.Run(1f);

            Assert.Equal(new[] { "in done: In, now Idle", "out done: Out" }, m_Log);
            Assert.Equal(JinjaState.Out, jinja.State);
        }

        [Fact]
        public void HerFaceFollowsALookTargetUntilSheLooksForwardAndHerEyesBlink()
        {
            JinjaController jinja = MakeJinja();
            jinja.PlayInAnimation();
            Transform parts = jinja.transform.Find("Face/Parts");
            var blinks = new List<int>();
            parts.Find("EyeLeft").gameObject.AddComponent<MeshAnimatorObserver>().PlayDelegate = eye => blinks.Add(Time.frameCount);
            Vector3 rest = parts.position;
            jinja.Face.LookTarget = new GameObject("Host").transform;
            jinja.Face.LookTarget.position = rest + new Vector3(10f, 0f, 0f);

            EngineLoop.Step(40);
            Assert.InRange(parts.position.x - rest.x, 0.45f, 0.501f);
            Assert.Single(blinks);

            jinja.LookForward();
            EngineLoop.Step(40);
            Assert.InRange(parts.position.x - rest.x, -0.01f, 0.01f);
        }
    }
}
