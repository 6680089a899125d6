/*
 * Plays the packing scene through simulated drags and taps. Clothes from the clothesline and
 * accessories are moved into the suitcase, dropped, or taken back out. The scene navigates to
 * driving when the exit is tapped or it stands idle. The constructor builds the scene and
 * registers a driving scene that only counts its loads and adds a controller. It also logs the
 * clip name and start time of each sound, so tests assert the exact sound sequence and delays
 * between sounds and events. Helper properties look the controller, line and suitcase up afresh on
 * every access.
 */
using System.Collections.Generic;
using System.Linq;
using RoadTrip.Example;
using RoadTrip.Packing;
using UnityEngine;
using Xunit;
using State = RoadTrip.Packing.PackableObject.State;

namespace RoadTrip.Tests
{
    public class PackingTests : EngineTest
    {
        private readonly List<string> m_Sounds = new List<string>();
        private readonly Dictionary<string, float> m_SoundTimes = new Dictionary<string, float>();
        /// <summary>
        /// Frame of the last recorded sound; together with the last clip name it skips a repeat
        /// within the same frame.
        /// </summary>
        private int m_LastSoundFrame;
        /// <summary>
        /// Times the driving scene has been built; the exit test expects exactly one.
        /// </summary>
        private int m_DrivingLoaded;

        public PackingTests()
        {
            // Registered under the first item of the driving entry in Program.Scenes; each build
            // counts a load.
            EngineLoop.RegisterScene(Program.Scenes["driving"].Item1, () => { m_DrivingLoaded++; new GameObject("Driving").AddComponent<Core.SceneController>(); });
            EngineLoop.SoundStarted += source =>
            {
                // A sound started again in the same frame is heard once.
                if (m_Sounds.Count > 0 && m_Sounds[m_Sounds.Count - 1] == source.clip.name && m_LastSoundFrame == Time.frameCount) return;
                m_Sounds.Add(source.clip.name);
                // Only the latest start time per clip name is kept, so a delay is measured from
                // that sound's most recent play.
                m_SoundTimes[source.clip.name] = Time.time;
                m_LastSoundFrame = Time.frameCount;
            };
            PackingScene.Build();
            // Two steps let the built scene settle. The sounds of that setup are then cleared so
            // each test's sound list starts empty.
            EngineLoop.Step(2);
            m_Sounds.Clear();
        }

        private static PackingSceneController Packing { get { return Object.FindObjectOfType<PackingSceneController>(); } }

        private static Clothesline Line { get { return Packing.GetComponentInChildren<Clothesline>(); } }

        private static Suitcase Suitcase { get { return Packing.Suitcase; } }

        private static PackableObject WaitingAccessory()
        {
            PackableObject accessory = null;
            // Runs until some non-clothing item is waiting and returns it; if RunUntil gives up
            // first, the result is null.
            EngineLoop.RunUntil(() => (accessory = Packing.GetComponentsInChildren<PackableObject>().FirstOrDefault(item => !(item is Clothing) && item.IsWaiting)) != null);
            return accessory;
        }

        private static void Tap(Vector3 world)
        {
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(world));
        }

        /// <summary>Pulls the first clothing off the line into the suitcase and runs until it is on top.</summary>
        private static Clothing PackClothing()
        {
            Clothing clothing = Line.ActiveClothing[0];
            PackingScene.Drag(clothing.Position, Suitcase.FoldingPosition);
            EngineLoop.RunUntil(() => Suitcase.Top == clothing);
            return clothing;
        }

        private static PackableObject PackAccessory()
        {
            PackableObject accessory = WaitingAccessory();
            Tap(accessory.Position);
            EngineLoop.RunUntil(() => Suitcase.Top == accessory);
            return accessory;
        }

        [Fact]
        public void TheLineHangsThreeDifferentClothesOnTwoPinsEachAndOneAccessory_APulledSlotIsRefilledAfterItsDelay()
        {
            Clothing[] hung = Line.ActiveClothing.ToArray();
            // Three hung clothes of three distinct types, each held by two pins, and a single
            // accessory.
            Assert.Equal(3, hung.Select(c => c.ObjectType).Distinct().Count());
            Assert.All(hung, c => Assert.True(c.IsAttached));
            Assert.All(hung, c => Assert.Equal(2, c.GetComponentsInChildren<Clothespin>().Length));
            WaitingAccessory();
            Assert.Single(Packing.GetComponentsInChildren<PackableObject>(), item => !(item is Clothing));

            Clothespin[] pins = hung[1].GetComponentsInChildren<Clothespin>();
            // Dragging down and to the left pulls the middle clothing off. It becomes detached,
            // its slot empties, and its pins are no longer its children.
            PackingScene.Drag(hung[1].Position, hung[1].Position + new Vector3(-0.5f, -2f, 0f));
            Assert.False(hung[1].IsAttached);
            Assert.Null(Line.ActiveClothing[1]);
            Assert.All(pins, pin => Assert.NotEqual(hung[1].transform, pin.transform.parent));

            Assert.True(EngineLoop.RunUntil(() => Line.ActiveClothing[1] != null, 3f));
            // The slot is refilled within three seconds, and the refill comes 1.5 to 1.55 s after
            // the latest "Pluck" sound.
            Assert.InRange(Time.time - m_SoundTimes["Pluck"], 1.5f, 1.55f);
            Assert.True(Line.ActiveClothing[1].IsAttached);
            // Unity's null check on destroyed objects shows that all the loosened pins are
            // destroyed within five seconds.
            Assert.True(EngineLoop.RunUntil(() => pins.All(pin => !pin), 5f));
        }

