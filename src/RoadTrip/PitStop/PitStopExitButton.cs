/*
 * A touch button that appears on start and, when a touch that began on it is released inside its
 * area, plays a tap sound, bounces and navigates away after a short delay. Navigation either goes
 * straight to the configured scene with fade transitions or is left to the parent pit stop scene
 * controller. Only one touch is tracked at a time, and it is cleared on release or cancel.
 */
namespace RoadTrip.PitStop {
    using RoadTrip.Garage;
    using TalsaVio;
    using JalteTra;
    using SolsaRel.Scenes;
    using MelvoRo;
    using SagoNavigation;
    using PelneTra;
    using System.Collections;
    using UnityEngine;
    using Touch = PelneTra.Touch;

    public class PitStopExitButton : ContinueButton {
        [SerializeField] protected bool m_overrideControllerScene;
        [SerializeField] protected string m_nextSceneName;
        [SerializeField] protected SceneReference m_NextScene;
        

        public bool OverrideControllerScene { get { return m_overrideControllerScene; } }
        public string NextSceneName { get { return m_nextSceneName; } }
        public SceneReference NextScene { get { return m_NextScene; } }

        protected override void Start() {
            base.Start();
            Appear();
        }

        /// <summary>
        /// Returns false without starting the coroutine when no SceneNavigator instance exists, so
        /// the caller leaves the button enabled.
        /// </summary>
        public bool Navigate() {
            if (SceneNavigator.Instance != null) {
                StartCoroutine(NavigateAsync()
                    );
                return true;
            }
            return false;
        }

        private IEnumerator NavigateAsync() {
            // Navigation begins 0.1 seconds after the tap, once the sound and bounce have already
            // been triggered.
            yield return new WaitForSeconds(0.1f);

            if(OverrideControllerScene)
            {
                SceneNavigator.Instance.NavigateToScene(NextScene, FadeTransition.Create(), FadeTransition.Create(), null, true, true);
            }
            else
            {
                // When the override is off, the parent PitStopSceneController picks the exit
                // scene.
                PitStopSceneController sceneController = GetComponentInParent<PitStopSceneController>();
                sceneController.NavigateToAutoExitScene();
            }

           
        }

        // Handlers
        protected override void OnTouchDown(TouchArea touchArea, Touch touch) {
            // Only the first touch down is captured; other touches are ignored until it ends.
            if (Touch == null) {
                Touch = touch;
            }
        }
        protected override void OnTouchUp(TouchArea touchArea, Touch touch) {
            if (touch == Touch) {
                // A release outside the area does nothing, but the tracked touch is still cleared
                // below.
                if (TouchArea.HitTest(touch.Position)) {
                    AudioSet.Play("Tap"); // Play first (sound trim/delay)

                    Bounce.Trigger();

                    if (Navigate()) {
                        // Disabling the area after navigation starts stops further taps from
                        // starting a second navigation.
                        TouchArea.enabled = false;                       
                    }

                }
                Touch = null;
            }
        }
        protected override void OnTouchCancelled(TouchArea touchArea, Touch touch) {
            if (touch == Touch) {
                Touch = null;
            }
        }
    }
}
