using UnityEngine;

namespace JalteTra
{
    /// <summary>
    /// One named sound of an AudioSet: a clip played through the AudioManager, or an AudioSource of the prefab.
    /// </summary>
    [System.Serializable]
    public class AudioSetElement
    {
        [SerializeField]
        public string                       Key;
        [SerializeField]
        public AudioSetElementType          Type;
        [SerializeField]
        public AudioSetElementPlaybackMode  PlaybackMode;
        [SerializeField]
        public AudioClip                    AudioClip;
        [SerializeField]
        public AudioSource                  AudioSource;
    }
}
