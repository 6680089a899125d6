/*
 * Plays a looping music clip for the vehicle. OnStartDriving fades it in after Delay, reusing any
 * existing player; OnPitstop and OnArrive fade it out over 1 or 3 seconds, then stop it and drop
 * the player. Each entry point first stops running coroutines, so a fade-in still waiting on its
 * delay cannot start after a fade-out.
 */
using System.Collections;
using System.Collections.Generic;

using JalteTra;

using UnityEngine;

namespace RoadTrip.Driving {
	public class VehicleMusic : MonoBehaviour {
		public AudioClip AudioClip;
		public float Delay;
		// Trim value to let us exactly control how loud a song is compared to other songs.
		public float VolumeTrim;
		private Transform m_Transform;

		public AudioPlayer AudioPlayer {
			get;
			private set;
		}

		public bool IsPlaying {
			get {
				return !!this.AudioPlayer && this.AudioPlayer.IsPlaying;
			}
		}

		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public void OnStartDriving() {
			if (!!AudioClip) {
				StopAllCoroutines();
				StartCoroutine(RunFadeIn(delay: Delay, fadeDuration: 1.5f));
			}
		}

		public void OnPitstop() {
			StopAllCoroutines();
			StartCoroutine(RunFadeOut(delay: 0.0f, fadeDuration: 1.0f));
		}

		public void OnArrive() {
			StopAllCoroutines();
			StartCoroutine(RunFadeOut(delay: 0.0f, fadeDuration: 3.0f));
		}

		void Reset() {
			Delay = 1f;
			VolumeTrim = 1f;
		}

		IEnumerator RunFadeIn(float delay, float fadeDuration) {
			yield return new WaitForSeconds(delay); ;
			// Reuses a player left from an earlier fade-in instead of starting a second copy, then
			// fades from 0 up to VolumeTrim.
			AudioPlayer = AudioPlayer ?? AudioManager.Instance.Play(AudioClip, Transform);
			AudioPlayer.FadeVolume(0f, VolumeTrim, fadeDuration);
			AudioPlayer.Source.loop = true;
		}

		IEnumerator RunFadeOut(float delay, float fadeDuration) {
			yield return new WaitForSeconds(delay); ;
			if (!!AudioPlayer) {
				// The completion callback clears AudioPlayer, so the next fade-in asks the audio
				// manager for a new player.
				AudioPlayer.FadeVolume(AudioPlayer.Volume, 0f, fadeDuration, delegate (AudioPlayer player) {
					player.Stop();
					AudioPlayer = null;
				});
			}
		}
	}
}
