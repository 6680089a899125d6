// Stand-in for the Unity engine: AudioSource and AudioClip hold playback state; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples;
        [SerializeField] private int m_Frequency = 44100;

        public int samples { get { return m_Samples; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        /// <summary>
        /// The channels and stream arguments are dropped, while Unity's clip keeps the channel
        /// count.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }
    }

    /// <summary>
    /// Plays a clip: the playback position runs with time and pitch from Play (or after PlayDelayed's
    /// delay) until Stop, or until the end of a clip that does not loop.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        private bool m_Playing;
        private float m_PositionAt;
        private float m_ReferenceTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        /// <summary>
        /// Nothing here plays the clip when the source is enabled, so playOnAwake is only stored;
        /// Unity starts playback then when it is set.
        /// </summary>
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public float pitch
        {
            get { return m_Pitch; }
            set
            {
                Rebase(Position);
                m_Pitch = value;
            }
        }

        private float Length { get { return m_Clip != null ? m_Clip.length : 0f; } }

        private float Position { get { return m_PositionAt + Mathf.Max(0f, Time.time - m_ReferenceTime) * Mathf.Abs(m_Pitch); } }

        /// <summary>The playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!isPlaying || Length <= 0f) return 0f;
                return m_Loop ? Position % Length : Mathf.Min(Position, Length);
            }
            set { Rebase(value); }
        }

        public int timeSamples
        {
            get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
            set { if (m_Clip != null) Rebase((float)value / m_Clip.frequency); }
        }

        public bool isPlaying
        {
            get { return m_Playing && m_Clip != null && (m_Loop || Position < Length); }
        }

        public void Play() { PlayDelayed(0f); }

        public void PlayDelayed(float delay)
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_PositionAt = 0f;
            m_ReferenceTime = Time.time + delay;
            EngineLoop.RaiseSoundStarted(this);
        }

        public void Stop() { m_Playing = false; }

        private void Rebase(float position)
        {
            m_PositionAt = position;
            m_ReferenceTime = Mathf.Max(m_ReferenceTime, Time.time);
        }
    }
}
