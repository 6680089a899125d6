/*
 * Tests of the wash pit stop. PitStopSceneTest builds each scene from "wash" and a callback that
 * sets the story's vehicle to Car and builds the wash on the given road. The constructor records
 * the hanging body's starting position as Rest and clears the inherited m_Sounds, so each test
 * sees only the sounds it causes. The static helpers re-read WashSceneController.Current on every
 * call. Hold presses and drags touch 0, and Lift releases it where it is. Tests scrub with the
 * sponge, spray with the nozzle or clean splats directly, then check dirt, bubbles, sounds and
 * scene navigation.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRo;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.PitStop.Wash;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class WashTests : PitStopSceneTest
    {
        public WashTests() : base("wash", road =>
        {
            StoryManager.Instance.Vehicle = VehicleType.Car;
            WashScene.Build(road);
        })
        {
            // Rest is taken before any test step runs; the first test shows the body settles back
            // to within 0.01 of it.
            Rest = Body.position;
            // Sounds from building the scene are dropped here.
            m_Sounds.Clear();
        }

        private static WashSceneController Scene { get { return WashSceneController.Current; } }

        /// <summary>
        /// The Rigidbody2D of the washing vehicle's VehicleController, which is disabled, so the
        /// body hangs on its spring rather than driving.
        /// </summary>
        private static Rigidbody2D Body { get { return Scene.CurrentWashingVehicle.GetComponentInChildren<VehicleController>().Rigidbody; } }

        private Vector2 Rest { get; }

        /// <summary>
        /// The scene's live list: a splat leaves it when fully clean, so loops that clean splats
        /// iterate over a copy.
        /// </summary>
        private static List<WashDirtSplat> Dirt { get { return Scene.SpawnedDirtSplats; } }

        private static Bounds CarBody { get { return Scene.CurrentWashingVehicle.MaskCollider.bounds; } }

        /// <summary>
        /// Home means a local offset from the parent smaller than about 0.032 units, since 0.032
        /// squared is about 0.001.
        /// </summary>
        private static bool IsHome(Component part) { return part.transform.localPosition.sqrMagnitude < 0.001f; }


        private static void Hold(Vector3 from, Vector3 to, float seconds)
        {
            // The press at from is stepped once before moving, so it begins at that point; the
            // Moved touch at to is then held for the given engine time.
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(from), UnityEngine.TouchPhase.Began);
            EngineLoop.Step();
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(to), UnityEngine.TouchPhase.Moved);
            EngineLoop.Run(seconds);
        }

        private static void Lift()
        {
            // Ends touch 0 at its current position, so it needs a touch down, as after Hold.
            EngineLoop.SetTouch(0, Input.touches[0].position, UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();
        }

        /// <summary>The water the nozzle has let out: the drops in the air and the splashes of those that landed.</summary>
        private static int WaterLetOut()
        {
            // Drops and splash particle systems are both looked for under the nozzle's parent, and
            // a splash counts only while it is playing.
            Transform hook = Scene.Nozzle.Transform.parent;
            return hook.GetComponentsInChildren<WashWaterDrop>().Length
                + hook.GetComponentsInChildren<ParticleSystem>().Count(splash => splash.isPlaying);
        }

        [Fact]
        public void TheStorysVehicleHangsOnItsSpringWithTwentyToThirtySplatsOnItsBodyAwayFromItsWheels()
        {
            Assert.Equal(VehicleType.Car, Scene.CurrentWashingVehicle.Type);
            // The spring joint on the washing vehicle holds Body, and the controller is off.
            Assert.Same(Body, Scene.CurrentWashingVehicle.GetComponent<SpringJoint2D>().connectedBody);
            Assert.False(Scene.CurrentWashingVehicle.GetComponentInChildren<VehicleController>().enabled);
            EngineLoop.Run(2f);
            Assert.True((Body.position - Rest).magnitude < 0.01f);
            Assert.Equal(Scene.FloorY, Body.position.y, 1);

            // Between 20 and 30 splats are placed. For each splat, the point one radius from its
            // centre toward the body's centre must lie on the mask collider: a ray from one unit
            // in front along +z must hit it within 2 units. No wheel collider may contain the
            // splat's centre.
            Assert.InRange(Dirt.Count, 20, 30);
            Transform mask = Scene.CurrentWashingVehicle.MaskTransform;
            foreach (WashDirtSplat splat in Dirt)
            {
                Assert.Same(mask, splat.Transform.parent);
                Vector3 inside = splat.Transform.position + (CarBody.center - splat.Transform.position).normalized * splat.Radius;
                Assert.True(Scene.CurrentWashingVehicle.MaskCollider.Raycast(new Ray(inside - Vector3.forward, Vector3.forward), out RaycastHit hit, 2f));
                Assert.DoesNotContain(Scene.CurrentWashingVehicle.WheelColliders, wheel => wheel.OverlapPoint(splat.Transform.position));
            }
        }

        [Fact]
        public void DraggingTheCarPullsItTowardTheTouchWithinItsBoundsAndItSpringsBack()
        {
            // Grabbing one unit above the body and holding toward an offset of (3, 3) for half a
            // second must pull it at least 0.5 right and 0.3 up.
            Vector2 grab = Body.position + new Vector2(0f, 1f);
            Hold(grab, grab + new Vector2(3f, 3f), 0.5f);
            Vector2 pulled = Body.position - Rest;
            Assert.True(pulled.x > 0.5f && pulled.y > 0.3f);
            Bounds bounds = Scene.DragBounds;
            // DragBounds are in the scene's local space, so only their centre is moved into world
            // space. The grabbed point, the drag Offset taken through the body's transform, must
            // not pass the max corner by more than 0.01.
            bounds.center = Scene.Transform.TransformPoint(bounds.center);
            Vector3 held = Body.transform.TransformPoint(Body.GetComponent<WashingVehicleDrag>().Offset);
            Assert.True(held.x <= bounds.max.x + 0.01f && held.y <= bounds.max.y + 0.01f);

            // Three seconds after release the body is back at Rest, and again after a scripted
            // drag down and to the left.
            Lift();
            EngineLoop.Run(3f);
            Assert.True((Body.position - Rest).magnitude < 0.01f);

            WashScene.Drag(0.5f, grab, grab + new Vector2(-2f, -2f));
            EngineLoop.Run(3f);
            Assert.True((Body.position - Rest).magnitude < 0.01f);
        }

        [Fact]
        public void ScrubbingTheCarWithTheSpongeLeavesSoapAndCleansTheDirtUnderItAndLettingGoReturnsIt()
        {
            WashSponge sponge = Scene.Sponge;
            int dirt = Dirt.Count;
            // The path presses on the sponge first, then crosses four rows over the car body. Its
            // first two sounds must be picking up the sponge and the scrub loop, and it must leave
            // more than 10 bubbles and fewer splats.
            WashScene.Drag(0.4f, new[] { sponge.Position }.Concat(WashScene.Rows(CarBody, 4)).ToArray());
            Assert.Equal(new[] { "Pick Up Sponge", "Scrub Loop" }, m_Sounds.Take(2));
            Assert.True(sponge.ActiveBubbles.Count > 10);
            Assert.True(Dirt.Count < dirt);

            // Once the drag ends, the sponge must return home within 3 s and play "Drop Sponge".
            Assert.True(EngineLoop.RunUntil(() => IsHome(sponge), 3f));
            Assert.Contains("Drop Sponge", m_Sounds);
        }

        [Fact]
        public void ATapSweepsTheSpongeAcrossTheCarAndBackByItself()
        {
            WashSponge sponge = Scene.Sponge;
            // A tap with no drag sends the sponge off on its own. The lowest x it reaches is
            // tracked until "Drop Sponge" plays or 6 s pass, and must reach within 0.2 of the
            // body's left edge.
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(sponge.Position));
            float left = sponge.Position.x, right = sponge.Position.x;
            Assert.True(EngineLoop.RunUntil(() => { left = Mathf.Min(left, sponge.Position.x); right = Mathf.Max(right, sponge.Position.x); return m_Sounds.Contains("Drop Sponge"); }, 6f));
            Assert.True(left < CarBody.min.x + 0.2f);
            Assert.True(sponge.ActiveBubbles.Count > 0);
            // Leaving out any "Pop", the sounds must be exactly pick up, scrub, drop.
            Assert.Equal(new[] { "Pick Up Sponge", "Scrub Loop", "Drop Sponge" }, m_Sounds.Where(sound => sound != "Pop"));
        }

        [Fact]
        public void SoapBubblesSlideDownTheCarFallOffItAndPop()
        {
            WashScene.Drag(0.4f, new[] { Scene.Sponge.Position }.Concat(WashScene.Rows(CarBody, 2)).ToArray());
            // A bubble stuck to the car must be lower half a second later, and within 6 s every
            // bubble must be gone with at least one "Pop".
            WashSoapBubble bubble = Scene.Sponge.ActiveBubbles.First(b => b.StuckToCar);
            float top = bubble.Transform.position.y;
            EngineLoop.Run(0.5f);
            Assert.True(bubble.Transform.position.y < top);

            Assert.True(EngineLoop.RunUntil(() => Scene.Sponge.ActiveBubbles.Count == 0, 6f));
            Assert.Contains("Pop", m_Sounds);
        }

        [Fact]
        public void DraggingTheNozzleSpraysAtItsRateRinsingTheSoapAndDirtAndTheHoseFollowsIt()
        {
            WashScene.Drag(0.4f, new[] { Scene.Sponge.Position }.Concat(WashScene.Rows(CarBody, 4)).ToArray());
            EngineLoop.RunUntil(() => IsHome(Scene.Sponge), 3f);
            // The soap is laid and the sponge is home before the list is cleared, so the checks
            // below see the nozzle's sounds.
            m_Sounds.Clear();
            WashSoapBubble[] bubbles = Scene.Sponge.ActiveBubbles.ToArray();
            WashDirtSplat splat = Dirt[0];
            float dirtiness = splat.Dirtiness;
            // The target is one unit above the first splat and one unit toward the camera.
            Vector3 above = splat.Transform.position + new Vector3(0f, 1f, -1f);

            Hold(Scene.Nozzle.Position, above, 1f);
            Assert.Equal(new[] { "Pick Up", "Spray Loop" }, m_Sounds.Where(sound => sound != "Pop"));
            // One second of spraying must leave 19 to 21 drops and playing splashes, about 20 a
            // second.
            Assert.InRange(WaterLetOut(), 19, 21);
            // A destroyed splat tests false through Unity's object bool, so it either is gone or
            // has less dirt.
            Assert.True(!splat || splat.Dirtiness < dirtiness);
            Assert.Contains(bubbles, bubble => bubble.CleaningScale < 4f);

            // The midpoint of the hose mesh's first two vertices must sit on the nozzle's
            // HoseAttach, and that of its last two on "Hose End", within 0.001 in x and y.
            Vector3[] hose = GameObject.Find("Hose Mesh").GetComponent<MeshFilter>().sharedMesh.vertices;
            Assert.True(((Vector2)((hose[0] + hose[1]) / 2f) - (Vector2)Scene.Nozzle.HoseAttach.transform.position).magnitude < 0.001f);
            Assert.True(((Vector2)((hose[hose.Length - 1] + hose[hose.Length - 2]) / 2f) - (Vector2)GameObject.Find("Hose End").transform.position).magnitude < 0.001f);

            Lift();
            Assert.True(EngineLoop.RunUntil(() => IsHome(Scene.Nozzle), 3f));
        }

        [Fact]
        public void WhenTheLastSplatIsCleanTheCarSparklesAndAfterTheIdleWaitTheSceneGoesOn()
        {
            EngineLoop.Tap(new Vector2(10f, 10f));
            // Cleaning a splat fully removes it from Dirt, so the loop runs over a copy.
            foreach (WashDirtSplat splat in Dirt.ToArray())
            {
                splat.Clean(1f);
            }
            MeshAnimator sparkle = Scene.GetComponentInChildren<CalterelFX.Sparkle>().GetComponent<MeshAnimator>();
            Assert.True(sparkle.IsPlaying);
            Assert.Empty(Dirt);

            // The exit waits AutoExitTime: 0.1 s before it nothing is navigating, and 0.1 s after
            // it navigation has begun. It must finish within 5 s, with one road loaded.
            EngineLoop.Run(Scene.AutoExitTime - 0.1f);
            Assert.False(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.2f);
            Assert.True(SceneNavigator.Instance.IsNavigating);
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            Assert.Equal(1, m_RoadsLoaded);
        }

        [Fact]
        public void ASplatFadesAsItIsCleanedAndGoesOnlyWhenAllItsDirtIsOff()
        {
            WashDirtSplat splat = Dirt[0];
            int count = Dirt.Count;
            // Cleaning 0.6 from a splat at 1 leaves dirtiness and material alpha at 0.4, and the
            // splat stays in Dirt.
            splat.Clean(0.6f);
            Assert.Equal(0.4f, splat.Dirtiness, 3);
            Assert.Equal(0.4f, splat.GetComponent<MeshRenderer>().sharedMaterial.color.a, 3);
            Assert.Equal(count, Dirt.Count);

            // A second 0.6 takes it past zero. It leaves Dirt at once, and the object is destroyed
            // by the next step.
            splat.Clean(0.6f);
            Assert.Equal(count - 1, Dirt.Count);
            EngineLoop.Step();
            Assert.False(splat);
        }

        [Theory]
        [InlineData(true, 0.4f)]
        [InlineData(false, 0.1f)]
        public void ADropRinsingASoapBubbleCleansTheDirtBelowItMoreThanWaterAlone(bool soap, float cleaned)
        {
            // One sweep across the middle of the car spreads bubbles; a splat still fully dirty is
            // then picked.
            WashScene.Drag(0.3f, Scene.Sponge.Position, new Vector3(CarBody.min.x, CarBody.center.y), new Vector3(CarBody.max.x, CarBody.center.y));
            WashDirtSplat splat = Dirt.First(s => s.Dirtiness == 1f);
            Vector3 spot = splat.Transform.position;
            // With soap every bubble but the first is destroyed, and without soap all of them, so
            // bubble is then null.
            foreach (WashSoapBubble other in Scene.Sponge.ActiveBubbles.Skip(soap ? 1 : 0).ToArray())
            {
                Scene.Sponge.DestroySoapBubble(other);
            }
            WashSoapBubble bubble = Scene.Sponge.ActiveBubbles.FirstOrDefault();
            if (bubble)
            {
                // The bubble sits half a unit above the splat, in the path of a drop falling from
                // one unit above it.
                bubble.Transform.position = spot + Vector3.up * 0.5f;
            }

            // Inactive drops are included, so a drop under the nozzle's parent can be taken and
            // fired by hand at 4 units a second downward.
            WashWaterDrop drop = Scene.Nozzle.Transform.parent.GetComponentsInChildren<WashWaterDrop>(true).First();
            drop.transform.position = spot + Vector3.up;
            drop.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, -4f);
            drop.gameObject.SetActive(true);
            EngineLoop.Run(0.5f);
            // With soap the splat loses 0.4 of its dirt, with water alone 0.1, and the bubble's
            // CleaningScale falls below 4 only when there is one.
            Assert.Equal(cleaned, 1f - splat.Dirtiness, 3);
            Assert.Equal(soap, bubble && bubble.CleaningScale < 4f);
        }

        [Fact]
        public void TouchingTheSceneWhileTheCarSparklesPutsOffTheExit()
        {
            EngineLoop.Tap(new Vector2(10f, 10f));
            foreach (WashDirtSplat splat in Dirt.ToArray())
            {
                splat.Clean(1f);
            }
            EngineLoop.Run(2f);
            // A tap two seconds after the sparkle starts restarts the wait, so navigation must not
            // begin until AutoExitTime after that tap.
            EngineLoop.Tap(new Vector2(10f, 10f));
            EngineLoop.Run(Scene.AutoExitTime - 0.1f);
            Assert.False(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.2f);
            Assert.True(SceneNavigator.Instance.IsNavigating);
        }
    }
}
