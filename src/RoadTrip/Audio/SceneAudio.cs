/*
 * Plays one clip through the shared AudioManager with a delayed fade-in, and fades it out and
 * stops it on request. StartPlayback and StopPlayback each cancel every coroutine on this
 * component before starting their own, so the later call wins over a pending one. The player from
 * the first successful start is kept, so further starts do nothing while that player still exists.
 */
using System.Collections;
using JalteTra;
using UnityEngine;

namespace RoadTrip.Audio
{
    public class SceneAudio : MonoBehaviour
    {
        #region Public Properties

        public AudioPlayer AudioPlayer { get; private set; }
        public AudioClip AudioClip;
        public float DelayIn;
        public float DelayOut;
        public float FadeInDuration;
        public float FadeOutDuration;
        public bool Loop;
        public bool PlayOnStart;
        public float Volume;

        public Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        #endregion
        #region Member Variables

        private Transform m_Transform;

        #endregion
        #region Class Methods

        public void StartPlayback()
        {
            StopAllCoroutines();
            StartCoroutine(RunStartPlayback());
        }

        public void StopPlayback()
        {
            StopAllCoroutines();
            StartCoroutine(RunStopPlayback());
        }

        #endregion
        #region MonoBehaviour Methods

        protected virtual void Reset()
        {
            DelayIn = 0f;
            DelayOut = 0f;
            FadeInDuration = 1f;
            FadeOutDuration = 1f;
            Loop = true;
            PlayOnStart = true;
            Volume = 1f;
        }

        protected virtual void Start()
        {
            if (PlayOnStart)
            {
                StartPlayback();
            }
        }

        #endregion
        #region Coroutines

        private IEnumerator RunStartPlayback()
        {
            yield return new WaitForSeconds(DelayIn);

            // The DelayIn wait always happens first; nothing plays if there is no clip, a player
            // is already held, or no AudioManager exists.
            if (AudioClip && !AudioPlayer && AudioManager.Instance)
            {
                AudioPlayer = AudioManager.Instance.Play(AudioClip, Transform);
                AudioPlayer.DontPool = true;
                AudioPlayer.Source.loop = Loop;
                // Volume is zeroed before the fade so the clip does not sound at full level for a
                // frame.
                AudioPlayer.Volume = 0f;
                AudioPlayer.FadeVolume(0f, Volume, FadeInDuration);
            }
        }

        private IEnumerator RunStopPlayback()
        {
            yield return new WaitForSeconds(DelayOut);

            if (AudioPlayer && AudioPlayer.IsPlaying)
            {
                // The fade starts from the current volume, so stopping halfway through a fade-in
                // fades down from wherever it reached; the callback then stops the player.
                AudioPlayer.FadeVolume(AudioPlayer.Volume, 0f, FadeOutDuration, player => player.Stop());
            }
        }

        #endregion
    }
}
