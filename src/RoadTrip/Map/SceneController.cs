using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SolsaRel.Scenes;

namespace RoadTrip.Map
{
    /// <summary>
    /// Controller for the destination map scene.
    /// </summary>
    public class SceneController : Core.SceneController
    {
        #region Serialized Fields
        /// <summary>
        /// The scene to navigate to when this scene completes.
        /// </summary>
        [SerializeField]
        protected SceneReference m_NextScene;
        #endregion // Serialized Fields

        #region Non-Serialized Fields
        /// <summary>
        /// The cached jinja controller.
        /// </summary>
        /// <seealso cref="Jinja"/>
        [System.NonSerialized]
        protected Jinja.JinjaController m_Jinja;
        #endregion // Non-Serialized Fields


        #region Properties

        /// <summary>
        /// Gets the <see cref="Jinja.JinjaController"/> for this scene.
        /// </summary>
        public Jinja.JinjaController Jinja
        {
            get
            {
                // The lookup result is kept, so the child search runs on every access only until a
                // controller is found.
                m_Jinja = m_Jinja ?? GetComponentInChildren<Jinja.JinjaController>();
                return m_Jinja;
            }
        }

        /// <summary>
        /// Gets the scene to navigate to upon completion.
        /// </summary>
        public SceneReference NextScene
        {
            get { return m_NextScene; }
        }

        /// <summary>
        /// Gets the current state of the scene.
        /// </summary>
        public SceneState State { get; protected set; }

        #endregion // Properties


        #region Start/End

        /// <summary>
        /// Called after all Awake calls have been completed, before Update. Used
        /// to initialize things during runtime.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            Core.StoryManager.Instance.Init();
            Terrain.TripBuilder.ClearSavedTrip();
            InitCharactersAndDestinations();
            // Started by name, so it can be stopped with StopCoroutine("Appear"); renaming the
            // method breaks that lookup without a compile error.
            StartCoroutine("Appear");
        } // method Start

        #endregion // Start/End


        #region Flow

        /// <summary>
        /// Jinja and the hosting characters appear on the screen.
        /// </summary>
        private IEnumerator Appear()
        {
            State = SceneState.Appear;
            yield return new WaitForSeconds(1.0f);
            if (Jinja.State == RoadTrip.Jinja.JinjaState.Out)
            {
                Jinja.PlayInAnimation();
            }

            // The scene stays in the Appear state until Jinja reports Idle, whether or not the
            // in-animation was started above.
            while (Jinja.State != RoadTrip.Jinja.JinjaState.Idle)
            {
                yield return null;
            }

            // make the characters appear
            var hosts = GetComponentsInChildren<HostController>();
            foreach (var host in hosts)
            {
                // Hosts already Selected are skipped and add no 0.4 s pause to the sequence.
                if (host.State != HostState.Selected)
                {
                    host.State = HostState.Appear;
                    Jinja.Face.LookTarget = host.Transform;
                    yield return new WaitForSeconds(0.4f);
                }
            }

            // Ready is set before the final pause, so Jinja keeps looking at the last host for 0.4
            // s after the scene is ready.
            State = SceneState.Ready;
            yield return new WaitForSeconds(0.4f);
            Jinja.LookForward();
        } // Appear


        /// <summary>
        /// Initialises the characters and destinations.
        /// </summary>
        private void InitCharactersAndDestinations()
        {
            var count = System.Enum.GetNames(typeof(CharacterType)).Length;

            var characterList = new List<int>();

            // chooses three numbers that will be the left right and up randomised characters
            while (characterList.Count < 3)
            {
                // Random.Range with ints excludes the max, so this picks from 1 to count - 1 and
                // the enum's first value is never chosen. CharacterType needs at least four names
                // or the loop never ends. With 5 names, picks come from 1..4.
                var number = Random.Range(1, count);
                if (!characterList.Contains(number))
                {
                    characterList.Add(number);
                }
            }
            //same for destinations
            count = System.Enum.GetNames(typeof(LocationType)).Length;
            var destinationList = new List<int>();

            while (destinationList.Count < 3)
            {
                // Same rule as for characters: LocationType needs at least four names, and its
                // first value is never chosen.
                var number = Random.Range(1, count);
                if (!destinationList.Contains(number))
                {
                    destinationList.Add(number);
                }
            }

            var destinations = GetComponentsInChildren<DestinationController>(true);
            // Includes inactive children. Each controller takes the next pick from the front of
            // both lists. More than three controllers would index an empty list; with fewer, the
            // extra picks go unused.
            foreach (var destinationController in destinations)
            {
                //assigns the three randomly chosen numbers above into 1 character, 1 destination = 3 choices.
                var character = characterList[0];
                characterList.RemoveAt(0);
                destinationController.CharacterType = (CharacterType)character;
                var destination = destinationList[0];
                destinationList.RemoveAt(0);
                destinationController.LocationType = (LocationType)destination;
            }
        }

        /// <summary>
        /// Called when the user has chosen a host and location and the map
        /// scene should finish up.
        /// </summary>
        /// <param name="hostType">The host type.</param>
        /// <param name="locationType">The location type.</param>
        public void OnChooseHostAndLocation(CharacterType hostType, LocationType locationType)
        {
            State = SceneState.Complete;
            // OnJinjaStateComplete plays the out-animation when this reaction ends, and navigates
            // only once the out-animation ends.
            Jinja.PlayHappyReaction(OnJinjaStateComplete);
            Core.StoryManager.Instance.Character = hostType;
            Core.StoryManager.Instance.Location = locationType;
            StopSceneAudio();
        } // method OnChooseHostAndLocation

        /// <summary>
        /// Called when the Jinja state has completed a cycle
        /// </summary>
        /// <param name="state">
        /// The state that just finished.
        /// </param>
        private void OnJinjaStateComplete(Jinja.JinjaState state)
        {
            // Any state other than Out chains into the out-animation with this same callback.
            // Navigation therefore happens exactly when Out completes.
            if (state == RoadTrip.Jinja.JinjaState.Out)
            {
                SagoNavigation.SceneNavigator.Instance.NavigateToScene(
                    NextScene,
                    SagoNavigation.FadeTransition.Create(),
                    SagoNavigation.FadeTransition.Create());
            }
            else
            {
                Jinja.PlayOutAnimation(OnJinjaStateComplete);
            }
        } // method OnJinjaStateComplete

        #endregion // Flow

    } // class SceneController
} // namespace RoadTrip.Map
