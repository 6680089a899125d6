/*
 * Checks three scale effects stepped frame by frame through EngineLoop: a bounce that pops evenly
 * and springs back, a squish that widens while flattening, and a pulse that swells and returns
 * over a set period for as long as it is enabled. Each test triggers or enables effects, steps a
 * counted number of frames and reads transform.localScale through AssertScale. The expected values
 * are traced from the frame of the trigger. The one-shot effects switch themselves off when done;
 * the pulse stays enabled.
 */
using System.Collections.Generic;
using System.Linq;
using RoadTrip.Driving;
using TalsaVio;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class ScaleEffectTests : EngineTest
    {
        /// <summary>
        /// Unity's Vector3 == compares within a small tolerance, so computed scales such as 1.15
        /// still match the written literals; on failure the message shows both vectors.
        /// </summary>
        private static void AssertScale(Vector3 expected, Component effect)
        {
            Vector3 actual = effect.transform.localScale;
            Assert.True(expected == actual, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void EachScaleEffectChangesItsScaleOverFramesAfterTriggerAndSettlesBack()
        {
            BounceScaleBehaviour bounce = Make<BounceScaleBehaviour>("Driver");
            SquishScaleBehaviour squish = Make<SquishScaleBehaviour>("Vehicle");
            PulseScaleBehaviour pulse = Make<PulseScaleBehaviour>("Suitcase", effect => effect.PeriodInFrames = 40);
            // Kept disabled so that its period starts on the same step as the two triggers below.
            pulse.enabled = false;

            bounce.Trigger();
            squish.Trigger();
            pulse.enabled = true;
            EngineLoop.Step();
            AssertScale(new Vector3(1.15f, 1.15f, 1.15f), bounce);
            AssertScale(new Vector3(1.15f, 0.85f, 1f), squish);

            // One step plus nineteen makes 20 frames, half of the 40-frame period, where the pulse
            // is at its 1.15 peak.
            EngineLoop.Step(19);
            AssertScale(new Vector3(1.15f, 1.15f, 1.15f), pulse);

            // After 31 frames in all, the bounce and squish are back at one and have disabled
            // themselves.
            EngineLoop.Step(11);
            AssertScale(Vector3.one, bounce);
            AssertScale(Vector3.one, squish);
            Assert.False(bounce.enabled || squish.enabled);

            // At 40 frames the pulse has gone through one whole period back to one, and unlike the
            // one-shot effects it stays enabled.
            EngineLoop.Step(9);
            AssertScale(Vector3.one, pulse);
            Assert.True(pulse.enabled);
        }

        [Fact]
        public void ABounceSpringsPastRestAndDiesOut()
        {
            BounceScaleBehaviour cupcake = Make<BounceScaleBehaviour>("Cupcake", effect =>
            {
                effect.AmplitudeInPercent = 30;
                effect.Strength = 0.05f;
                effect.Damping = 0.1f;
                effect.DurationInFrames = 120;
            });
            cupcake.Trigger();

            var heights = new List<float>();
            for (int frame = 0; frame < 120; frame++)
            {
                EngineLoop.Step();
                heights.Add(cupcake.transform.localScale.y);
            }

            // A 30 percent bounce dips to between 0.85 and 0.9 on its way back, below rest, and by
            // the last of 120 frames is within 0.01 of one.
            Assert.InRange(heights.Min(), 0.85f, 0.9f);
            Assert.InRange(heights[119], 0.99f, 1.01f);
        }

        [Fact]
        public void TriggerStartsOverFromTheFullPopAroundTheScaleInitTook()
        {
            BounceScaleBehaviour bounce = Make<BounceScaleBehaviour>("Driver");
            bounce.transform.localScale = new Vector3(2f, 2f, 2f);
            // Init takes the current scale of 2 as the rest size the effect works around.
            bounce.Init();

            bounce.Trigger();
            EngineLoop.Step(5);
            bounce.Trigger();
            EngineLoop.Step();

            // Retriggering at frame 5 restarts the pop: one frame later the scale is 2 times 1.15,
            // the same as a fresh trigger's first frame, not a point further along the first run.
            AssertScale(new Vector3(2.3f, 2.3f, 2.3f), bounce);
        }

        [Fact]
        public void ASquishKeepsItsBottomPutAndStopPutsTheScaleBack()
        {
            SquishScaleBehaviour squish = Make<SquishScaleBehaviour>("Vehicle", effect =>
            {
                effect.transform.position = new Vector3(3f, 1f, 0f);
                effect.LocalBottom = new Vector3(0f, -1f, 0f);
            });
            // World position of the local bottom before triggering; every frame must keep it here,
            // so the position moves to offset the changing y scale.
            Vector3 bottom = squish.transform.TransformPoint(squish.LocalBottom);

            squish.Trigger();
            for (int frame = 0; frame < 5; frame++)
            {
                EngineLoop.Step();
                Assert.True(bottom == squish.transform.TransformPoint(squish.LocalBottom));
            }
            Assert.True(squish.transform.localScale != Vector3.one);

            // Stop puts scale and position back at once and disables the effect.
            squish.Stop();
            AssertScale(Vector3.one, squish);
            Assert.True(squish.transform.position == new Vector3(3f, 1f, 0f));
            Assert.False(squish.enabled);
        }

        [Fact]
        public void APulseStopsWhereItIsWhenDisabledAndStartsFromRestWhenEnabled()
        {
            PulseScaleBehaviour pulse = Make<PulseScaleBehaviour>("Sensor", effect => effect.PeriodInFrames = 40);
            EngineLoop.Step(10);
            Vector3 swollen = pulse.Transform.localScale;

            // While disabled for 5 frames the pulse holds the scale it reached after 10 frames;
            // enabling restarts it from rest, so one frame later x lies between 1 and 1.01.
            pulse.enabled = false;
            EngineLoop.Step(5);
            AssertScale(swollen, pulse);

            pulse.enabled = true;
            EngineLoop.Step();
            Assert.InRange(pulse.Transform.localScale.x, 1f, 1.01f);
        }
    }
}
