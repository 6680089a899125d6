/*
 * Controls the pit stop scene. It activates the vehicle that matches the story, and once the scene
 * has transitioned in, it loads a list of resources one after another and then loads the auto-exit
 * scene. NavigateToAutoExitScene restarts that same coroutine, keyed by one name, so the loads run
 * again and end in a navigation with fade transitions instead of a plain load.
 */
namespace RoadTrip.PitStop {
    using RoadTrip.Core;
    using SolsaRel.Scenes;
    using SagoNavigation;
    using System;
    using System.Collections;
    using UnityEngine;

    public class PitStopSceneController : Core.SceneController {
        [SerializeField] protected float m_autoExitTime;
        [SerializeField] protected SceneReference m_AutoExitScene;
        [SerializeField] protected SolsaRel.Resources.ResourceReference[] m_HackPreloadResources;

        [NonSerialized] protected VehicleMultiplexer m_VehicleMultiplexer;

        public float AutoExitTime { get { return m_autoExitTime; } }
        public SceneReference AutoExitScene { get { return m_AutoExitScene; } }
        /// <summary>
        /// This is null when the multiplexer's vehicle is not a Driving.VehicleController.
        /// </summary>
        public Driving.VehicleController Vehicle { get { return this.VehicleMultiplexer.Vehicle as Driving.VehicleController; } }
        public VehicleMultiplexer VehicleMultiplexer {
            get { if (m_VehicleMultiplexer == null) { m_VehicleMultiplexer = GetComponentInChildren<VehicleMultiplexer>(); } return m_VehicleMultiplexer; }
        }
        // Handlers
        public override void OnVehicleDidChange(IStory story) {
            this.VehicleMultiplexer.Activate(story.Vehicle);
        }
        public override void OnSceneDidTransitionIn(SagoNavigation.SceneController sceneController, SceneTransition transition) {
            base.OnSceneDidTransitionIn(sceneController, transition);
            // The name key lets NavigateToAutoExitScene stop this run before starting its own.
            CoroutineHelper.StartCoroutine(CoPreloadHack, PreloadHackAsync());
        }

        public void NavigateToAutoExitScene()
        {
            CoroutineHelper.StopCoroutine(CoPreloadHack);
            CoroutineHelper.StartCoroutine(CoPreloadHack, PreloadHackAsync(true));
        }

        #region Preload

        #region Preload Local Properties
        private TalveLio.CoroutineHelper CoroutineHelper {
            get {
                // The helper is created on first use and bound to this component.
                m_CoroutineHelper = m_CoroutineHelper ?? new TalveLio.CoroutineHelper(this);
                return m_CoroutineHelper;
            }
        }
        private TalveLio.CoroutineHelper m_CoroutineHelper;
        #endregion
        private const string CoPreloadHack = "PreloadHack";
        private IEnumerator PreloadHackAsync(bool navigate = false) {
            // PITSTOP HACK - PRELOAD
            foreach (var resource in m_HackPreloadResources) {
                var req = SolsaRel.Resources.ResourceReferenceLoader.LoadAsync<UnityEngine.Object>(resource);
                // Yielding each request waits for that load to finish before the next one starts,
                // so the scene change below happens only after every resource has loaded.
                yield return req;
            }

            if(navigate)
            {
                // Only the call from NavigateToAutoExitScene takes this path, with fade
                // transitions both out and in.
                SceneNavigator.Instance.NavigateToScene(AutoExitScene, FadeTransition.Create(), FadeTransition.Create(), null, true, true);
            }
            else
            {
                SceneNavigator.Instance.LoadScene(AutoExitScene);
            }
        }
        #endregion
    }
}
