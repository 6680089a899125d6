using System.Collections.Generic;
using System.Linq;
using RoadTrip.Core;
using RoadTrip.Example;
using RoadTrip.Map;
using SagoNavigation;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class MapTests : EngineTest
    {
        private readonly List<string> m_Sounds = new List<string>();
        private int m_GaragesLoaded;

        public MapTests()
        {
            EngineLoop.RegisterScene(Program.Scenes["map"].Item1, MapScene.Build);
            EngineLoop.RegisterScene(Program.Scenes["garage"].Item1, () => { m_GaragesLoaded++; GarageScene.Build(new SolsaRel.Scenes.SceneReference { Guid = "packing" }); });
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
            UnityEngine.SceneManagement.SceneManager.LoadScene(Program.Scenes["map"].Item1);
        }

        private static Map.SceneController Map { get { return Object.FindObjectOfType<Map.SceneController>(); } }

        private static DestinationController[] Destinations { get { return Map.GetComponentsInChildren<DestinationController>(); } }

        private static void Tap(Component target)
        {
            EngineLoop.Tap(Camera.main.WorldToScreenPoint(target.transform.position));
        }

        private static string Shown<T>(Component destination) where T : Component
        {
            return string.Join(",", destination.GetComponentsInChildren<T>().Select(c => c.name));
        }

        [Fact]
        public void ANewTripShowsThreeHostsAndDestinationsThenJinjaAndTheHostsComeInOneAfterAnother()
        {
            var log = new List<string>();
            var states = new Dictionary<object, string>();
            void Record(object key, string value, string line)
            {
                if (states.TryGetValue(key, out string last) && last == value) return;
                states[key] = value;
                log.Add(line);
            }

            Terrain.TripBuilder.SaveTrip(new Vector2(40f, 0f));
            EngineLoop.Step();
            Assert.False(Terrain.TripBuilder.HasSavedTrip);
            DestinationController[] destinations = Destinations;
            Assert.Equal(3, destinations.Length);
            Assert.Equal(3, destinations.Select(d => d.CharacterType).Where(c => c != CharacterType.Unknown).Distinct().Count());
            Assert.Equal(3, destinations.Select(d => d.LocationType).Where(l => l != LocationType.NONE).Distinct().Count());
            foreach (DestinationController destination in destinations)
            {
                Assert.Equal(destination.CharacterType.ToString(), Shown<HostController>(destination));
                Assert.Equal(destination.LocationType.ToString(), Shown<Location>(destination));
            }

            while (Map.State != SceneState.Ready && Time.time < 10f)
            {
                Record(Map, Map.State.ToString(), "map " + Map.State);
                Record(Map.Jinja, Map.Jinja.State.ToString(), "jinja " + Map.Jinja.State);
                foreach (HostController host in Map.GetComponentsInChildren<HostController>())
                {
                    Record(host, host.State.ToString(), host.name + " " + host.State);
                }
                EngineLoop.Step();
            }

            string[] hosts = destinations.Select(d => d.CharacterType.ToString()).ToArray();
            Assert.Equal(new[]
            {
                "map Appear", "jinja Out", hosts[0] + " Hidden", hosts[1] + " Hidden", hosts[2] + " Hidden",
                "jinja In", "jinja Idle", hosts[0] + " Appear", hosts[1] + " Appear", hosts[2] + " Appear",
            }, log.Where(line => !line.EndsWith(" Idle") || line.StartsWith("jinja")));
            Assert.Equal(SceneState.Ready, Map.State);
        }

        [Fact]
        public void HostsIdleAfterAppearingAndTheMapArtRestartsWhenTheScrollReachesFrameSeven()
        {
            Animation art = Map.GetComponentInChildren<MapController>().GetComponent<Animation>();
            MelvoRo.MeshAnimator scroll = Map.GetComponentInChildren<ScrollController>().GetComponent<MelvoRo.MeshAnimator>();
            EngineLoop.RunUntil(() => scroll.CurrentIndex == 6);
            Assert.False(art.isPlaying);
            EngineLoop.RunUntil(() => scroll.CurrentIndex == 7);
            Assert.True(art.isPlaying);

            EngineLoop.RunUntil(() => Map.State == SceneState.Ready);
            EngineLoop.Run(1f);
            Assert.All(Map.GetComponentsInChildren<HostController>(), host => Assert.Equal(HostState.Idle, host.State));
        }

        [Fact]
        public void TappingADestinationChoosesItsHostAndLocationAndGoesOnToTheNextSceneOnce()
        {
            EngineLoop.RunUntil(() => Map.State == SceneState.Ready);
            DestinationController chosen = Destinations[1], other = Destinations[0];
            Audio.SceneAudio music = Map.GetComponentInChildren<Audio.SceneAudio>();
            m_Sounds.Clear();

            Tap(chosen);
            Assert.Equal(new[] { "Selected" }, m_Sounds);
            Assert.True(chosen.GetComponent<TalsaVio.BounceScaleBehaviour>().enabled);
            Assert.Equal(HostState.Selected, chosen.GetComponentInChildren<HostController>().State);
            Assert.Equal(chosen.CharacterType, StoryManager.Instance.Character);
            Assert.Equal(chosen.LocationType, StoryManager.Instance.Location);
            Assert.Equal(SceneState.Complete, Map.State);
            Assert.Equal(Jinja.JinjaState.Happy, Map.Jinja.State);

            Tap(other);
            Assert.Equal(chosen.CharacterType, StoryManager.Instance.Character);
            Assert.Equal(new[] { "Selected" }, m_Sounds);

            Assert.True(EngineLoop.RunUntil(() => Map.Jinja.State == Jinja.JinjaState.Out, 5f));
            Assert.True(EngineLoop.RunUntil(() => SceneNavigator.Instance.IsNavigating, 1f));
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            Assert.Equal(1, m_GaragesLoaded);
            Assert.False(music.AudioPlayer);
        }
    }
}
