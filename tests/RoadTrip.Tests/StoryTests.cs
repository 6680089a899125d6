/*
 * Checks the story singleton that holds character, location and vehicle. Each change raises a will
 * event carrying the old value, then a did event carrying the new one, and setting an equal value
 * raises nothing. A scene helper fills only the values still at their defaults. The instance
 * survives scene loads until it is destroyed, after which Instance makes a fresh one.
 */
using System.Collections.Generic;
using RoadTrip.Core;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class StoryTests : EngineTest
    {
        [Fact]
        public void SettingAValueRaisesWillAndDidOnceAndNothingWhenUnchanged()
        {
            StoryManager story = StoryManager.Instance;
            var events = new List<string>();
            story.OnCharacterWillChange += s => events.Add("character will " + s.Character);
            story.OnCharacterDidChange += s => events.Add("character did " + s.Character);
            story.OnLocationWillChange += s => events.Add("location will " + s.Location);
            story.OnLocationDidChange += s => events.Add("location did " + s.Location);
            story.OnVehicleWillChange += s => events.Add("vehicle will " + s.Vehicle);
            story.OnVehicleDidChange += s => events.Add("vehicle did " + s.Vehicle);

            story.Character = CharacterType.Cat;
            story.Location = LocationType.Japan;
            story.Vehicle = VehicleType.Truck;
            // Setting the same three values again must raise nothing, so the list ends with the
            // six events of the first round.
            story.Character = CharacterType.Cat;
            story.Location = LocationType.Japan;
            story.Vehicle = VehicleType.Truck;

            Assert.Equal(new[]
            {
                "character will Unknown", "character did Cat",
                "location will NONE", "location did Japan",
                "vehicle will None", "vehicle did Truck",
            }, events);
        }

        [Fact]
        public void StoryHelperFillsOnlyTheValuesStillUnknown()
        {
            StoryManager.Instance.Location = LocationType.Egypt;

            // Location is already Egypt, so the helper's Japan is ignored, while its Dog and Bike
            // replace the defaults.
            Make<StoryHelper>("Story", helper =>
            {
                helper.Character = CharacterType.Dog;
                helper.Location = LocationType.Japan;
                helper.Vehicle = VehicleType.Bike;
            });

            Assert.Equal(CharacterType.Dog, StoryManager.Instance.Character);
            Assert.Equal(LocationType.Egypt, StoryManager.Instance.Location);
            Assert.Equal(VehicleType.Bike, StoryManager.Instance.Vehicle);
        }

        [Fact]
        public void TheStoryLivesAcrossScenesUntilDestroyed()
        {
            EngineLoop.RegisterScene("next", () => new GameObject("Next"));
            StoryManager story = StoryManager.Instance;
            story.Vehicle = VehicleType.Car;

            // Loading another scene leaves the same instance alive and still returned by Instance.
            UnityEngine.SceneManagement.SceneManager.LoadScene("next");
            Assert.True(story);
            Assert.Same(story, StoryManager.Instance);

            StoryManager.Destroy();
            // The manager is gone only after a step; from then on no manager is in the scene until
            // Instance makes a new one, with Vehicle back at None.
            EngineLoop.Step();
            Assert.False(story);
            Assert.Null(Object.FindObjectOfType<StoryManager>());
            Assert.Equal(VehicleType.None, StoryManager.Instance.Vehicle);
        }
    }
}
