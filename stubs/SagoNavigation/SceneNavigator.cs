// Replacement for the SagoNavigation library: moves from the current scene to another one, running the
// out transition, loading the scene by its reference's Guid (or using one that LoadScene preloaded),
// then running the in transition, and telling the scene controllers and the transitions of each step.
using System.Collections;
using System.Collections.Generic;
using SolsaRel.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SagoNavigation
{
    public class SceneNavigator : MonoBehaviour
    {
        private static SceneNavigator s_Instance;

        private readonly Dictionary<string, AsyncOperation> m_Preloads = new Dictionary<string, AsyncOperation>();

        public static SceneNavigator Instance
        {
            get
            {
                if (!s_Instance)
                {
                    s_Instance = new GameObject("SceneNavigator").AddComponent<SceneNavigator>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }
                return s_Instance;
            }
        }

        public bool IsNavigating { get; private set; }

        /// <summary>Starts loading a scene without showing it; the next NavigateToScene to it uses that load.</summary>
        public void LoadScene(SceneReference scene)
        {
            if (!m_Preloads.ContainsKey(scene.Guid))
            {
                AsyncOperation operation = SceneManager.LoadSceneAsync(scene.Guid);
                operation.allowSceneActivation = false;
                m_Preloads[scene.Guid] = operation;
            }
        }

        /// <summary>Whether LoadScene has started loading the scene and no navigation has used it yet.</summary>
        public bool IsPreloaded(SceneReference scene) { return m_Preloads.ContainsKey(scene.Guid); }

        public void NavigateToScene(SceneReference scene, SceneTransition transitionOut, SceneTransition transitionIn,
            LoadingIndicator loadingIndicator = null, bool destroyTransitionOut = true, bool destroyTransitionIn = true)
        {
            if (IsNavigating) return;
            IsNavigating = true;
            StartCoroutine(Navigate(scene, transitionOut, transitionIn, loadingIndicator, destroyTransitionOut, destroyTransitionIn));
        }

        private IEnumerator Navigate(SceneReference scene, SceneTransition transitionOut, SceneTransition transitionIn,
            LoadingIndicator loadingIndicator, bool destroyTransitionOut, bool destroyTransitionIn)
        {
            Keep(transitionOut);
            Keep(transitionIn);
            if (transitionOut) transitionOut.Direction = SceneTransition.Directions.Out;
            if (transitionIn) transitionIn.Direction = SceneTransition.Directions.In;

            SceneController from = FindObjectOfType<SceneController>();
            Notify(from, transitionOut, transitionIn, (c, t) => c.OnSceneWillTransitionOut(from, t), (s, t) => s.OnSceneWillTransitionOut(from, t));
            if (transitionOut) yield return transitionOut.Run();
            Notify(from, transitionOut, transitionIn, (c, t) => c.OnSceneDidTransitionOut(from, t), (s, t) => s.OnSceneDidTransitionOut(from, t));

            if (loadingIndicator)
            {
                Keep(loadingIndicator);
                loadingIndicator.gameObject.SetActive(true);
            }
            AsyncOperation operation;
            if (m_Preloads.TryGetValue(scene.Guid, out operation)) m_Preloads.Remove(scene.Guid);
            else operation = SceneManager.LoadSceneAsync(scene.Guid);
            operation.allowSceneActivation = true;
            yield return operation;
            if (loadingIndicator) Destroy(loadingIndicator.gameObject);

            SceneController to = FindObjectOfType<SceneController>();
            Notify(to, transitionIn, transitionOut, (c, t) => c.OnSceneWillTransitionIn(to, t), (s, t) => s.OnSceneWillTransitionIn(to, t));
            if (transitionIn) yield return transitionIn.Run();
            Notify(to, transitionIn, transitionOut, (c, t) => c.OnSceneDidTransitionIn(to, t), (s, t) => s.OnSceneDidTransitionIn(to, t));

            if (transitionOut && destroyTransitionOut) Destroy(transitionOut.gameObject);
            if (transitionIn && destroyTransitionIn) Destroy(transitionIn.gameObject);
            IsNavigating = false;
        }

        private static void Keep(Component component)
        {
            if (!component) return;
            component.transform.SetParent(null);
            DontDestroyOnLoad(component.gameObject);
        }

        /// <summary>Tells the scene's controller and both transitions of one step, with the transition that runs it.</summary>
        private static void Notify(SceneController controller, SceneTransition running, SceneTransition other,
            System.Action<SceneController, SceneTransition> toController, System.Action<SceneTransition, SceneTransition> toTransition)
        {
            if (controller) toController(controller, running);
            if (running) toTransition(running, running);
            if (other) toTransition(other, running);
        }
    }
}
