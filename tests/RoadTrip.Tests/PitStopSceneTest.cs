using System;
using System.Collections.Generic;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;

namespace RoadTrip.Tests
{
    /// <summary>A pit stop scene come into through the navigator, with a road scene to go back to and the sounds heard.</summary>
    public abstract class PitStopSceneTest : EngineTest
    {
        /// <summary>
        /// The road scene every pit stop returns to. Its loads are counted.
        /// </summary>
        protected static readonly SceneReference Road = new SceneReference { Guid = "road" };
        protected readonly List<string> m_Sounds = new List<string>();
        protected int m_RoadsLoaded;

        protected PitStopSceneTest(string scene, Action<SceneReference> build)
        {
            // The builder receives Road as the scene the pit stop goes back to.
            EngineLoop.RegisterScene(scene, () => build(Road));
            EngineLoop.RegisterScene(Road.Guid, () => { m_RoadsLoaded++; new GameObject("Road").AddComponent<Core.SceneController>(); });
            EngineLoop.SoundStarted += source => m_Sounds.Add(source.clip.name);
            SceneNavigator.Instance.NavigateToScene(new SceneReference { Guid = scene }, FadeTransition.Create(), FadeTransition.Create());
            // Waiting for the navigation to end means each test starts inside the pit stop scene.
            EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating);
        }
    }
}
