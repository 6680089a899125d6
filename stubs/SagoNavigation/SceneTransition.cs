// Replacement for the SagoNavigation library: a transition that runs between two scenes.
using System.Collections;
using UnityEngine;

namespace SagoNavigation
{
    public class SceneTransition : MonoBehaviour
    {
        public enum Directions
        {
            In,
            Out
        }

        /// <summary>Whether the transition is leaving a scene (Out) or entering one (In); set by the navigator.</summary>
        public Directions Direction { get; set; }

        public virtual IEnumerator Run()
        {
            yield break;
        }

        public virtual void OnSceneWillTransitionOut(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneWillTransitionIn(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition) { }
    }
}
