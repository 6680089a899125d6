/*
 * Checks the props along the road in a driving scene built by VehicleTests.Scene: each prop is
 * placed by a RoadsidePrefabs builder, and the vehicle is moved by SetPosition or by setting its
 * transform. Physics contacts are faked by sending trigger and collision messages straight to the
 * prop. Sounds are gathered in m_Sounds through EngineLoop.SoundStarted, and a prop's animation is
 * read from the name of the animator its MeshAnimatorMultiplexer shows. Tests then step or run
 * time and assert on animation names, sounds, velocities, positions and pool parents.
 */
using System.Collections.Generic;
using System.Linq;
using MelvoRo;
using RoadTrip.Driving;
using RoadTrip.Driving.Bathtub;
using RoadTrip.Driving.IceCreamTruck;
using RoadTrip.Driving.Interactive;
using RoadTrip.Example;
using RoadTrip.Terrain;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class RoadsideTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with an empty list.
        /// </summary>
        private readonly List<string> m_Sounds = new List<string>();

        public RoadsideTests()
        {
            // The sounds of the things along the road; the vehicle's own are heard in VehicleTests.
            EngineLoop.SoundStarted += source => { if (!source.GetComponentInParent<VehicleAudio>()) m_Sounds.Add(source.clip.name); };
        }

        /// <summary>The driving scene with the vehicle parked at the start of a flat road.</summary>
        private static VehicleController Scene()
        {
            VehicleController vehicle = VehicleTests.Scene(Vector2.zero);
            // One step lets the scene start before anything is added to it.
            EngineLoop.Step();
            return vehicle;
        }

        /// <summary>The driving scene with a thing built along its road, after the frame that starts it.</summary>
        private static T Along<T>(System.Func<Transform, Vector2, T> build, float x, float y, out VehicleController vehicle) where T : Component
        {
            vehicle = Scene();
            // Built under the scene's transform; the extra step starts the new thing before the
            // test moves the vehicle.
            T thing = build(vehicle.Scene.transform, new Vector2(x, y));
            EngineLoop.Step();
            return thing;
        }

        /// <summary>The vehicle put at a place along the road, as driving there would bring it.</summary>
        private static void DriveTo(VehicleController vehicle, float x)
        {
            // SetPosition places the vehicle directly, and the step lets the props notice it at x.
            vehicle.SetPosition(new Vector2(x, 0f));
            EngineLoop.Step();
        }

        private static string Playing(Component prop)
        {
            // The animator's name is read as the state being played, such as Idle, Hit or Takeoff.
            return prop.GetComponentInChildren<MeshAnimatorMultiplexer>().Animator.name;
        }

        /// <summary>A tap on the frame the prop shows.</summary>
        private static void Tap(Component prop)
        {
            // Taps the centre of the shown frame's bounds, projected through Camera.main, so the
            // tap lands where the prop is drawn.
            Vector3 frame = prop.GetComponentInChildren<MeshAnimatorMultiplexer>().Animator.Bounds.center;
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(frame));
        }

        private static Collider2D Body(VehicleController vehicle) { return vehicle.Body.GetComponent<Collider2D>(); }

        /// <summary>
        /// The first wheel's collider, for telling wheel contacts from body contacts.
        /// </summary>
        private static Collider2D Wheel(VehicleController vehicle) { return vehicle.Wheels[0].Collider; }

        #region Props that react to the vehicle or a tap
        [Fact]
        public void ABalloonPopsAsTheVehicleComesWithinReachAndIsGoneWhenItsAnimationEnds()
        {
            // Balloon at x 5: the vehicle at 3.5 leaves it idle while 4.5 pops it, so its reach
            // lies between 0.5 and 1.5; after 0.25 s the object is destroyed, which Unity's ==
            // null reports.
            Balloon balloon = Along(RoadsidePrefabs.Balloon, 5f, 0.5f, out VehicleController vehicle);
            DriveTo(vehicle, 3.5f);
            Assert.Equal("Idle", Playing(balloon));

            DriveTo(vehicle, 4.5f);
            Assert.Equal(new[] { "Pop" }, m_Sounds);
            Assert.Equal("Hit", Playing(balloon));
            EngineLoop.Run(0.25f);
            Assert.True(balloon == null);
        }

        [Fact]
        public void ATapPopsABalloonAndASecondTapWhilePoppingEndsItAtOnce()
        {
            Balloon balloon = Along(RoadsidePrefabs.Balloon, 3f, 2f, out VehicleController vehicle);

            Tap(balloon);
            Assert.Equal("Hit", Playing(balloon));
            // A second tap while Hit plays sounds Pop again and destroys the balloon in that
            // frame, with no wait.
            Tap(balloon);
            Assert.Equal(new[] { "Pop", "Pop" }, m_Sounds);
            Assert.True(balloon == null);
        }

        /// <summary>
        /// The second value is the sound a prop plays when set off; null means none is expected.
        /// </summary>
        public static IEnumerable<object[]> Standers()
        {
            yield return new object[] { "Cloud Monster", null };
            yield return new object[] { "Goat", null };
            yield return new object[] { "Moon Mole", "PopUp" };
        }

        private static Component Stander(string name, Transform parent, Vector2 position)
        {
            switch (name)
            {
                case "Cloud Monster": return RoadsidePrefabs.CloudMonster(parent, position);
                case "Goat": return RoadsidePrefabs.Goat(parent, position);
                // Any other name builds a MoonMole, so the names in Standers must match these
                // cases.
                default: return RoadsidePrefabs.MoonMole(parent, position);
            }
        }

        [Theory]
        [MemberData(nameof(Standers))]
        public void TheVehicleComingNearOrATapSetsAPropOffOnceAndItStandsAgain(string name, string sound)
        {
            VehicleController vehicle = Scene();
            Component prop = Stander(name, vehicle.Scene.transform, new Vector2(5f, 0f));
            EngineLoop.Step();
            Assert.Equal("Idle", Playing(prop));

            // At x 4 the vehicle is 1 from the prop at 5, near enough to set it off; 0.25 s later
            // it is idle, and a tap sets it off again.
            DriveTo(vehicle, 4f);
            Assert.Equal("Hit", Playing(prop));
            Assert.Equal(sound == null ? new string[0] : new[] { sound }, m_Sounds);
            EngineLoop.Run(0.25f);
            Assert.Equal("Idle", Playing(prop));

            Tap(prop);
            Assert.Equal("Hit", Playing(prop));
        }

        [Fact]
        public void AGoatSetOffByTheVehicleGoesOffAgainOnlyAfterTheVehicleHasBeenFartherThanTwoAway()
        {
            Goat goat = Along(RoadsidePrefabs.Goat, 5f, 0f, out VehicleController vehicle);
            DriveTo(vehicle, 4f);
            EngineLoop.Run(0.25f);

            // Back at 3.5, only 1.5 away, the goat stays idle; going to 2.5, more than 2 away, and
            // returning sets it off again.
            DriveTo(vehicle, 3.5f);
            Assert.Equal("Idle", Playing(goat));
            DriveTo(vehicle, 2.5f);
            DriveTo(vehicle, 3.5f);
            Assert.Equal("Hit", Playing(goat));
        }

        [Fact]
        public void DandelionsPuffTheirSeedsAsTheVehicleGoesThroughThem()
        {
            Dandelions dandelions = Along(RoadsidePrefabs.Dandelions, 5f, 0f, out VehicleController vehicle);
            ParticleSystem seeds = dandelions.GetComponentInChildren<ParticleSystem>();

            // At 4.7 the vehicle is in the patch; seeds play within 0.05 s and the patch is idle
            // again 0.2 s later.
            DriveTo(vehicle, 4.7f);
            Assert.Equal("Hit", Playing(dandelions));
            EngineLoop.Run(0.05f);
            Assert.True(seeds.isPlaying);
            EngineLoop.Run(0.2f);
            Assert.Equal("Idle", Playing(dandelions));
        }

        [Fact]
        public void ALeafFallsSwayingWhenTheVehiclePassesUnderItAndHangsBackOnItsBranch()
        {
            LeafMove leaf = Along(RoadsidePrefabs.Leaf, 5f, 4f, out VehicleController vehicle);

            // Passing under at x 5 and driving off to 0 sets the leaf falling; a second later it
            // has dropped over 0.2 and is tilted.
            DriveTo(vehicle, 5f);
            DriveTo(vehicle, 0f);
            EngineLoop.Run(1f);
            Assert.True(leaf.transform.localPosition.y < -0.2f);
            Assert.NotEqual(0f, leaf.transform.eulerAngles.z);

            // RunUntil gives false if the leaf is not back on its branch within 15 s; one more
            // second checks that it stays.
            Assert.True(EngineLoop.RunUntil(() => leaf.transform.localPosition == Vector3.zero, 15f));
            EngineLoop.Run(1f);
            Assert.Equal(Vector3.zero, leaf.transform.localPosition);
        }

        [Fact]
        public void APigeonTakesOffAsTheVehicleComesFliesAwayAndIsBackWhenTheVehicleHasGone()
        {
            Pigeon pigeon = Along(RoadsidePrefabs.Pigeon, 5f, 0f, out VehicleController vehicle);

            // At 1 away the pigeon takes off and a Feathers clone appears; after 0.5 s it is
            // flying, higher than 0.2 and past its perch at 5.
            DriveTo(vehicle, 4f);
            Assert.Equal("Takeoff", Playing(pigeon));
            Assert.NotNull(GameObject.Find("Feathers(Clone)"));
            EngineLoop.Run(0.5f);
            Assert.Equal("FlyingLoop", Playing(pigeon));
            Assert.True(pigeon.transform.position.y > 0.2f && pigeon.transform.position.x > 5f);

            // After six seconds it plays None back at its perch; only once the vehicle is far off,
            // here at 15, does it go Idle and the feathers are gone.
            EngineLoop.Run(6f);
            Assert.Equal("None", Playing(pigeon));
            Assert.Equal(new Vector3(5f, 0f, 0f), pigeon.transform.position);
            DriveTo(vehicle, 15f);
            EngineLoop.Run(1f);
            Assert.Equal("Idle", Playing(pigeon));
            Assert.Null(GameObject.Find("Feathers(Clone)"));
        }

        [Fact]
        public void CloudsAreLaidOverTheTripAndDriftWithTheWindComingRoundAtItsEnds()
        {
            // Built under an inactive scene so that nothing of the trip or the clouds runs until
            // both are in place.
            GameObject scene = new GameObject("Scene");
            scene.SetActive(false);
            TripBuilder trip = TripPrefabs.Builder(scene.transform, 1234);
            CloudManager clouds = RoadsidePrefabs.Clouds(trip.transform);
            scene.SetActive(true);
            EngineLoop.Step();

            Transform[] laid = clouds.SpawnedObjectRoot.transform.Cast<Transform>().ToArray();
            Bounds road = trip.GetTripCurveBoundsSecondary();
            Assert.NotEmpty(laid);
            Assert.Contains(laid, cloud => cloud.GetComponent<CloudMonster>());
            // Clouds lie across the road's x bounds, up to one spawn grid cell past its right end,
            // and above its lowest point.
            Assert.All(laid, cloud => Assert.InRange(cloud.position.x, road.min.x, road.max.x + clouds.SpawnGridSize.x));
            Assert.All(laid, cloud => Assert.True(cloud.position.y > road.min.y));
            Assert.InRange(clouds.Velocity.x, clouds.WindSpeedMin, clouds.WindSpeedMax);

            Vector3 before = laid[1].position;
            EngineLoop.Run(1f);
            // After one second a cloud has moved by exactly Velocity.x, so it drifts at a constant
            // speed.
            Assert.Equal(before.x + clouds.Velocity.x, laid[1].position.x, 3);
            // A cloud put just inside the road's left end is found within 0.01 of the right end
            // after one step.
            laid[0].position = new Vector3(road.min.x + 0.001f, laid[0].position.y, laid[0].position.z);
            EngineLoop.Step();
            Assert.InRange(laid[0].position.x, road.max.x - 0.01f, road.max.x);
        }
        #endregion

        #region The cupcake
        /// <summary>The driving scene with the driver, whose controller is off here, in the vehicle with her cupcake animation.</summary>
        private static DriverController DriverIn(VehicleController vehicle)
        {
            DriverController driver = vehicle.Scene.Driver;
            GameObject body = Art.Child(driver.transform, "Body");
            // Body is inactive while its animators are set up and then turned on again.
            body.SetActive(false);
            Art.Animators(body, 6, "CarCupcake");
            body.SetActive(true);
            VehicleTests.GetIn(vehicle);
            return driver;
        }

        /// <summary>The vehicle with the driver in her seat at a place along the road, as the physics engine reports it in the trigger.</summary>
        private static void DriveThrough(Cupcake cupcake, VehicleController vehicle, float x)
        {
            vehicle.transform.position = new Vector3(x, 0f, 0f);
            // Setting the vehicle's transform moves only the vehicle, so the driver is put on the
            // DriverAnchor to match.
            vehicle.Driver.transform.position = vehicle.DriverAnchor.transform.position;
            EngineLoop.SendMessage(cupcake.gameObject, "OnTriggerStay2D", Body(vehicle));
        }

        [Fact]
        public void ACupcakeSlowsAndSquishesTheVehicleGoingInAndJinjaEatsItAsSheComesOutPastItsMiddle()
        {
            Cupcake cupcake = Along(RoadsidePrefabs.Cupcake, 5f, 0f, out VehicleController vehicle);
            DriverController driver = DriverIn(vehicle);
            vehicle.transform.position = new Vector3(3.5f, 0f, 0f);
            vehicle.Rigidbody.velocity = new Vector2(4f, 0f);

            // The body entering at 4 is cut to 3.6, a tenth off, plays Squish and enables the
            // squish.
            EngineLoop.SendMessage(cupcake.gameObject, "OnTriggerEnter2D", Body(vehicle));
            Assert.Equal(3.6f, vehicle.Rigidbody.velocity.x, 3);
            Assert.Equal(new[] { "Squish" }, m_Sounds);
            Assert.True(cupcake.Squish.enabled);
            // At 4 and 4.7, short of the middle at 5, the driver has not eaten it; at 6.5, past
            // the middle, she is in VehicleCupcake with the CarCupcake animator and 36 particles
            // are out.
            DriveThrough(cupcake, vehicle, 4f);
            DriveThrough(cupcake, vehicle, 4.7f);
            Assert.NotEqual(DriverState.VehicleCupcake, driver.State);

            DriveThrough(cupcake, vehicle, 6.5f);
            Assert.Equal(DriverState.VehicleCupcake, driver.State);
            Assert.Equal("CarCupcake", driver.Mux.Animator.name);
            Assert.Equal(36, cupcake.Particles.particleCount);
        }

        [Fact]
        public void TheCupcakeLeavesAloneWheelsAndADriverWhoTurnsBackBeforeItsMiddle()
        {
            Cupcake cupcake = Along(RoadsidePrefabs.Cupcake, 5f, 0f, out VehicleController vehicle);
            DriverController driver = DriverIn(vehicle);
            vehicle.Rigidbody.velocity = new Vector2(4f, 0f);

            // A wheel entering changes nothing: the speed stays 4 and no sound plays.
            EngineLoop.SendMessage(cupcake.gameObject, "OnTriggerEnter2D", Wheel(vehicle));
            Assert.Equal(4f, vehicle.Rigidbody.velocity.x);
            Assert.Empty(m_Sounds);
            EngineLoop.SendMessage(cupcake.gameObject, "OnTriggerEnter2D", Body(vehicle));
            // In to 4 and back to 2 never passes the middle, so there is no eating and no
            // particles.
            DriveThrough(cupcake, vehicle, 4f);
            DriveThrough(cupcake, vehicle, 2f);
            Assert.NotEqual(DriverState.VehicleCupcake, driver.State);
            Assert.Equal(0, cupcake.Particles.particleCount);
        }
        #endregion

        #region The ice cream truck and the bathtub
        [Fact]
        public void TheIceCreamTruckThrowsScoopsAtAJoltForwardThatSplashIntoDropsOfTheirColoursAndAllGoBackToTheirPools()
        {
            VehicleController vehicle = Scene();
            IceCreamEmitter emitter = RoadsidePrefabs.IceCream(vehicle.transform);
            VehicleTests.GetIn(vehicle);
            Transform effects = vehicle.EffectsContainer;
            IceCreamPool scoops = emitter.GetComponentInChildren<IceCreamPool>(true);
            IceCreamDropletPool drops = emitter.GetComponentInChildren<IceCreamDropletPool>(true);

            // Going from rest to 3 in one step is the jolt that throws a scoop and plays Spawn;
            // the scoop rises faster than 2 and goes forward slower than the vehicle.
            vehicle.Rigidbody.velocity = new Vector2(3f, 0f);
            EngineLoop.Step();
            Assert.Equal(new[] { "Spawn" }, m_Sounds);
            IceCream scoop = effects.GetComponentInChildren<IceCream>();
            Assert.True(scoop.Body.velocity.y > 2f && scoop.Body.velocity.x < vehicle.Rigidbody.velocity.x);
            float thrown = scoop.transform.position.y;
            EngineLoop.Step(4);
            Assert.True(scoop.transform.position.y > thrown + 0.1f);

            // Faking a hit on the road puts the scoop back under its pool and splashes six drops,
            // two of each of its colours in order, all within 0.1 of it.
            EngineLoop.SendMessage(scoop.gameObject, "OnCollisionEnter2D", new Collision2D(vehicle.Wheels[0].Road.collider, scoop.Body.velocity));
            Assert.Equal(scoops.transform, scoop.transform.parent);
            IceCreamDroplet[] splashed = effects.GetComponentsInChildren<IceCreamDroplet>();
            Assert.Equal(6, splashed.Length);
            Assert.Equal(scoop.Colors.SelectMany(color => new[] { color, color }), splashed.Select(drop => drop.Color));
            Assert.All(splashed, drop => Assert.InRange((drop.transform.position - scoop.transform.position).magnitude, 0f, 0.1f));

            // One second later every drop is back under the droplet pool.
            EngineLoop.Run(1f);
            Assert.All(splashed, drop => Assert.Equal(drops.transform, drop.transform.parent));
        }

        [Fact]
        public void TheTruckThrowsNoScoopsAsItSpeedsUpGentlyOrStopsHard()
        {
            VehicleController vehicle = Scene();
            IceCreamEmitter emitter = RoadsidePrefabs.IceCream(vehicle.transform);
            VehicleTests.GetIn(vehicle);

            // Thirty steps of 0.1 bring it to 3 gently, then it stops dead; neither throws a scoop
            // or plays a sound.
            for (int i = 0; i < 30; i++)
            {
                vehicle.Rigidbody.velocity += new Vector2(0.1f, 0f);
                EngineLoop.Step();
            }
            vehicle.Rigidbody.velocity = Vector2.zero;
            EngineLoop.Step();
            Assert.Empty(m_Sounds);
            Assert.Null(vehicle.EffectsContainer.GetComponentInChildren<IceCream>());
        }

        [Fact]
        public void BathtubBubblesRiseGrowWobbleShrinkAwayAndAreBlownAgain()
        {
            VehicleController vehicle = Scene();
            BathtubBubbleEmitter emitter = RoadsidePrefabs.Bubbles(vehicle.transform);
            EngineLoop.Step();
            // After one step the emitter has blown a bubble, and the test follows the first one
            // found.
            BathtubBubble bubble = Object.FindObjectOfType<BathtubBubble>();
            float start = bubble.transform.position.y;

            EngineLoop.Run(0.5f);
            Vector3 grown = bubble.transform.localScale;
            Assert.True(bubble.transform.position.y > start);
            // Width unequal to height shows the wobble, and a step later the ratio has changed.
            Assert.True(grown.x > 0.4f && grown.x != grown.y);
            EngineLoop.Step();
            Assert.NotEqual(grown.y / grown.x, bubble.transform.localScale.y / bubble.transform.localScale.x);

            // Within 3 s it shrinks below 0.01 and is deactivated; within 1 s more it is active
            // again at the emitter's height, to one decimal.
            Assert.True(EngineLoop.RunUntil(() => !bubble.gameObject.activeSelf, 3f));
            Assert.True(bubble.transform.localScale.x < 0.01f);
            Assert.True(EngineLoop.RunUntil(() => bubble.gameObject.activeSelf, 1f));
            Assert.Equal(emitter.transform.position.y, bubble.transform.position.y, 1);
        }
        #endregion

        #region Stunt ramps, airbags and rumble strips
        /// <summary>A wheel touching a ramp side, where the side's surface leans by the contact's normal.</summary>
        private static void Touch(GameObject side, Collider2D wheel, Vector2 normal, string message = "OnCollisionStay2D", float speed = 0f)
        {
            // The relative velocity is (0, -speed), so speed is how hard the collider comes down;
            // the contact sits at the collider's centre.
            var contact = new ContactPoint2D { point = wheel.transform.position, normal = normal };
            EngineLoop.SendMessage(side, message, new Collision2D(wheel, new Vector2(0f, -speed), contact));
        }

        [Fact]
        public void AStuntRampPushesAWheelDrivingOntoItUpItsSlope()
        {
            VehicleController vehicle = Scene();
            StuntRamp ramp = RoadsidePrefabs.StuntRamp(vehicle.Scene.transform, new Vector2(5f, 0f));
            Rigidbody2D wheel = Wheel(vehicle).attachedRigidbody;
            wheel.velocity = new Vector2(3f, 0f);

            // With normal (0.6, -0.8) the wheel going 3 right gains 8 in x and 6 in y, a push of
            // 10 along (0.8, 0.6), the slope at right angles to the normal.
            Touch(ramp.transform.parent.Find("Left").gameObject, Wheel(vehicle), new Vector2(0.6f, -0.8f));
            Assert.Equal(3f + 8f, wheel.velocity.x, 3);
            Assert.Equal(6f, wheel.velocity.y, 3);
        }

        [Fact]
        public void EachSideOfTheRampPushesOnlyAWheelHeadingOntoItAndOnlyWheels()
        {
            VehicleController vehicle = Scene();
            Transform ramp = RoadsidePrefabs.StuntRamp(vehicle.Scene.transform, new Vector2(5f, 0f)).transform.parent;
            Rigidbody2D wheel = Wheel(vehicle).attachedRigidbody;

            // Heading left, the left side leaves the wheel alone and the right side ignores the
            // body; only the wheel on the right side is pushed, 8 left and 6 up.
            wheel.velocity = new Vector2(-3f, 0f);
            Touch(ramp.Find("Left").gameObject, Wheel(vehicle), new Vector2(0.6f, -0.8f));
            Touch(ramp.Find("Right").gameObject, Body(vehicle), new Vector2(-0.6f, -0.8f));
            Assert.Equal(new Vector2(-3f, 0f), wheel.velocity);
            Touch(ramp.Find("Right").gameObject, Wheel(vehicle), new Vector2(-0.6f, -0.8f));
            Assert.Equal(-3f - 8f, wheel.velocity.x, 3);
            Assert.Equal(6f, wheel.velocity.y, 3);
        }

        [Fact]
        public void AnAirbagSquashedUnderTheVehicleWidensItsBagAndBouncesWithASoundOnAHardLanding()
        {
            StuntRampAirbag airbag = Along(RoadsidePrefabs.Airbag, 5f, 0f, out VehicleController vehicle);
            Transform box = airbag.transform.Find("Box");
            Transform bag = airbag.transform.Find("Bag");

            // Coming down at 2 is silent and at 5 plays Bounce, so the hard-landing threshold lies
            // between them.
            Touch(box.gameObject, Wheel(vehicle), new Vector2(0f, -1f), "OnCollisionEnter2D", 2f);
            Assert.Empty(m_Sounds);
            Touch(box.gameObject, Wheel(vehicle), new Vector2(0f, -1f), "OnCollisionEnter2D", 5f);
            Assert.Equal(new[] { "Bounce" }, m_Sounds);
            // Pushing the box 0.75 down makes the bag 1.5 wide and 0.5 high after a step.
            box.localPosition += Vector3.down * 0.75f;
            EngineLoop.Step();
            Assert.Equal(new Vector3(1.5f, 0.5f, 1f), bag.localScale);
        }

        [Fact]
        public void ARumbleStripShakesTheDeviceWhenAWheelHitsIt()
        {
            VehicleController vehicle = Scene();
            RoadVibrate strip = RoadsidePrefabs.RumbleStrip(vehicle.Scene.transform, new Vector2(5f, 0f));

            // Only a wheel shakes the device; the body's hit leaves the count at 0.
            Touch(strip.gameObject, Body(vehicle), new Vector2(0f, -1f), "OnCollisionEnter2D");
            Assert.Equal(0, Handheld.VibrationCount);
            Touch(strip.gameObject, Wheel(vehicle), new Vector2(0f, -1f), "OnCollisionEnter2D");
            Assert.Equal(1, Handheld.VibrationCount);
        }
        #endregion

        #region Water
        /// <summary>The vehicle resting at the bottom of a dip in the road with a pond in it.</summary>
        private static Water Pond(out VehicleController vehicle)
        {
            // The road is flat at 0 to x 0, dips to -2 at x 3 and rises to 0 at 6, so the pond at
            // x 3 fills the dip, and half a second lets the vehicle settle at the bottom.
            vehicle = VehicleTests.Scene(new Vector2(3f, -2f), new Vector2(-20f, 0f), new Vector2(0f, 0f), new Vector2(3f, -2f), new Vector2(6f, 0f), new Vector2(20f, 0f));
            Water water = RoadsidePrefabs.Pond(vehicle.Scene.transform, new Vector2(3f, 0f));
            EngineLoop.Run(0.5f);
            return water;
        }

        /// <summary>A body in the water for one physics step, as the physics engine reports it.</summary>
        private static void Wade(Water water, Collider2D body, Vector2 velocity)
        {
            body.attachedRigidbody.velocity = velocity;
            EngineLoop.SendMessage(water.gameObject, "OnTriggerStay2D", body);
        }

        [Fact]
        public void AVehicleFallingIntoAPondIsSlowedAndFloatedSendsWavesOutAndLeapingOutSplashes()
        {
            Water water = Pond(out VehicleController vehicle);

            Wade(water, Body(vehicle), new Vector2(0f, -3f));
            // The water's drag takes off a twentieth, and it lifts the part of the body under its surface.
            Assert.InRange(vehicle.Rigidbody.velocity.y, -2.8f, -2f);
            // After 0.2 s the surface at x 0 is below WaterLevel and at 1.7 it differs from it,
            // showing waves spreading from the vehicle.
            EngineLoop.Run(0.2f);
            Assert.True(water.CurrentWaterLevel(0f) < water.WaterLevel - 0.01f);
            Assert.NotEqual(water.WaterLevel, water.CurrentWaterLevel(1.7f), 3);

            // Moving up at 5 is a leap out: Splash plays and 50 splash clones exist, at least one
            // active and thrown up faster than 2.
            Wade(water, Body(vehicle), new Vector2(0f, 5f));
            Assert.Equal(new[] { "Splash" }, m_Sounds);
            GameObject[] splashes = vehicle.Scene.GetComponentsInChildren<Transform>(true).Where(t => t.name == "Splash(Clone)").Select(t => t.gameObject).ToArray();
            Assert.Equal(50, splashes.Length);
            Assert.Contains(splashes, splash => splash.activeSelf && splash.GetComponent<Rigidbody2D>().velocity.y > 2f);
        }

        [Fact]
        public void TheWaterOnlySlowsABodyThatDoesNotFloatAndLeavesAKinematicOneAlone()
        {
            Water water = Pond(out VehicleController vehicle);
            GameObject rock = new GameObject("Rock");
            rock.transform.position = new Vector3(3f, -1f, 0f);
            Rigidbody2D body = rock.AddComponent<Rigidbody2D>();
            Collider2D collider = rock.AddComponent<CircleCollider2D>();

            // The rock has only a circle collider and loses just a twentieth, -2 becoming -1.9;
            // once kinematic it keeps -2.
            Wade(water, collider, new Vector2(0f, -2f));
            Assert.Equal(-1.9f, body.velocity.y, 3);
            body.isKinematic = true;
            Wade(water, collider, new Vector2(0f, -2f));
            Assert.Equal(-2f, body.velocity.y);
        }
        #endregion

        [Fact]
        public void APondWithNoSplashPrefabsSoundsItsSplashAsABodyLeapsOut()
        {
            VehicleController vehicle = VehicleTests.Scene(new Vector2(3f, -2f), new Vector2(-20f, 0f), new Vector2(0f, 0f), new Vector2(3f, -2f), new Vector2(6f, 0f), new Vector2(20f, 0f));
            Water water = RoadsidePrefabs.Pond(vehicle.Scene.transform, new Vector2(3f, 0f));
            // With no splash prefabs, leaping out still plays Splash and throws nothing on the
            // engine loop.
            Art.Set(water, "m_splashPrefabs", new GameObject[0]);
            EngineLoop.Run(0.5f);

            Wade(water, Body(vehicle), new Vector2(0f, 5f));
            EngineLoop.Run(0.5f);
            Assert.Equal(new[] { "Splash" }, m_Sounds);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
