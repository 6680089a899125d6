/*
 * Checks how AudioSet plays sounds by key. A clip element is played on a pooled AudioManager
 * player, and an AudioSource element is played on the set's own source. FadeIn and FadeOut ramp
 * the volume over time, Play restarts a sound, and IsPlaying reports on the element rather than on
 * whichever source it once used. Every source that starts is captured in m_Started, so a test can
 * count starts and see when a pooled source is reused.
 */
using System.Collections.Generic;
using JalteTra;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class AudioSetTests : EngineTest
    {
        /// <summary>
        /// Every AudioSource that started, in order. A pooled source can appear more than once.
        /// </summary>
        private readonly List<AudioSource> m_Started = new List<AudioSource>();

        public AudioSetTests()
        {
            EngineLoop.SoundStarted += m_Started.Add;
        }

        private static AudioClip Clip(string name, float seconds)
        {
            // Mono at 44100 Hz, so 0.5 s gives 22050 samples.
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        }

        /// <summary>A sponge's sounds: two clips for the AudioManager and a looping AudioSource of its own.</summary>
        private static AudioSet MakeSponge()
        {
            return Make<AudioSet>("Sponge", set =>
            {
                AudioSource scrub = new GameObject("Scrub").AddComponent<AudioSource>();
                scrub.transform.parent = set.transform;
                scrub.clip = Clip("Scrub", 1f);
                // Pop has no PlaybackMode set and plays once. Spray loops on a pooled player, and
                // Scrub Loop loops on the set's own Scrub source.
                set.Elements = new[]
                {
                    new AudioSetElement { Key = "Pop", Type = AudioSetElementType.AudioClip, AudioClip = Clip("Pop", 0.5f) },
                    new AudioSetElement { Key = "Spray Loop", Type = AudioSetElementType.AudioClip, PlaybackMode = AudioSetElementPlaybackMode.Loop, AudioClip = Clip("Spray", 0.5f) },
                    new AudioSetElement { Key = "Scrub Loop", Type = AudioSetElementType.AudioSource, PlaybackMode = AudioSetElementPlaybackMode.Loop, AudioSource = scrub },
                };
            });
        }

        [Fact]
        public void PlaysANamedClipThroughAnAudioSourceAndFadesItInAndOut()
        {
            AudioSet sponge = MakeSponge();

            sponge.FadeIn("Scrub Loop", 0.5f);
            // An AudioSource element starts the set's own source, not a pooled one.
            AudioSource scrub = Assert.Single(m_Started);
            Assert.Equal("Scrub", scrub.clip.name);
            EngineLoop.Run(0.25f);
            // A quarter second into a 0.5 s fade, the volume is about half. A fade-out is still
            // playing at that point and has stopped by 0.55 s.
            Assert.InRange(scrub.volume, 0.3f, 0.7f);
            EngineLoop.Run(2f);
            Assert.Equal(1f, scrub.volume);
            Assert.True(sponge.IsPlaying("Scrub Loop"));

            sponge.FadeOut("Scrub Loop", 0.5f);
            EngineLoop.Run(0.25f);
            Assert.InRange(scrub.volume, 0.3f, 0.7f);
            Assert.True(sponge.IsPlaying("Scrub Loop"));
            EngineLoop.Run(0.3f);
            Assert.False(sponge.IsPlaying("Scrub Loop"));
            // Fading in and out never restarted the source.
            Assert.Single(m_Started);
        }

        [Fact]
        public void AClipPlaysOnceOnAnAudioManagerPlayerUnlessItsElementLoops()
        {
            AudioSet sponge = MakeSponge();

            sponge.Play("Pop");
            sponge.FadeOut("Pop", 2f);
            sponge.Play("Spray Loop");
            Assert.Equal(new[] { "Pop", "Spray" }, m_Started.ConvertAll(source => source.clip.name));
            // Both clip elements play on sources carrying an AudioPlayer, which are the
            // AudioManager's pool.
            Assert.All(m_Started, source => Assert.True(source.GetComponent<AudioPlayer>()));
            EngineLoop.Run(1f);
            // Pop's clip is 0.5 s long, so after 1 s it has ended even though its 2 s fade-out is
            // still running.
            Assert.False(sponge.IsPlaying("Pop"));
            Assert.True(sponge.IsPlaying("Spray Loop"));

            // Pop's finished player goes back to the pool and now sounds for someone else, which Pop's fade leaves alone.
            AudioManager.Instance.Play(Clip("Horn", 3f));
            // The Horn reuses Pop's former player. Pop still reports not playing, because the set
            // tracks its own element and not that source.
            Assert.Same(m_Started[0], m_Started[2]);
            Assert.False(sponge.IsPlaying("Pop"));
            EngineLoop.Run(1.5f);
            // At 2.5 s Pop's 2 s fade has ended, yet the 3 s Horn plays on at full volume.
            Assert.True(m_Started[2].isPlaying);
            Assert.Equal(1f, m_Started[2].volume);
        }

        [Fact]
        public void PlayingAnElementAgainStartsItOverOnOneVoice()
        {
            AudioSet sponge = MakeSponge();

            sponge.Play("Spray Loop");
            sponge.Play("Spray Loop");

            // The second Play starts a new source and stops the first, so only one voice sounds.
            Assert.Equal(2, m_Started.Count);
            Assert.False(m_Started[0].isPlaying);
            Assert.True(m_Started[1].isPlaying);
        }

        [Fact]
        public void FadingBackInWhileFadingOutKeepsTheSameVoiceGoing()
        {
            AudioSet sponge = MakeSponge();

            sponge.FadeIn("Spray Loop", 0.5f);
            EngineLoop.Run(1f);
            sponge.FadeOut("Spray Loop", 0.5f);
            EngineLoop.Run(0.25f);
            // FadeIn halfway through a fade-out keeps the same source, which returns to full
            // volume without being started again.
            sponge.FadeIn("Spray Loop", 0.5f);
            EngineLoop.Run(1f);

            AudioSource spray = Assert.Single(m_Started);
            Assert.True(sponge.IsPlaying("Spray Loop"));
            Assert.Equal(1f, spray.volume);
        }

        [Fact]
        public void UnknownKeysAndFadingOutASilentSoundDoNothing()
        {
            AudioSet sponge = MakeSponge();

            sponge.Play("Honk");
            sponge.FadeIn("Honk", 1f);
            sponge.FadeOut("Honk", 1f);
            sponge.FadeOut("Scrub Loop", 1f);
            // This set was made with no setup, so it has no elements to play.
            Make<AudioSet>("Empty").Play("Pop");
            EngineLoop.Run(1f);

            Assert.False(sponge.IsPlaying("Honk"));
            Assert.False(sponge.IsPlaying("Scrub Loop"));
            Assert.Empty(m_Started);
        }
    }
}
