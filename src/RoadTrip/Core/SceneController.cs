/*
 * Base scene controller that connects each scene to the shared story and to navigation. While
 * enabled it subscribes to the StoryManager's character, location and vehicle change events and
 * replays the current values at once, so subclasses override the three DidChange hooks to handle
 * both the initial state and later changes. On Start it ensures a FramesPerSecond component and
 * sets the frame rate and physics step. Transition callbacks call the base, switch touch input off
 * before the outgoing transition and back on after it, then raise the matching public delegate.
 */
using RoadTrip.Audio;
using TalsaVio;
using SolsaRel.Scenes;
using SagoNavigation;
using PelneTra;
using UnityEngine;

namespace RoadTrip.Core
{
    public class SceneController : SagoNavigation.SceneController
    {
        #region Delegates

        public delegate void SceneTransitionDelegate(SagoNavigation.SceneController sceneController, SceneTransition transition);

        #endregion
        #region Public Properties

        /// <summary>
        /// Looked up among children on first access and cached; if none exists the field stays null
        /// and the search repeats on every access.
        /// </summary>
        public HomeButton HomeButton
        {
            get
            {
                if (m_HomeButton == null)
                {
                    m_HomeButton = GetComponentInChildren<HomeButton>();
                }
                return m_HomeButton;
            }
        }

        public SceneTransitionDelegate SceneDidTransitionIn { get; set; }
        public SceneTransitionDelegate SceneWillTransitionIn { get; set; }
        public SceneTransitionDelegate SceneDidTransitionOut { get; set; }
        public SceneTransitionDelegate SceneWillTransitionOut { get; set; }

        /// <summary>
        /// Physics step in seconds; 0.02 gives 50 fixed updates per second.
        /// </summary>
        protected virtual float FixedDeltaTime
        {
            get
            {
                return 0.02f;
            }
        }

        /// <summary>
        /// 30 frames per second on devices DeviceUtil reports as slow, otherwise 60.
        /// </summary>
        protected virtual int TargetFrameRate
        {
            get
            {
                return DeviceUtil.IsSlowDevice ? 30 : 60;
            }
        }
        #endregion

        #region Member Variables

        [System.NonSerialized]
        protected HomeButton m_HomeButton;

        #endregion
        #region Class Methods

        /// <summary>
        /// Each active SceneAudio on this object or its children fades out and stops using its own
        /// DelayOut and FadeOutDuration.
        /// </summary>
        protected void StopSceneAudio()
        {
            SceneAudio[] audioArray = GetComponentsInChildren<SceneAudio>();
            foreach (SceneAudio audio in audioArray)
            {
                audio.StopPlayback();
            }
        }

        /// <summary>
        /// Removes the same handlers OnEnable added, so the longer-lived StoryManager stops calling
        /// into a disabled scene.
        /// </summary>
        protected virtual void OnDisable()
        {
            // Disable Story Events
            if (StoryManager.Instance)
            {
                StoryManager.Instance.OnCharacterDidChange -= OnCharacterDidChange;
                StoryManager.Instance.OnLocationDidChange -= OnLocationDidChange;
                StoryManager.Instance.OnVehicleDidChange -= OnVehicleDidChange;
            }
        }

        /// <summary>
        /// While playing, Instance creates a manager if none exists, so this check fails only
        /// outside play mode or after quit with no stored manager.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (StoryManager.Instance)
            {
                // Enable Story Events
                StoryManager.Instance.OnCharacterDidChange += OnCharacterDidChange;
                StoryManager.Instance.OnLocationDidChange += OnLocationDidChange;
                StoryManager.Instance.OnVehicleDidChange += OnVehicleDidChange;

                // Trigger story events to fire for all current values.
                OnCharacterDidChange(StoryManager.Instance);
                OnLocationDidChange(StoryManager.Instance);
                OnVehicleDidChange(StoryManager.Instance);
            }
        }

        protected virtual void Start()
        {
            InitFramesPerSecond();
            InitSettings();
        }

        protected virtual void InitFramesPerSecond()
        {
            // Adds the component only when missing, so a FramesPerSecond already on the object is
            // not duplicated.
            if (!GetComponent<FramesPerSecond>())
            {
                gameObject.AddComponent<FramesPerSecond>();
            }
        }

        protected virtual void InitSettings()
        {
            Application.targetFrameRate = TargetFrameRate;
            Time.fixedDeltaTime = FixedDeltaTime;
        }

        /// <summary>
        /// Goes to the scene with this fixed asset GUID, fading out and in with a loading spinner,
        /// and passes two true flags to the navigator.
        /// </summary>
        protected void NavigateToMap()
        {
            SceneReference scene = new SceneReference();
            scene.Guid = "c0abe5ee54ef49c2b090d2e86c127e7a";

            SceneNavigator.Instance.NavigateToScene(scene,
                FadeTransition.Create(),
                FadeTransition.Create(),
                LoadingSpinner.Create(),
                true,
                true);
        }

        /// <summary>
        /// Empty hooks fired by StoryManager events and once from OnEnable; subclasses override
        /// them.
        /// </summary>
        public virtual void OnCharacterDidChange(IStory story)
        {
        }

        public virtual void OnLocationDidChange(IStory story)
        {
        }

        public virtual void OnVehicleDidChange(IStory story)
        {
        }

        #endregion
        #region SceneController Methods

        public override void OnSceneDidTransitionIn(SagoNavigation.SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneDidTransitionIn(sceneController, transition);
            // Public delegates run after the base handling and only when something has been
            // assigned.
            if (SceneDidTransitionIn != null)
            {
                SceneDidTransitionIn(sceneController, transition);
            }
        }

        public override void OnSceneWillTransitionIn(SagoNavigation.SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneWillTransitionIn(sceneController, transition);
            if (SceneWillTransitionIn != null)
            {
                SceneWillTransitionIn(sceneController, transition);
            }
        }

        public override void OnSceneDidTransitionOut(SagoNavigation.SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneDidTransitionOut(sceneController, transition);

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.enabled = true;
            }

            if (SceneDidTransitionOut != null)
            {
                SceneDidTransitionOut(sceneController, transition);
            }
        }

        public override void OnSceneWillTransitionOut(SagoNavigation.SceneController sceneController, SceneTransition transition)
        {
            base.OnSceneWillTransitionOut(sceneController, transition);

            // Touch input is off from here until OnSceneDidTransitionOut turns it back on, so taps
            // are ignored while the scene leaves.
            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.enabled = false;
            }

            if (SceneWillTransitionOut != null)
            {
                SceneWillTransitionOut(sceneController, transition);
            }
        }

        #endregion
    }
}
