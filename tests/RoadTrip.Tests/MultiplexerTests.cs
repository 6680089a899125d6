/*
 * Checks that the character, location and vehicle multiplexers keep active only the child whose
 * selector or vehicle type matches the value asked for. Children are built by a helper that can
 * write a private selector field by name, and Shown reads each child's activeSelf in transform
 * order.
 */
using RoadTrip.Core;
using RoadTrip.PitStop.Fuel;
using UnityEngine;
using Xunit;
using static RoadTrip.Example.Art;

namespace RoadTrip.Tests
{
    public class MultiplexerTests : EngineTest
    {
        /// <summary>
        /// A bare IVehicle whose type the test sets; its fuel type is fixed to gas.
        /// </summary>
        private class TestVehicle : MonoBehaviour, IVehicle
        {
            public VehicleType Type { get; set; }
            public FuelType FuelType { get { return FuelType.Gas; } }
        }

        /// <summary>
        /// Creates a named child under the parent and adds T to it. When field is not null, value
        /// is written into that field through Set.
        /// </summary>
        private static T Child<T>(Component parent, string name, string field, object value) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            T child = go.AddComponent<T>();
            if (field != null) Set(child, field, value);
            return child;
        }

        [Fact]
        public void EachMultiplexerShowsTheChildThatMatchesTheStory()
        {
            // Story values are set before the multiplexers are made, so the character and location
            // ones pick Cat and Japan by themselves. The vehicle one is told through Activate.
            StoryManager.Instance.Character = CharacterType.Cat;
            StoryManager.Instance.Location = LocationType.Japan;
            StoryManager.Instance.Vehicle = VehicleType.Truck;

            CharacterMultiplexer characters = Make<CharacterMultiplexer>("Characters", m =>
            {
                Child<CharacterTypeSelector>(m, "Bear", "m_characterType", CharacterType.Bear);
                Child<CharacterTypeSelector>(m, "Cat", "m_characterType", CharacterType.Cat);
            });
            LocationMultiplexer locations = Make<LocationMultiplexer>("Locations", m =>
            {
                Child<LocationTypeSelector>(m, "Egypt", "m_locationType", LocationType.Egypt);
                Child<LocationTypeSelector>(m, "Japan", "m_locationType", LocationType.Japan);
            });
            VehicleMultiplexer vehicles = Make<VehicleMultiplexer>("Vehicles", m =>
            {
                Child<TestVehicle>(m, "Car", null, null).Type = VehicleType.Car;
                Child<TestVehicle>(m, "Truck", null, null).Type = VehicleType.Truck;
            });
            vehicles.Activate(StoryManager.Instance.Vehicle);

            Assert.Equal(new[] { false, true }, Shown(characters));
            Assert.Equal(new[] { false, true }, Shown(locations));
            Assert.Equal(new[] { false, true }, Shown(vehicles));
            Assert.Equal("Truck", ((Component)vehicles.Vehicle).name);

            // Changing the story alone does not switch the child. The multiplexer picks again when
            // its object is deactivated and reactivated, and then it shows Bear.
            StoryManager.Instance.Character = CharacterType.Bear;
            characters.gameObject.SetActive(false);
            characters.gameObject.SetActive(true);
            Assert.Equal(new[] { true, false }, Shown(characters));
        }

        [Fact]
        public void AnUnknownValueShowsNothingAndIsActivatedAgainWhenAsked()
        {
            LocationMultiplexer locations = Make<LocationMultiplexer>("Locations", m => Child<LocationTypeSelector>(m, "Japan", "m_locationType", LocationType.Japan));
            Assert.Equal(new[] { false }, Shown(locations));
            // With no child active, ActiveLocation is null.
            Assert.Null(locations.ActiveLocation);

            // Once ActivateIfNeeded has activated Japan, ActivateIsNeeded for the same value
            // returns false.
            locations.ActivateIfNeeded(LocationType.Japan);
            Assert.Equal(new[] { true }, Shown(locations));
            Assert.False(locations.ActivateIsNeeded(LocationType.Japan));
        }

        /// <summary>
        /// Active flags of the direct children by child index, so new[] { false, true } means only
        /// the second child is shown.
        /// </summary>
        private static bool[] Shown(Component multiplexer)
        {
            var shown = new bool[multiplexer.transform.childCount];
            for (int i = 0; i < shown.Length; i++) shown[i] = multiplexer.transform.GetChild(i).gameObject.activeSelf;
            return shown;
        }
    }
}
