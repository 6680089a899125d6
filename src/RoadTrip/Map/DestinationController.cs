/*
 * Makes a map destination selectable by touch and shows the host and location picked for it. Start
 * hooks OnTouchUp into the TouchAreaObserver on the same object, so touches do nothing until Start
 * has run. Unless the parent SceneController's state is Complete, a touch plays the "Selected"
 * sound, bounces the touched object, marks the host as selected and reports the character and
 * location to that controller. Setting CharacterType or LocationType to a new value turns on only
 * the child whose GameObject name equals the enum's ToString text and turns off the rest.
 */
using TalsaVio;
using JalteTra;
using MelvoRo;
using PelneTra;
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace RoadTrip.Map
{
    public class DestinationController : MonoBehaviour
    {
        #region Member Variables

        [NonSerialized]
        protected AudioSet m_AudioSet;

        [NonSerialized]
        protected CharacterType m_CharacterType;

        [NonSerialized]
        protected LocationType m_LocationType;

        #endregion

        #region Properties

        public AudioSet AudioSet
        {
            get
            {
                // The lookup runs on the first read and is then cached. If no AudioSet is found,
                // the field stays null and the search repeats on every read.
                m_AudioSet = m_AudioSet ?? this.GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }

        public CharacterType CharacterType
        {
            get
            {
                return m_CharacterType;
            }

            set
            {
                // Because only a change triggers the swap, first assigning the enum's default
                // value does not call ChangeCharacter, and the children keep their scene state.
                if (m_CharacterType != value)
                {
                    m_CharacterType = value;
                    this.ChangeCharacter();
                }
            }
        }

        public LocationType LocationType
        {
            get
            {
                return m_LocationType;
            }

            set
            {
                if (m_LocationType != value)
                {
                    m_LocationType = value;
                    this.ChangeLocation();
                }
            }
        }

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            var observer = this.GetComponent<TouchAreaObserver>();
            // This assignment replaces any handler already set on the observer.
            observer.TouchUpDelegate = OnTouchUp;
        }

        #endregion

        #region Implementation

        private void OnTouchUp( TouchArea touchArea, PelneTra.Touch touch )
        {
            var sceneController = this.GetComponentInParent<SceneController>();
            if( sceneController.State != SceneState.Complete )
            {
                this.AudioSet.Play( "Selected" );
                this.Bounce( touchArea.gameObject );
                // This finds active children only, so once ChangeCharacter has run it reaches the
                // host that matches CharacterType.
                this.GetComponentInChildren<HostController>().State = HostState.Selected;
                sceneController.OnChooseHostAndLocation( this.CharacterType, this.LocationType );
            }

            return;
        }

        private void ChangeCharacter()
        {
            // Passing true includes inactive children, so a host hidden by an earlier change can
            // be turned on again. Names must match the enum text exactly.
            foreach (var host in this.GetComponentsInChildren<HostController>(true))
            {
                if( host.name == this.CharacterType.ToString() )
                {
                    host.gameObject.SetActive( true );
                }
                else
                {
                    host.gameObject.SetActive( false );
                }
            }
        }

        private void ChangeLocation()
        {
            foreach (var location in this.GetComponentsInChildren<Location>(true))
            {
                if (location.name == this.LocationType.ToString())
                {
                    location.gameObject.SetActive(true);
                }
                else
                {
                    location.gameObject.SetActive(false);
                }
            }
        }

        private void Bounce(GameObject target)
        {
            // With no BounceScaleBehaviour on the target, the touch still goes ahead without the
            // animation.
            var bounce = target.GetComponent<BounceScaleBehaviour>();
            if (bounce)
            {
                bounce.enabled = true;
                bounce.Trigger();
            }
        }

        #endregion
    }
}
