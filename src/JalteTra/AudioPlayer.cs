using System;
using System.Collections;
using UnityEngine;

namespace JalteTra
{
    /// <summary>
    /// One voice of the AudioManager: an AudioSource that fades and goes back to the pool when done.
    /// </summary>
    public class AudioPlayer : MonoBehaviour
    {
        #region Properties
        public AudioSource Source
        {
            get
            {
                if (!m_Source)
                {
                    m_Source = GetComponent<AudioSource>();
                    if (!m_Source)
                    {
                        m_Source = gameObject.AddComponent<AudioSource>();
                    }
                }
                return m_Source;
            }
        }

        public float Volume
        {
            get { return Source.volume; }
            set { Source.volume = value; }
        }

        public bool IsPlaying
        {
            get { return Source.isPlaying; }
        }

        /// <summary>
        /// When set, the player is destroyed when playback ends rather than handed back to the pool.
        /// </summary>
        public bool DontPool { get; set; }
        #endregion

        #region Member Variables
        private AudioSource m_Source;
        private IEnumerator m_Fade;
        #endregion

        #region Class Methods
        public void Play(AudioClip clip)
        {
            DontPool = false;
            Source.clip = clip;
            Source.loop = false;
            Source.volume = 1f;
            Source.Play();
        }

        public void FadeVolume(float from, float to, float duration)
        {
            FadeVolume(from, to, duration, null);
        }

        public void FadeVolume(float from, float to, float duration, Action<AudioPlayer> onComplete)
        {
            StopFade();
            m_Fade = RunFadeVolume(Source, from, to, duration, delegate
            {
                m_Fade = null;
                if (onComplete != null)
                {
                    onComplete(this);
                }
            });
            StartCoroutine(m_Fade);
        }

        public void Stop()
        {
            StopFade();
            Source.Stop();
        }

        private void StopFade()
        {
            if (m_Fade != null)
            {
                StopCoroutine(m_Fade);
                m_Fade = null;
            }
        }
        #endregion

        #region MonoBehaviour Methods
        private void Update()
        {
            if (Source.isPlaying)
            {
                return;
            }

            if (DontPool)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// Ramps a source's volume over the given seconds, then calls back; the AudioSet fades its own sources with it.
        /// The ramp ends without calling back once the source plays another clip, as a pooled player taken for another sound does.
        /// </summary>
        internal static IEnumerator RunFadeVolume(AudioSource source, float from, float to, float duration, Action onComplete)
        {
            AudioClip clip = source.clip;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                source.volume = Mathf.Lerp(from, to, t / duration);
                yield return null;
                if (source.clip != clip)
                {
                    yield break;
                }
            }
            source.volume = to;
            onComplete();
        }
        #endregion
    }
}
