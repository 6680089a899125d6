/*
 * Keeps one AudioManager alive across scenes and reuses inactive AudioPlayer children to play
 * clips. Instance finds or creates the manager on demand, but after quit it returns only what it
 * already held, which may be null. Play drops destroyed players, takes the first inactive one or
 * adds a new child, places it and activates it; AudioPlayer deactivates itself when its clip ends,
 * which hands it back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalteTra
{
    /// <summary>
    /// Plays clips on a pool of AudioPlayers that lives across scenes.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        #region Static Properties
        public static AudioManager Instance
        {
            get
            {
                // Once OnApplicationQuit has run, no new object is made during shutdown.
                if (State == AudioManagerState.Quit)
                {
                    return s_Instance;
                }

                if (s_Instance == null)
                {
                    s_Instance = FindObjectOfType<AudioManager>();
                }

                if (s_Instance == null)
                {
                    s_Instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                    DontDestroyOnLoad(s_Instance.gameObject);
                }

                return s_Instance;
            }
        }

        private static AudioManagerState State { get; set; }
        #endregion

        #region Member Variables
        private static AudioManager s_Instance;

        private readonly List<AudioPlayer> m_Players = new List<AudioPlayer>();
        #endregion

        #region Class Methods
        public AudioPlayer Play(AudioClip clip)
        {
            return Play(clip, null);
        }

        public AudioPlayer Play(AudioClip clip, Transform target)
        {
            // A missing clip yields null, which AudioSet treats as no voice.
            if (!clip)
            {
                return null;
            }

            // Players that destroyed themselves (DontPool) are dropped before Find touches them.
            m_Players.RemoveAll(p => !p);
            AudioPlayer player = m_Players.Find(p => !p.gameObject.activeSelf);
            if (player == null)
            {
                player = new GameObject("AudioPlayer").AddComponent<AudioPlayer>();
                // Parenting under the manager carries the pool across scene loads.
                player.transform.parent = transform;
                m_Players.Add(player);
            }

            player.transform.position = target ? target.position : transform.position;
            player.gameObject.SetActive(true);
            player.Play(clip);
            return player;
        }
        #endregion

        #region MonoBehaviour Methods
        private void OnApplicationQuit()
        {
            State = AudioManagerState.Quit;
        }
        #endregion
    }
}