        [Fact]
        public void ClothingHungBetweenTwoNeighbouringPointsOfTheLineLeavesTheLineBehindWhenPulledOff()
        {
            Clothing first = Line.ActiveClothing[1];
            PackingScene.Drag(first.Position, first.Position + new Vector3(-0.5f, -2f, 0f));
            // The next clothing of the middle slot hangs between the line's points at 0 and 1.2 from the line's middle.
            Line.transform.Cast<Transform>().Where(child => child.name == "Slot").ElementAt(1).position += Vector3.right * 1.1f;
            Assert.True(EngineLoop.RunUntil(() => Line.ActiveClothing[1] != null, 3f));

            Clothing clothing = Line.ActiveClothing[1];
            PackingScene.Drag(clothing.Position, clothing.Position + new Vector3(-0.5f, -2f, 0f));
            Assert.False(clothing.IsAttached);
            // Once the clothing is pulled off, no distance joint left on the line still connects
            // to its rigidbody.
            Assert.DoesNotContain(Line.GetComponentsInChildren<DistanceJoint2D>(), joint => joint.connectedBody == clothing.Rigidbody);
        }

        [Fact]
        public void AnAccessoryIsOfferedAfterTheLastIsPacked_NeverTheSameTypeTwiceInARow()
        {
            var types = new List<PackableObject.PackableObjectType>();
            // Twelve rounds. After each pack no accessory is waiting, so the next is offered only
            // after the last has landed; consecutive types are compared afterward.
            for (int i = 0; i < 12; i++)
            {
                types.Add(PackAccessory().ObjectType);
                Assert.DoesNotContain(Packing.GetComponentsInChildren<PackableObject>(), item => !(item is Clothing) && item.IsWaiting);
            }

            for (int i = 1; i < types.Count; i++)
            {
                Assert.NotEqual(types[i - 1], types[i]);
            }
        }

        [Fact]
        public void ClothingPulledIntoTheHotspotIsFoldedAndPacked_ATappedAccessoryLandsOnItAndItMovesDownOutOfSight()
        {
            Clothing clothing = Line.ActiveClothing[0];
            PackingScene.Drag(clothing.Position, Suitcase.FoldingPosition);
            // While clothing is being dragged in, the character's face looks at it.
            Assert.Equal(clothing.transform, Packing.Jinja.Face.LookTarget);
            EngineLoop.RunUntil(() => Suitcase.Top == clothing);

            PackableObject accessory = WaitingAccessory();
            Tap(accessory.Position);
            // The clothing hides once the accessory has landed on it.
            EngineLoop.RunUntil(() => clothing.CurrentState == State.Hide);

            // Pluck and Pull take it off the line, then Fold and Land pack the clothing. Pick Up,
            // Fold and Land follow for the accessory, and Down comes last as the clothing moves
            // down.
            Assert.Equal(new[] { "Pluck", "Pull", "Fold", "Land", "Pick Up", "Fold", "Land", "Down" }, m_Sounds);
            // Contents run bottom to top; the hidden clothing is deactivated and the face has no
            // target.
            Assert.Equal(new PackableObject[] { clothing, accessory }, Suitcase.Contents);
            Assert.False(clothing.gameObject.activeSelf);
            Assert.Equal(State.TopOfSuitcase, accessory.CurrentState);
            Assert.Null(Packing.Jinja.Face.LookTarget);
        }

        [Fact]
        public void TappingHangingClothingTakesItOffTheLineAndPacksIt()
        {
            Clothing clothing = Line.ActiveClothing[2];

            Tap(clothing.Position);
            // A tap alone takes the clothing from the line to the top of the suitcase within three
            // seconds, with the same four sounds a drag gives.
            EngineLoop.RunUntil(() => Suitcase.Top == clothing, 3f);

            Assert.False(clothing.IsAttached);
            Assert.Null(Line.ActiveClothing[2]);
            Assert.Equal(new[] { "Pluck", "Pull", "Fold", "Land" }, m_Sounds);
        }

        [Fact]
        public void AnItemDroppedOutsideTheHotspotPlaysDropAndFallsAway_ThenAnotherIsOffered()
        {
            PackableObject accessory = WaitingAccessory();

            // The drop point is away from the suitcase hotspot. The item goes to Dropped with Pick
            // Up then Drop and is destroyed within three seconds, and a different accessory is
            // offered.
            PackingScene.Drag(accessory.Position, new Vector3(-2f, 0f, 0f));

            Assert.Equal(State.Dropped, accessory.CurrentState);
            Assert.Equal(new[] { "Pick Up", "Drop" }, m_Sounds);
            Assert.True(EngineLoop.RunUntil(() => !accessory, 3f));
            Assert.NotEqual(accessory, WaitingAccessory());
            Assert.Empty(Suitcase.Contents);
        }

