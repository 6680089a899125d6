/*
 * Scene transition that shows nothing and only waits: Run activates its GameObject and yields for
 * Delay seconds, one by default through Create. It hides the outgoing scene's content once that
 * scene has transitioned out and shows the incoming content before it transitions in, switching
 * its own GameObject by Direction.
 */
using RoadTrip.Audio;
using SagoNavigation;
using System.Collections;
using UnityEngine;

namespace RoadTrip.Destination
{
    public class DelayTransition : SceneTransition
    {
        public float Delay { get; set; }

        #region MonoBehaviour Methods

        public static DelayTransition Create(float delay = 1.0f)
        {
            DelayTransition transition = new UnityEngine.GameObject("DelayTransition").AddComponent<DelayTransition>();
            transition.Delay = delay;
            return transition;
        }

        public override System.Collections.IEnumerator Run()
        {
            gameObject.SetActive(true);

            yield return new WaitForSeconds(Delay);
        }

        #endregion

        #region Public Properties

        private SceneController PreviousSceneController { get; set; }

        #endregion

        #region SceneTransition Methods

        public override void OnSceneDidTransitionOut(SceneController sceneController, SceneTransition transition)
        {
            // Only an in-direction transition reactivates itself here, and only an out-direction
            // one deactivates itself before the next scene comes in; a null controller leaves all
            // content untouched.
            if (Direction == Directions.In)
            {
                gameObject.SetActive(true);
            }
            if (sceneController)
            {
                sceneController.Content.SetActive(false);
            }
        }

        public override void OnSceneWillTransitionIn(SceneController sceneController, SceneTransition transition)
        {
            if (Direction == Directions.Out)
            {
                gameObject.SetActive(false);
            }
            if (sceneController)
            {
                sceneController.Content.SetActive(true);
            }
        }

        #endregion
    }
}
