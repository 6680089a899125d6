/*
 * Scene audio that never plays by itself: Reset turns PlayOnStart off and Start does nothing, so
 * sound begins only when StartPlayback is called.
 */
using UnityEngine;

namespace RoadTrip.Audio
{
    public class DestinationAudio : SceneAudio
    {
        #region Class Methods

        public DestinationAudio()
            : base()
        { }

        #endregion

        #region MonoBehaviour Methods

        protected override void Reset()
        {
            base.Reset();
            PlayOnStart = false;
        }

        protected override void Start()
        { }

        #endregion
    }
}
