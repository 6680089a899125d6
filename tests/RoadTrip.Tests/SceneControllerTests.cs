/*
 * Checks the shared scene controller. On enable it replays the three story values through its
 * overridable callbacks, then follows story changes until it is disabled. A step later its Start
 * has set the frame rate and physics step and added a frame meter, with 30 frames on a device
 * reporting version 15 and 60 on version 16. Its transition handlers switch the touch dispatcher
 * off and back on around raising their delegates.
 */
using System.Collections.Generic;
using PelneTra;
using RoadTrip.Core;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class SceneControllerTests : EngineTest
    {
        private class StoryScene : Core.SceneController
        {
            /// <summary>
            /// Records each callback with the story value it saw, so that order and count can be
            /// compared.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public override void OnCharacterDidChange(IStory story) { Calls.Add("character " + story.Character); }
            public override void OnLocationDidChange(IStory story) { Calls.Add("location " + story.Location); }
            public override void OnVehicleDidChange(IStory story) { Calls.Add("vehicle " + story.Vehicle); }
        }

        [Fact]
        public void OnEnableItFiresTheStoryCallbacksAndThenFollowsTheStory()
        {
            StoryManager.Instance.Vehicle = VehicleType.Bike;
            StoryScene scene = Make<StoryScene>("Scene");
            // The callbacks have run by the time Make returns, in character, location, vehicle
            // order, giving defaults for unset values and the Bike set beforehand.
            Assert.Equal(new[] { "character Unknown", "location NONE", "vehicle Bike" }, scene.Calls);

            StoryManager.Instance.Location = LocationType.France;
            scene.gameObject.SetActive(false);
            // Made while the scene is inactive, this change adds nothing, so the count stays at 4
            // with France as the last entry.
            StoryManager.Instance.Character = CharacterType.Bird;
            Assert.Equal("location France", scene.Calls[3]);
            Assert.Equal(4, scene.Calls.Count);
        }

        [Fact]
        public void StartSetsTheFrameRateAndStepAndAddsTheFrameMeter()
        {
            Core.SceneController scene = Make<Core.SceneController>("Scene");
            // One step lets Start run before the settings are read.
            EngineLoop.Step();

            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(0.02f, Time.fixedDeltaTime);
            Assert.NotNull(scene.GetComponent<TalsaVio.FramesPerSecond>());
        }

        [Fact]
        public void ASlowDeviceRunsAtThirtyFrames()
        {
            // Each new controller reads the version in its own Start, so changing it to 16 gives
            // the next scene 60 frames.
            Make<GalviBex.Controller>("App").Native.OperatingSystemVersion = "15";
            Make<Core.SceneController>("Scene");
            EngineLoop.Step();
            Assert.Equal(30, Application.targetFrameRate);

            GalviBex.Controller.Instance.Native.OperatingSystemVersion = "16";
            Make<Core.SceneController>("Next");
            EngineLoop.Step();
            Assert.Equal(60, Application.targetFrameRate);
        }

        [Fact]
        public void TransitionsSwitchTouchDispatchAndAreRaisedAsDelegates()
        {
            Core.SceneController scene = Make<Core.SceneController>("Scene");
            var raised = new List<string>();
            // Each delegate records the dispatcher's state as it runs: touches are already off
            // while transitioning out, and back on by the time that transition is done.
            scene.SceneWillTransitionOut = (c, t) => raised.Add("will out " + TouchDispatcher.Instance.enabled);
            scene.SceneDidTransitionOut = (c, t) => raised.Add("did out " + TouchDispatcher.Instance.enabled);
            scene.SceneWillTransitionIn = (c, t) => raised.Add("will in " + (c == scene));
            scene.SceneDidTransitionIn = (c, t) => raised.Add("did in " + (c == scene));

            scene.OnSceneWillTransitionOut(scene, null);
            Assert.False(TouchDispatcher.Instance.enabled);
            scene.OnSceneDidTransitionOut(scene, null);
            scene.OnSceneWillTransitionIn(scene, null);
            scene.OnSceneDidTransitionIn(scene, null);

            Assert.True(TouchDispatcher.Instance.enabled);
            Assert.Equal(new[] { "will out False", "did out True", "will in True", "did in True" }, raised);
        }
    }
}
