/*
 * Drives SceneNavigator between two scenes registered with the engine loop. Every SceneController
 * transition callback is written to a log, so the order of the out and in steps can be asserted.
 * The log also records the touch state during those steps and lets the clean-up afterward be
 * checked. A build count per scene shows whether a scene was built again.
 */
using System.Collections.Generic;
using PelneTra;
using SagoNavigation;
using SolsaRel.Scenes;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class NavigationTests : EngineTest
    {
        private readonly List<string> m_Log = new List<string>();
        private readonly Dictionary<string, int> m_Builds = new Dictionary<string, int> { { "a", 0 }, { "b", 0 } };

        public NavigationTests()
        {
            // Each lambda captures its own name, since a foreach variable is a fresh variable per
            // iteration. Each build bumps that scene's count and makes a controller whose
            // callbacks write to m_Log.
            foreach (string name in new[] { "a", "b" })
            {
                EngineLoop.RegisterScene(name, () =>
                {
                    m_Builds[name]++;
                    var scene = new GameObject(name).AddComponent<Core.SceneController>();
                    scene.SceneWillTransitionOut = (c, t) => m_Log.Add(name + " will out, touch " + TouchDispatcher.Instance.enabled);
                    scene.SceneDidTransitionOut = (c, t) => m_Log.Add(name + " did out, " + (t as FadeTransition).Direction);
                    scene.SceneWillTransitionIn = (c, t) => m_Log.Add(name + " will in, " + (t as FadeTransition).Direction);
                    scene.SceneDidTransitionIn = (c, t) => m_Log.Add(name + " did in");
                });
            }
        }

        private static void Navigate(string guid)
        {
            // Fade transitions out and in plus a loading spinner; the first test expects all of
            // them gone once navigation ends.
            SceneNavigator.Instance.NavigateToScene(new SceneReference { Guid = guid }, FadeTransition.Create(), FadeTransition.Create(), LoadingSpinner.Create(), true, true);
        }

        [Fact]
        public void NavigatingReplacesTheSceneAndCallsEachStepInOrder()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("a");
            Core.SceneController a = Object.FindObjectOfType<Core.SceneController>();

            Navigate("b");
            EngineLoop.Run(0.25f);
            // A quarter second in, only the outgoing scene has been told, and touch input is
            // already off.
            Assert.Equal(new[] { "a will out, touch False" }, m_Log);
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));

            Assert.Equal(new[] { "a will out, touch False", "a did out, Out", "b will in, In", "b did in" }, m_Log);
            // Unity's bool conversion of a destroyed object is false, so this checks that scene a
            // is gone.
            Assert.False(a);
            Assert.Equal("b", Object.FindObjectOfType<Core.SceneController>().name);
            Assert.True(TouchDispatcher.Instance.enabled);
            Assert.Null(Object.FindObjectOfType<FadeTransition>());
            Assert.Null(Object.FindObjectOfType<LoadingIndicator>());
        }

        [Fact]
        public void APreloadedSceneIsUsedAndNotLoadedAgain()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("a");
            // LoadScene alone does not build b within a second, and navigating to it afterward
            // builds it exactly once.
            SceneNavigator.Instance.LoadScene(new SceneReference { Guid = "b" });
            EngineLoop.Run(1f);
            Assert.Equal(0, m_Builds["b"]);

            Navigate("b");
            Assert.True(EngineLoop.RunUntil(() => !SceneNavigator.Instance.IsNavigating, 5f));
            Assert.Equal(1, m_Builds["b"]);
            Assert.Contains("b did in", m_Log);
        }
    }
}