        [Fact]
        public void TouchingTheTopItemTakesItOutAndTheOneBelowComesBackUp_NotOnceTheLidIsClosing()
        {
            Clothing clothing = PackClothing();
            PackableObject accessory = PackAccessory();
            EngineLoop.RunUntil(() => clothing.CurrentState == State.Hide);

            // Dragging the top item out makes the clothing below it the top again and reactivates
            // it.
            PackingScene.Drag(accessory.Position, new Vector3(-2f, 0f, 0f));
            Assert.Equal(new PackableObject[] { clothing }, Suitcase.Contents);
            Assert.Equal(State.TopOfSuitcase, clothing.CurrentState);
            Assert.True(clothing.gameObject.activeSelf);
            Assert.Equal(State.Dropped, accessory.CurrentState);

            // With the lid closing, tapping the clothing leaves it packed, and a tapped new
            // accessory ends up Dropped rather than packed.
            Suitcase.SuitcaseLid.Close();
            Tap(clothing.Position);
            PackableObject next = WaitingAccessory();
            Tap(next.Position);

            Assert.Equal(new PackableObject[] { clothing }, Suitcase.Contents);
            Assert.Equal(State.Dropped, next.CurrentState);
        }

        [Fact]
        public void TheExitAppearsOnceSomethingIsPacked_ATapBouncesItClosesTheSuitcaseAndGoesOnOnce()
        {
            PackingExitButton exit = Packing.ExitButton;
            // The exit starts at zero scale; one step after something is packed, its touch area is
            // on.
            Assert.Equal(Vector3.zero, exit.transform.localScale);
            PackClothing();
            EngineLoop.Step();
            Assert.True(exit.TouchArea.enabled);
            m_Sounds.Clear();

            Tap(exit.transform.position);
            // The second tap adds no sound, and the last assert shows it does not load the driving
            // scene a second time.
            Tap(exit.transform.position);

            Assert.Equal(new[] { "Tap" }, m_Sounds);
            Assert.True(exit.Bounce.enabled);
            Assert.True(Packing.IsNavigating);
            Assert.True(Suitcase.SuitcaseLid.IsPartiallyClosed);
            // Two more seconds after the first load show the count stays at one.
            Assert.True(EngineLoop.RunUntil(() => m_DrivingLoaded > 0, 5f));
            EngineLoop.Run(2f);
            Assert.Equal(1, m_DrivingLoaded);
        }

        [Fact]
        public void LeavingLandsTheItemsOnTheirWayInAtOnceBeforeTheLidShuts()
        {
            Clothing clothing = PackClothing();
            PackableObject accessory = WaitingAccessory();
            Tap(accessory.Position);
            // The accessory is still folding when Navigate is called.
            Assert.Equal(State.Fold, accessory.CurrentState);

            Packing.Navigate();

            // Navigate finishes the landing at once: the accessory is in the contents, the
            // clothing is hidden and the accessory sits at the suitcase top's x to three places.
            // The lid is not yet shut but closes within the next second.
            Assert.Equal(new PackableObject[] { clothing, accessory }, Suitcase.Contents);
            Assert.Equal(State.Hide, clothing.CurrentState);
            Assert.Equal(Suitcase.TopOfSuitcase.x, accessory.Position.x, 3);
            Assert.False(Suitcase.SuitcaseLid.IsClosed);
            Assert.True(EngineLoop.RunUntil(() => Suitcase.SuitcaseLid.IsClosed, 1f));
        }

        [Fact]
        public void TheSceneGoesOnByItselfAfterStandingIdle_PackingHoldsThatOff()
        {
            // Idle exit after three seconds, and an accessory respawn delay of a hundred seconds.
            Art.Set(Packing, "m_idleExitTime", 3f);
            Art.Set(Line, "m_accessoryRespawnDelay", 100f);
            PackableObject accessory = WaitingAccessory();
            // A touch held on the accessory for four seconds, longer than the idle time, does not
            // make the scene navigate.
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(accessory.Position), UnityEngine.TouchPhase.Began);
            EngineLoop.Run(4f);
            Assert.False(Packing.IsNavigating);
            // The idle time counts from the release: there is no navigation at 2.9 s, but there is
            // by 3.1 s.
            EngineLoop.SetTouch(0, Camera.main.WorldToScreenPoint(accessory.Position + Vector3.left), UnityEngine.TouchPhase.Ended);
            EngineLoop.Step();

            EngineLoop.Run(2.9f);
            Assert.False(Packing.IsNavigating);
            EngineLoop.Run(0.2f);
            Assert.True(Packing.IsNavigating);
        }
    }
}
