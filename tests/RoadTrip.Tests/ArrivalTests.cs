/*
 * Checks how the driving scene arrives at its destination. Build sets the story's host and place
 * and builds the scene, and DriveIn seats Jinja and the suitcase and holds the gas. Each test then
 * advances EngineLoop in timed runs or until a condition holds, and asserts on DrivingState,
 * animator names, sound clip names and navigation. The scene, vehicle, destination, host and photo
 * are looked up again on every access, so they follow whatever the scene currently holds. The
 * constructor runs fresh for each test: it clears the saved trip, records started sounds and
 * registers a map scene for the final navigation.
 */
using System.Collections.Generic;
using RoadTrip.Core;
using RoadTrip.Destination;
using RoadTrip.Driving;
using RoadTrip.Example;
using RoadTrip.Terrain;
using SagoNavigation;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class ArrivalTests : EngineTest
    {
        /// <summary>
        /// Clip names of every sound started since this test's constructor ran. Tests check
        /// membership, not order.
        /// </summary>
        private readonly List<string> m_Sounds = new List<string>();

        public ArrivalTests()
        {
            // xUnit builds a new instance for each test, so this runs before every scene build.
            TripBuilder.ClearSavedTrip();
            // The handler reads source.clip.name, so every started source must have a clip.
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
            // The map scene is made by this factory as a GameObject named "Map" with a
            // SceneController. The first test's last assertion looks for that name once navigation
            // has finished.
            EngineLoop.RegisterScene(Program.Scenes["map"].Item1, () => new GameObject("Map").AddComponent<Core.SceneController>());
        }

        /// <summary>The driving scene, with the destination at the end of its road, for a host waiting in a place.</summary>
        private static void Build(CharacterType host, LocationType place)
        {
            // Character and Location are set before DrivingScene.Build. The host-prefab test
            // checks that the built destination shows exactly these.
            StoryManager.Instance.Character = host;
            StoryManager.Instance.Location = place;
            DrivingScene.Build();
        }

        /// <summary>
        /// Looked up on every call, so it gives null once the scene has been navigated away from.
        /// The Vehicle and Host properties reach through it.
        /// </summary>
        private static DrivingController Scene { get { return Object.FindObjectOfType<DrivingController>(); } }

        private static VehicleController Vehicle { get { return Scene.Vehicle; } }

        private static DestinationController Destination { get { return Object.FindObjectOfType<DestinationController>(); } }

        private static ArrivalCharacter Host { get { return Destination.CharactersLocation.GetComponentInChildren<ArrivalCharacter>(); } }

        /// <summary>
        /// "(Clone)" is Unity's suffix for an instantiated prefab. The photo is a child of the main
        /// camera.
        /// </summary>
        private static Transform Photo { get { return Camera.main.transform.Find("Photo(Clone)"); } }

        /// <summary>Jinja and the suitcase take their seats, and the gas is held until the vehicle is in the destination.</summary>
        private static void DriveIn()
        {
            EngineLoop.Run(1f);
            // Jinja and the suitcase are connected directly instead of being tapped in, which
            // skips the boarding animations.
            Scene.Driver.ConnectToVehicle(Vehicle);
            Scene.Suitcase.ConnectToVehicle(Vehicle);
            EngineLoop.Run(1.5f);
            // Touch id 1 at 90% of the screen width and 40 px up is the gas. The driver tests use
            // 0.9 for gas and 0.1 for the brake.
            EngineLoop.SetTouch(1, new Vector2(0.9f * Screen.width, 40f), UnityEngine.TouchPhase.Began);
            // The gas stays held for up to 20 s, until the scene starts stopping at the
            // destination.
            Assert.True(EngineLoop.RunUntil(() => Scene.State == DrivingState.StoppingAtDestination, 20f));
            EngineLoop.SetTouch(1, new Vector2(0.9f * Screen.width, 40f), UnityEngine.TouchPhase.Ended);
            // The extra frame lets the Ended phase be seen before the test goes on.
            EngineLoop.Step();
        }

        [Fact]
        public void TheVehicleParksAtTheDestinationJinjaGetsOutAndGreetsTheHostBowsAndThePhotoIsTakenBeforeTheMap()
        {
            Build(CharacterType.Cat, LocationType.Japan);
            DriveIn();
            Assert.Contains("Destination Music", m_Sounds);
            // On arrival the motor stops taking touches, so the gas no longer drives.
            Assert.False(Vehicle.Motor.TouchEnabled);
            Assert.True(EngineLoop.RunUntil(() => Scene.State == DrivingState.StoppedAtDestination, 5f));
            // The vehicle parks 0.55 to 0.95 left of the destination, a range centred on 0.75. The
            // re-entry test places the vehicle at that same offset.
            Assert.InRange(Vehicle.transform.position.x, Destination.transform.position.x - 0.95f, Destination.transform.position.x - 0.55f);

            Assert.True(EngineLoop.RunUntil(() => Scene.State == DrivingState.GettingOut, 1f));
            Assert.Contains("Horn", m_Sounds);
            Assert.Equal(DriverState.ArrivalExitVehicle, Scene.Driver.State);
            Assert.Null(Scene.Driver.Vehicle);
            Assert.True(EngineLoop.RunUntil(() => Scene.State == DrivingState.MeetingFriend, 7f));
            Assert.Equal("ArrivalBow", Scene.Driver.Mux.Animator.name);
            Assert.Contains("Drop Ground", m_Sounds);
            Assert.Equal("Bow", Host.AnimationMux.Animator.name);

            // Records each PhotoFlash state once, when it first differs from the last recorded
            // one. The loop stops once something has been recorded and the flash object has been
            // destroyed, which a Unity object's bool test reports as false.
            var flash = new List<DradeFen.PhotoFlashState>();
            Assert.True(EngineLoop.RunUntil(() => Scene.State == DrivingState.Postcard, 3.1f));
            Assert.Contains("Take Photo", m_Sounds);
            EngineLoop.RunUntil(() =>
            {
                PhotoFlash shown = Object.FindObjectOfType<PhotoFlash>();
                if (shown && (flash.Count == 0 || flash[flash.Count - 1] != shown.State)) flash.Add(shown.State);
                return flash.Count > 0 && !shown;
            }, 2f);
            // Only the last three states are compared. GetRange throws if fewer than three were
            // recorded.
            Assert.Equal(new[] { DradeFen.PhotoFlashState.Black, DradeFen.PhotoFlashState.White, DradeFen.PhotoFlashState.Fade }, flash.GetRange(flash.Count - 3, 3));
            Assert.Contains("Camera Click", m_Sounds);
            // The photo slides up until its local y is within 0.001 of zero.
            Assert.True(EngineLoop.RunUntil(() => Photo.localPosition.y > -0.001f, 3f));

            // Navigation to the map starts between 2.9 and 3.2 s after the photo has settled. Half
            // a second later the photo has dropped below y = -1.
            EngineLoop.Run(2.9f);
            Assert.False(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.3f);
            Assert.True(SceneNavigator.Instance.IsNavigating);
            EngineLoop.Run(0.5f);
            Assert.True(Photo.localPosition.y < -1f);
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
            Assert.Null(Scene);
            Assert.Equal("Map", Object.FindObjectOfType<Core.SceneController>().name);
        }

        [Fact]
        public void TheHostsPrefabShowsOnlyTheStorysHostAndPlaceAndTheHostIdlesUntilItGreetsExcitedlyAndLoops()
        {
            // A dog host greets with an excited loop, while the cat host in the next test bows.
            Build(CharacterType.Dog, LocationType.Egypt);
            EngineLoop.Run(3f);
            ArrivalCharacter host = Host;
            Assert.Equal(CharacterType.Dog, host.CharacterType);
            // Only the story's host is found under the destination.
            Assert.Single(Destination.GetComponentsInChildren<ArrivalCharacter>());
            LocationMultiplexer places = Destination.GetComponentInChildren<LocationMultiplexer>();
            Assert.Equal(LocationType.Egypt, places.ActiveLocation.LocationType);
            Assert.Single(places.GetComponentsInChildren<PitStop.Fuel.LocationTypeSelector>());
            Assert.Equal("Idle", host.AnimationMux.Animator.name);
            Assert.True(host.AnimationMux.Animator.IsPlaying);

            // Greet switches the animation at once, with no frame stepped: first the ExcitedLoopIn
            // intro, then ExcitedLoop, which keeps playing a second later.
            host.Greet();
            Assert.Equal("ExcitedLoopIn", host.AnimationMux.Animator.name);
            Assert.True(EngineLoop.RunUntil(() => host.AnimationMux.Animator.name == "ExcitedLoop", 1f));
            EngineLoop.Run(1f);
            Assert.Equal("ExcitedLoop", host.AnimationMux.Animator.name);
            Assert.True(host.AnimationMux.Animator.IsPlaying);
        }

        [Fact]
        public void AHostThatBowsGoesBackToIdlingOnceTheBowEnds_AndCanGreetAgain()
        {
            Build(CharacterType.Cat, LocationType.Japan);
            EngineLoop.Run(3f);
            ArrivalCharacter host = Host;

            host.Greet();
            // When the bow finishes, the host returns to Idle within a second. A second Greet then
            // bows again.
            Assert.Equal("Bow", host.AnimationMux.Animator.name);
            Assert.True(EngineLoop.RunUntil(() => host.AnimationMux.Animator.name == "Idle", 1f));
            Assert.True(host.AnimationMux.Animator.IsPlaying);
            host.Greet();
            Assert.Equal("Bow", host.AnimationMux.Animator.name);
        }

        [Fact]
        public void AVehicleInTheDestinationInItsFirstSecondIsLetBeUntilItHasLeftAndComeBack()
        {
            Build(CharacterType.Bird, LocationType.France);
            // 0.75 left of the destination is the middle of the range where the vehicle parks on
            // arrival.
            Vector3 parked = Destination.transform.position + Vector3.left * 0.75f;
            Vehicle.SetPosition(parked);
            // The vehicle is in the destination from the scene's first second, yet after 2 s the
            // scene is still GettingIn and no destination music has started.
            EngineLoop.Run(2f);
            Assert.Equal(DrivingState.GettingIn, Scene.State);
            Assert.DoesNotContain("Destination Music", m_Sounds);

            // Moving the vehicle 10 units away and back counts as a new arrival, which is seen
            // within three frames even though no one has boarded.
            Vehicle.SetPosition(parked + Vector3.left * 10f);
            EngineLoop.Run(0.5f);
            Vehicle.SetPosition(parked);
            EngineLoop.Step(3);
            Assert.Equal(DrivingState.StoppingAtDestination, Scene.State);
        }

        [Fact]
        public void OnlyOnceThePhotoIsShownATapGoesOnAtOnce()
        {
            Build(CharacterType.Bear, LocationType.Canada);
            DriveIn();
            // These waits are not asserted. The assertions after them check the state.
            EngineLoop.RunUntil(() => Scene.State == DrivingState.MeetingFriend, 15f);
            // A tap during MeetingFriend leaves the state unchanged.
            EngineLoop.Tap(new Vector2(Screen.width, Screen.height) * 0.5f);
            Assert.Equal(DrivingState.MeetingFriend, Scene.State);

            EngineLoop.RunUntil(() => Scene.State == DrivingState.Postcard, 4f);
            Assert.True(EngineLoop.RunUntil(() => !Object.FindObjectOfType<PhotoFlash>() && Photo.localPosition.y > -0.001f, 4f));
            EngineLoop.Step();
            Assert.False(SceneNavigator.Instance.IsNavigating);
            // Once the photo is up and the flash is gone, a tap starts navigation in the same
            // frame, without the roughly 3 s wait of the first test.
            EngineLoop.Tap(new Vector2(Screen.width, Screen.height) * 0.5f);
            Assert.True(SceneNavigator.Instance.IsNavigating);
        }

        [Fact]
        public void TheFlashCoversTheViewBlackThenWhiteThenFadesOutAndGoes()
        {
            Camera camera = Prefabs.Camera(null);
            // The flash is created here on its own, without a driving scene.
            PhotoFlash flash = PhotoFlash.Create(camera, 2f);
            EngineLoop.Step();
            MeshRenderer quad = flash.GetComponentInChildren<MeshRenderer>();
            Assert.False(quad.GetComponent<MeshCollider>().enabled);
            // Unity's orthographicSize is half the view's height, so the quad spans the whole view
            // vertically.
            Assert.Equal(2f * camera.orthographicSize, quad.bounds.size.y, 3);
            Assert.Equal(DradeFen.PhotoFlashState.Black, flash.State);
            Assert.Equal(Color.black, quad.material.color);

            // Black lasts 2/24 s, then white shows. After a further 2/24 + 0.25 s the flash is
            // fading with alpha between 0.5 and 0.95, and 0.3 s after that it has been destroyed.
            EngineLoop.Run(2f / 24f);
            Assert.Equal(DradeFen.PhotoFlashState.White, flash.State);
            Assert.Equal(Color.white, quad.material.color);
            EngineLoop.Run(2f / 24f + 0.25f);
            Assert.Equal(DradeFen.PhotoFlashState.Fade, flash.State);
            Assert.InRange(quad.material.color.a, 0.5f, 0.95f);
            EngineLoop.Run(0.3f);
            Assert.False(flash);
        }

        [Fact]
        public void ParkedOnTheSlopeAtTheRoadsEndTheVehicleIsHeldStillByItsBrake()
        {
            Build(CharacterType.Bear, LocationType.Japan);
            Vehicle.SetPosition(Destination.transform.position);
            EngineLoop.Run(1f);
            // Unity's eulerAngles are in 0..360, so a tilt of -3° reads 357 and also passes this
            // check.
            Assert.True(Vehicle.transform.eulerAngles.z > 5f);
            // No one is aboard, so the motor is off and only the brake holds the vehicle on the
            // slope.
            Assert.Equal(VehicleMotorState.Off, Vehicle.Motor.State);
            float x = Vehicle.transform.position.x;
            EngineLoop.Run(2f);
            Assert.InRange(Vehicle.Rigidbody.velocity.magnitude, 0f, 0.001f);
            // The x position is compared to 4 decimal places after 2 s.
            Assert.Equal(x, Vehicle.transform.position.x, 4);
        }
    }
}
