// Replacement for the SagoNavigation library: the base of a scene's root controller, told of each transition.
using UnityEngine;

namespace SagoNavigation
{
    public class SceneController : MonoBehaviour
    {
        [SerializeField]
        protected GameObject m_Content;

        private Transform m_Transform;

        public Transform Transform
        {
            get
            {
                m_Transform = m_Transform ? m_Transform : transform;
                return m_Transform;
            }
        }

        /// <summary>The object that holds what the scene shows; the root itself when none is set.</summary>
        public GameObject Content
        {
            get { return m_Content ? m_Content : gameObject; }
        }

        public virtual void OnSceneWillTransitionOut(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneWillTransitionIn(SceneController sceneController, SceneTransition transition) { }

        public virtual void OnSceneDidTransitionIn(SceneController sceneController, SceneTransition transition) { }
    }
}
