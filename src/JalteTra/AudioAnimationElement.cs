/*
 * Serializable audio cue tied to a frame index, with loop, pitch and volume settings.
 */
using System;
using UnityEngine;


namespace JalteTra
{ 
    [System.Serializable]
    public struct AudioAnimationElement
    {
        [SerializeField]
        public AudioClip    AudioClip;
        [SerializeField]
        public int          FrameIndex;
        /// <summary>
        /// Hidden in the inspector but still serialized.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        public string       GUID;
        [SerializeField]
        public bool         IsLoop;
        /// <summary>
        /// The Range attributes limit only the inspector sliders, to 0.1–2.0 for pitch and 0.0–1.0
        /// for volume.
        /// </summary>
        [Range( 0.1f, 2.0f )]
        [SerializeField]
        public float        Pitch;
        [Range( 0.0f, 1.0f )]
        [SerializeField]
        public float        Volume;
    }
}
