/*
 * Checks a looping scene track over elapsed time: the player exists only after the 0.5 s delay, is
 * mid-fade 0.4 s into its 1 s fade, then holds the full 0.8 volume while looping. StopPlayback
 * keeps that volume through its 0.5 s delay, fades over 1 s, and then the player is gone.
 */
using RoadTrip.Audio;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class SceneAudioTests : EngineTest
    {
        [Fact]
        public void MusicFadesInAfterItsDelayLoopsAndFadesOutToAStop()
        {
            SceneAudio music = Make<SceneAudio>("Music", audio =>
            {
                // One second of mono audio, 44100 samples at 44100 Hz, so 3.9 s of play has
                // already wrapped the loop.
                audio.AudioClip = AudioClip.Create("Theme", 44100, 1, 44100, false);
                audio.PlayOnStart = true;
                audio.Loop = true;
                audio.Volume = 0.8f;
                audio.DelayIn = 0.5f;
                audio.FadeInDuration = 1f;
                audio.DelayOut = 0.5f;
                audio.FadeOutDuration = 1f;
            });

            EngineLoop.Run(0.4f);
            Assert.Null(music.AudioPlayer);
            EngineLoop.Run(0.5f);
            Assert.True(music.AudioPlayer.IsPlaying);
            Assert.InRange(music.AudioPlayer.Volume, 0.1f, 0.7f);
            EngineLoop.Run(3f);
            Assert.True(music.AudioPlayer.Source.loop);
            Assert.True(music.AudioPlayer.IsPlaying);
            Assert.Equal(0.8f, music.AudioPlayer.Volume);

            music.StopPlayback();
            EngineLoop.Run(0.4f);
            Assert.Equal(0.8f, music.AudioPlayer.Volume);
            EngineLoop.Run(0.6f);
            Assert.InRange(music.AudioPlayer.Volume, 0.1f, 0.7f);
            EngineLoop.Run(1f);
            // Unity's object truth test is false once the player has been destroyed.
            Assert.False(music.AudioPlayer);
        }
    }
}
