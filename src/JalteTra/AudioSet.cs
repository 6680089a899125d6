using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalteTra
{
    /// <summary>
    /// The named sounds of a prefab. Each key plays once or loops; a key the set does not hold is ignored.
    /// An element sounds with one voice at a time: playing it again starts it over.
    /// </summary>
    public class AudioSet : MonoBehaviour
    {
        #region Properties
        public AudioSetElement[] Elements
        {
            get { return m_Elements; }
            set { m_Elements = value; }
        }
        #endregion

        #region Member Variables
        [SerializeField]
        private AudioSetElement[] m_Elements;

        private readonly Dictionary<AudioSetElement, AudioSource> m_Voices = new Dictionary<AudioSetElement, AudioSource>();
        private readonly Dictionary<AudioSetElement, IEnumerator> m_Fades = new Dictionary<AudioSetElement, IEnumerator>();
        #endregion

        #region Class Methods
        public void Play(string key)
        {
            AudioSetElement element = Find(key);
            if (element != null)
            {
                Play(element);
            }
        }

        public bool IsPlaying(string key)
        {
            return Voice(Find(key)) != null;
        }

        /// <summary>
        /// Brings the sound up to full volume over the given seconds, starting it silent if it is not sounding.
        /// </summary>
        public void FadeIn(string key, float seconds)
        {
            AudioSetElement element = Find(key);
            AudioSource voice = Voice(element);
            if (element != null && voice == null)
            {
                voice = Play(element);
                if (voice)
                {
                    voice.volume = 0f;
                }
            }

            if (voice)
            {
                Fade(element, voice, 1f, seconds);
            }
        }

        /// <summary>
        /// Takes the sound down to silence over the given seconds, then stops it.
        /// </summary>
        public void FadeOut(string key, float seconds)
        {
            AudioSetElement element = Find(key);
            AudioSource voice = Voice(element);
            if (voice)
            {
                Fade(element, voice, 0f, seconds);
            }
        }

        private AudioSetElement Find(string key)
        {
            return m_Elements == null ? null : Array.Find(m_Elements, e => e != null && e.Key == key);
        }

        private AudioSource Voice(AudioSetElement element)
        {
            AudioSource voice;
            if (element == null || !m_Voices.TryGetValue(element, out voice) || !voice || !voice.isPlaying)
            {
                return null;
            }

            // A pooled player that has finished our clip may since be playing another one.
            return element.Type == AudioSetElementType.AudioSource || voice.clip == element.AudioClip ? voice : null;
        }

        private AudioSource Play(AudioSetElement element)
        {
            StopFade(element);
            AudioSource voice = Voice(element);
            if (voice)
            {
                voice.Stop();
            }

            voice = element.AudioSource;
            if (element.Type == AudioSetElementType.AudioClip)
            {
                AudioPlayer player = AudioManager.Instance.Play(element.AudioClip, transform);
                voice = player ? player.Source : null;
            }
            else if (voice)
            {
                voice.volume = 1f;
                voice.Play();
            }

            if (voice)
            {
                voice.loop = element.PlaybackMode == AudioSetElementPlaybackMode.Loop;
            }
            m_Voices[element] = voice;
            return voice;
        }

        private void Fade(AudioSetElement element, AudioSource voice, float to, float seconds)
        {
            StopFade(element);
            IEnumerator fade = AudioPlayer.RunFadeVolume(voice, voice.volume, to, seconds, delegate
            {
                m_Fades.Remove(element);
                if (to <= 0f)
                {
                    voice.Stop();
                }
            });
            m_Fades[element] = fade;
            StartCoroutine(fade);
        }

        private void StopFade(AudioSetElement element)
        {
            IEnumerator fade;
            if (m_Fades.TryGetValue(element, out fade))
            {
                StopCoroutine(fade);
                m_Fades.Remove(element);
            }
        }
        #endregion
    }
}
