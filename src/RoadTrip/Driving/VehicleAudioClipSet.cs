/*
 * Keeps a serialized clip list and a gain limited to 0–1, and picks random clips from a working
 * copy that loses each drawn clip until it refills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvoRo;
using PelneTra;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoadTrip.Driving 
{
	public class VehicleAudioClipSet : MonoBehaviour
	{
		#region Fields
		[SerializeField]
		protected List<AudioClip> m_AudioClips;

		[Range(0.0f, 1.0f)]
		[SerializeField]
		protected float m_Gain;

		[NonSerialized]
		protected List<AudioClip> m_RandomAudioClips;
		#endregion // Fields



		#region Properties
		public List<AudioClip> AudioClips {
			get {
				// Replaces a null list with an empty one, so callers never get null.
				this.m_AudioClips = this.m_AudioClips ?? new List<AudioClip>();
				return this.m_AudioClips;
			}
			set {
				this.m_AudioClips = value;
			}
		}

		public float Gain {
			get {
				return this.m_Gain;
			}
			set {
				this.m_Gain = value;
			}
		}

		public AudioClip RandomClip {
			get {
				// Refills the copy on first use or once it has emptied.
				if (this.m_RandomAudioClips == null || this.m_RandomAudioClips.Count == 0) {
					this.m_RandomAudioClips = new List<AudioClip>(this.AudioClips);
				}
				if (this.m_RandomAudioClips.Count == 0) {
					return null;
				}

				AudioClip randomClip = null;
				// Drawing the last clip refills the copy, and the Remove below drops that clip
				// from it again: with A, B, C, drawing C last leaves A, B, so C cannot play twice
				// in a row.
				if (this.m_RandomAudioClips.Count == 1) {
					randomClip = this.m_RandomAudioClips[0];
					this.m_RandomAudioClips = new List<AudioClip>(this.AudioClips);
				} else {
					randomClip = this.m_RandomAudioClips[UnityEngine.Random.Range(0, this.m_RandomAudioClips.Count)];
				}
				// Removes only the first match of a duplicated clip.
				this.m_RandomAudioClips.Remove(randomClip);
				return randomClip;
			}
		}
		#endregion // Properties
	}
}
