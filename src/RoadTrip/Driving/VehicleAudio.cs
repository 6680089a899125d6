/*
 * Plays a vehicle's sound effects from its motor state, wheel contacts, drag gesture and taps.
 * Each sound name such as "Horn" or "EngineRev" maps to a child transform whose AudioSource
 * components are found, created and reused on demand. Update waits until the parent
 * VehicleController has a rigidbody and motor, then subscribes to body, motor and wheel events and
 * starts the idle and running loops; after that, every frame eases each sound's volume and pitch
 * toward a target. OnDisable unsubscribes, stops every child source and clears the initialized
 * flag, so the next enabled Update sets everything up again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using RoadTrip.Physics;

namespace RoadTrip.Driving
{
	public class VehicleAudio : MonoBehaviour
	{
		#region Fields
		/// <summary>
		/// Master volume scale in [0, 1]; CalculateGain multiplies it by the per-sound gain of the
		/// child's VehicleAudioClipSet.
		/// </summary>
		[Range(0.0f, 1.0f)]
		[SerializeField]
		protected float m_Gain = 1.0f;

		[NonSerialized]
		protected JalteTra.AudioSet m_AudioSet;
		/// <summary>
		/// Records, per EngineRev source, whether its latest rev came from the motor or from
		/// dragging; UpdateRev pitches Drag revs as if at full input.
		/// </summary>
		[NonSerialized]
		protected Dictionary<AudioSource, VehicleAudioRevType> m_RevTypeLookup;
		[NonSerialized]
		protected Dictionary<string, AudioSource> m_Sources;
		[NonSerialized]
		protected VehicleController m_Vehicle;
		#endregion // Fields



		#region Properties
		public float Gain {
			get {
				return this.m_Gain;
			}
			set {
				this.m_Gain = value;
			}

		}

		private bool IsInitialized { get; set; }

		private Dictionary<AudioSource, VehicleAudioRevType> RevTypeLookup {
			get {
				this.m_RevTypeLookup = this.m_RevTypeLookup ?? new Dictionary<AudioSource, VehicleAudioRevType>();
				return this.m_RevTypeLookup;
			}
		}

		/// <summary>
		/// The == null test uses Unity's object equality, so a destroyed controller is looked up
		/// again in the parents.
		/// </summary>
		private VehicleController Vehicle {
			get {
				if (this.m_Vehicle == null) {
					this.m_Vehicle = this.GetComponentInParent<VehicleController>();
				}
				return this.m_Vehicle;
			}
		}
		#endregion // Properties



		#region MonoBehaviour Functions
		private void OnVehicleBodyTapped(VehicleBody body)
		{
			this.HonkHorn();
		}

		/// <summary>
		/// Entering Gas revs the motor unless the newest EngineRev has played under 0.2 s; going
		/// from Off to Neutral plays the start sound.
		/// </summary>
		private void OnVehicleMotorStateDidChange(VehicleMotor motor, VehicleMotorState oldState, VehicleMotorState newState)
		{
			if (newState == VehicleMotorState.Gas && this.GetTimeSinceLastPlayed("EngineRev") > 0.2f) {
				this.PlayRev(VehicleAudioRevType.Motor);
			}
			if (newState == VehicleMotorState.Neutral && oldState == VehicleMotorState.Off) {
				this.PlayOnce("EngineStart");
			}
		}

		private void OnVehicleWheelCollisionEnter(VehicleWheel wheel, Collision2D collision)
		{
			if (this.GetTimeSinceLastPlayed("Land") > 0.2f) {
				// Maps impact speed to 0..1: at or below 0.1 gives 0 and nothing plays, 10.1 gives
				// 0.5, and 20.1 or more gives 1.
				float deltaVelocity = Mathf.Clamp((collision.relativeVelocity.magnitude - 0.1f) / (20.0f), 0.0f, 1.0f);
				float volume = deltaVelocity * this.CalculateGain("Land");
				if (volume <= 0.0f) {
					return;
				}

				AudioSource source = this.PlayOnce("Land");
				if (!source) {
					return;
				}
				// PlayOnce set the full gain; this replaces it with the impact-scaled volume.
				source.volume = volume;
			}
		}

		/// <summary>
		/// Run once from Update's setup; null wheels are skipped.
		/// </summary>
		private void AddEventHandlers()
		{
			if (this.Vehicle.Body) {
				this.Vehicle.Body.OnVehicleBodyTapped += this.OnVehicleBodyTapped;
			}
			if (this.Vehicle.Motor) {
				this.Vehicle.Motor.OnVehicleMotorStateDidChange += this.OnVehicleMotorStateDidChange;
			}
			if (this.Vehicle.Wheels != null) {
				foreach (VehicleWheel wheel in this.Vehicle.Wheels) {
					if (wheel != null) {
						wheel.OnVehicleWheelCollisionEnter += this.OnVehicleWheelCollisionEnter;
					}
				}
			}
		}
		
		private void RemoveEventHandlers()
		{
			// Each block checks Vehicle so this still runs when no parent controller is found.
			if (this.Vehicle && this.Vehicle.Body) {
				this.Vehicle.Body.OnVehicleBodyTapped -= this.OnVehicleBodyTapped;
			}
			if (this.Vehicle && this.Vehicle.Motor) {
				this.Vehicle.Motor.OnVehicleMotorStateDidChange -= this.OnVehicleMotorStateDidChange;
			}
			if (this.Vehicle && this.Vehicle.Wheels != null) {
				foreach (VehicleWheel wheel in this.Vehicle.Wheels) {
					if (wheel != null) {
						wheel.OnVehicleWheelCollisionEnter -= this.OnVehicleWheelCollisionEnter;
					}
				}
			}
		}

		private void OnDisable()
		{
			this.RemoveEventHandlers();
			this.StopAllSources();
			this.IsInitialized = false;
		}

		private void OnEnable()
		{
			// Forces Update to redo setup, including event subscription, after the component is
			// re-enabled.
			this.IsInitialized = false;
		}

		private void Update()
		{
			// Read before setup, so on the setup frame every updater uses response 1 and snaps to
			// its target instead of easing.
			bool isAnimated = this.IsInitialized;
			Rigidbody2D body = this.Vehicle.Rigidbody;
			VehicleMotor motor = this.Vehicle.Motor;
			if (body && motor) {
				if (!this.IsInitialized) {
					JalteTra.AudioManager.Instance.Play((AudioClip)null);
					this.AddEventHandlers();
					this.PlayLoop("EngineIdle");
					this.PlayLoop("EngineRunning");
					this.IsInitialized = true;
				}

				this.UpdateBrake(isAnimated);
				this.UpdateDrag(isAnimated);
				this.UpdateHorn(isAnimated);
				this.UpdateRev(isAnimated);
				this.UpdateStart(isAnimated);
				this.UpdateIdle(isAnimated);
				this.UpdateRunning(isAnimated);
			}
		}

		private void UpdateBrake(bool animated)
		{
			// Keeps the largest decel slip among wheels that are braking and recently touched the
			// road; slips 0.3 and -0.6 give 0.6.
			float slipRatio = 0.0f;
			foreach (VehicleWheel wheel in this.Vehicle.Wheels) {
				if (wheel.CanDecelerate && wheel.ShouldDecelerate && Mathf.Abs(wheel.SlipRatioDecel) > 0.0f && wheel.RecentlyCollidedWithRoad) {
					slipRatio = Mathf.Max(Mathf.Abs(wheel.SlipRatioDecel), slipRatio);
				}
			}

			float isBraking = this.Vehicle.Motor.State == VehicleMotorState.Brake ? 1 : 0;
			float volume = slipRatio * isBraking * this.CalculateGain("Brake");

			// The Brake source is created the first time braking becomes audible and is reused
			// afterwards.
			AudioSource source = this.FindAnySource("Brake");
			if (volume > 0 && source == null) {
				source = this.CreateSource("Brake");
			}
			if (volume > 0 && source != null && !source.isPlaying) {
				source.clip = source.GetComponent<VehicleAudioClipSet>().RandomClip;
				source.loop = false;
				source.time = 0.0f;
				source.Play();
			}

			if (source) {
				// Fades out at 0.2 of the gap per frame and in at 0.1; below 0.001 the clip stops,
				// so the next skid starts a fresh random clip.
				float response = source.volume > volume ? 0.2f : 0.1f;
				response = animated ? response : 1.0f;
				source.volume = Mathf.Lerp(source.volume, volume, response);

				if(source.volume < 0.001f) {
					source.Stop();
				}
			}
		}
		
		private void UpdateDrag(bool animated)
		{
			Rigidbody2D vehicleBody = this.Vehicle ? this.Vehicle.Rigidbody : null;
			RigidbodyDrag2D drag = this.Vehicle ? this.Vehicle.RigidbodyDrag : null;
			if (!vehicleBody || !drag || !drag.IsDragging) {
				return;
			}
			// Finger movement this frame in world units.
			Vector2 newPos = this.ScreenToWorld(drag.Touch.Position);
			Vector2 oldPos = this.ScreenToWorld(drag.Touch.PreviousPosition);
			Vector2 diff = newPos - oldPos;
			float diffMag = diff.magnitude;
			float deltaThreshold = 0.3f;
			float timeSinceRev = this.GetTimeSinceLastPlayed("EngineRev");
			float minTime = 0.5f;
			int diffDir = Mathf.RoundToInt(diff.x == 0.0f ? 0.0f : Mathf.Sign(diff.x));
			int velocityDir = Mathf.RoundToInt(vehicleBody.velocity.x == 0.0f ? 0.0f : Mathf.Sign(vehicleBody.velocity.x));
			// Revs only when the finger moved more than 0.3 units in the same horizontal direction
			// the vehicle is moving and no rev started in the last 0.5 s; a vehicle with zero x
			// velocity matches only a purely vertical drag.
			bool canPlay = timeSinceRev > minTime && diffMag > deltaThreshold && diffDir == velocityDir;
			if (canPlay) {
				this.PlayRev(VehicleAudioRevType.Drag);
			}
		}

		private void UpdateHorn(bool animated)
		{
			// Index 0 is the most recently started playing horn, per FindAllSources ordering.
			AudioSource[] sources = this.FindAllSources("Horn");
			VehicleMotor motor = this.Vehicle.Motor;
			Rigidbody2D vehicleBody = this.Vehicle.Rigidbody;
			if (!vehicleBody || !motor || sources == null || sources.Length == 0) {
				return;
			}
			
			float volume = 1.0f * this.CalculateGain("Horn");
			for (int i = 0; i < sources.Length; i++) {
				AudioSource source = sources[i];
				float response = source.volume > volume ? 0.05f : 0.1f;
				response = animated ? response : 1.0f;

				// Only the newest horn keeps sounding; overlapping older ones fade at 0.1 per
				// frame until they stop.
				if(i > 0) {
					this.FadeOutAndStop(source, 0.1f);
				} else {
					// Max means this can only raise the volume toward the gain, never lower it.
					source.volume = Mathf.Lerp(source.volume, Mathf.Max(source.volume, volume), response);
				}
			}
		}
		
		private void UpdateIdle(bool animated)
		{
			AudioSource source = this.FindAnySource("EngineIdle");
			VehicleMotor motor = this.Vehicle.Motor;
			Rigidbody2D vehicleBody = this.Vehicle.Rigidbody;
			RigidbodyDrag2D drag = this.Vehicle.RigidbodyDrag;
			if (!vehicleBody || !motor || !source) {
				return;
			}

			float minFx = 0.8f;
			float maxFx = 1.0f;
			float fxRange = maxFx - minFx;
			// Idle is loudest at rest: speed 0 gives 1.0, speed 0.5 gives 0.9, speed 1 or more
			// gives 0.8.
			float speedFxMultiplier = minFx + (1.0f - Mathf.Clamp(vehicleBody.velocity.magnitude, 0.0f, 1.0f)) * fxRange;
			// Uses the drag touch's input while dragging, otherwise the motor's own input.
			float drivableAreaMultiplier = this.Vehicle.GetDrivableAreaMultiplier(drag && drag.IsDragging ? motor.GetInput(drag.Touch) : motor.Input);
			float gasFxMultiplier;
			// Under Gas the idle fades as the drivable-area multiplier rises; any state not listed
			// silences it.
			switch (motor.State) {
				case VehicleMotorState.Neutral:
				case VehicleMotorState.Brake:
					gasFxMultiplier = 1.0f;
					break;
				case VehicleMotorState.Gas:
					gasFxMultiplier = 1.0f - drivableAreaMultiplier;
					break;
				default:
					gasFxMultiplier = 0.0f;
					break;
			}

			float volume = speedFxMultiplier * gasFxMultiplier * this.CalculateGain("EngineIdle");
			float response = animated ? 0.2f : 1.0f;
			source.volume = Mathf.Lerp(source.volume, volume, response);
		}
		
		private void UpdateRev(bool animated)
		{
			AudioSource[] sources = this.FindAllSources("EngineRev");
			VehicleMotor motor = this.Vehicle.Motor;
			Rigidbody2D vehicleBody = this.Vehicle.Rigidbody;
			RigidbodyDrag2D drag = this.Vehicle.RigidbodyDrag;
			if (!vehicleBody || !motor || sources == null || sources.Length == 0) {
				return;
			}

			float motorInput = drag && drag.IsDragging ? motor.GetInput(drag.Touch) : motor.Input;
			float motorInputPos = Mathf.Abs(motorInput);
			float drivableAreaMultiplier = Mathf.Abs(motorInput) * this.Vehicle.GetDrivableAreaMultiplier(motorInput);
			// Counts as revving under Gas, or while dragging with any wheel on the road.
			bool isRevving = (motor.State == VehicleMotorState.Gas || (drag && drag.IsDragging && this.Vehicle.AnyWheelIsCollidingWithRoad));
			float minFx = 0.8f;
			float maxFx = 1.2f;
			float fxRange = maxFx - minFx;
			float speedFxMultiplier = Mathf.Clamp(vehicleBody.velocity.magnitude, 0.0f, 1.0f);
			for (int i = 0; i < sources.Length; i++) {
				AudioSource source = sources[i];
				float sourceInputPos = motorInputPos;
				bool sourceIsRevving = isRevving;
				// Drag revs pitch as if at full input and revving, whatever the motor is doing.
				if (this.RevTypeLookup.ContainsKey(source) && this.RevTypeLookup[source] == VehicleAudioRevType.Drag) {
					sourceInputPos = 1.0f;
					sourceIsRevving = true;
				}
				// Input 0.6 at speed 0.4 gives 0.5, so pitch 0.8 + 0.5 * 0.4 = 1.0; when not
				// revving the pitch holds at 0.8.
				float fxMultiplier = (sourceInputPos + speedFxMultiplier) * 0.5f;
				float pitch = sourceIsRevving ? minFx + fxMultiplier * fxRange : minFx;
				// Pitch falls at 0.05 of the gap per frame and rises at 0.1.
				float response = source.pitch > pitch ? 0.05f : 0.1f;
				response = animated ? response : 1.0f;
				source.pitch = Mathf.Lerp(source.pitch, pitch, response);
			}

			for (int j = 0; j < sources.Length; j++) {
				AudioSource source = sources[j];
				if (this.RevTypeLookup.ContainsKey(source) && this.RevTypeLookup[source] == VehicleAudioRevType.Drag) {
					motorInput = 1.0f;
					isRevving = true;
				}
				// Every source gets the same target volume, but only index 0 is raised toward it.
				float volume = drivableAreaMultiplier * this.CalculateGain("EngineRev");
				float response = source.volume > volume ? 0.05f : 0.1f;
				response = animated ? response * 1 : 1.0f;
				// As with the horn, only the newest rev keeps sounding and older ones fade out.
				if(j > 0) {
					this.FadeOutAndStop(source, 0.1f);
				} else {
					source.volume = Mathf.Lerp(source.volume, Mathf.Max(source.volume, volume), response);
				}
			}
		}
		
		private void UpdateRunning(bool animated)
		{
			AudioSource source = this.FindAnySource("EngineRunning");
			VehicleMotor motor = this.Vehicle.Motor;
			Rigidbody2D vehicleBody = this.Vehicle.Rigidbody;
			RigidbodyDrag2D drag = this.Vehicle.RigidbodyDrag;
			if (!vehicleBody || !drag || !motor || !source) {
				return;
			}
			
			float motorInput = drag.IsDragging ? motor.GetInput(drag.Touch) : motor.Input;
			float motorInputPos = Mathf.Abs(motorInput);
			float drivableAreaMultiplier = Mathf.Abs(motorInput) * this.Vehicle.GetDrivableAreaMultiplier(motorInput);
			bool isRevving = (motor.State == VehicleMotorState.Gas || (drag.IsDragging && this.Vehicle.AnyWheelIsCollidingWithRoad));
			float minFx = 0.8f;
			float maxFx = 1.2f;
			float fxRange = maxFx - minFx;
			float speedFxMultiplier = Mathf.Clamp(vehicleBody.velocity.magnitude, 0.0f, 1.0f);
			float fxMultiplier = (motorInputPos + speedFxMultiplier) * 0.5f;
			// When not revving, pitch drops to 0.4, half the revving floor.
			float pitch = isRevving ? minFx + fxMultiplier * fxRange : minFx * 0.5f;
			float response = source.pitch > pitch ? 0.05f : 0.1f;
			response = animated ? response * 1.0f : 1.0f;
			source.pitch = Mathf.Lerp(source.pitch, pitch, response);

			// Keeps the running loop quiet while a rev or start clip is early in its playback; see
			// GetMinFxMultiplier.
			float minFxMultiplier = this.GetMinFxMultiplier();
			float isRevvingMultiplier = isRevving ? 1 : 0;
			// Silent unless revving; input 0.5 with an area multiplier of 1 and no rev or start
			// playing gives half the sound's gain.
			float volume = minFxMultiplier * drivableAreaMultiplier * isRevvingMultiplier * this.CalculateGain("EngineRunning");
			response = source.volume > volume ? 0.05f : 0.1f;
			response = animated ? response : 1.0f;
			source.volume = Mathf.Lerp(source.volume, volume, response);
		}
		
		private void UpdateStart(bool animated)
		{
			return;
		}
		#endregion // MonoBehaviour Functions

		/// <summary>
		/// Ignored while the newest horn has played under 0.2 s; the squish is triggered only
		/// together with a new horn.
		/// </summary>
		public void HonkHorn()
		{
			if (this.GetTimeSinceLastPlayed("Horn") > 0.2f) {
				this.PlayOnce("Horn");
				this.Vehicle.Squish.Trigger();
			}
		}

		/// <summary>
		/// Master gain times the named child's clip-set gain, e.g. 0.8 * 0.5 = 0.4; without that
		/// child or set, the master gain alone.
		/// </summary>
		private float CalculateGain(string name)
		{
			Transform child = this.transform.Find(name);
			VehicleAudioClipSet set = child ? child.GetComponent<VehicleAudioClipSet>() : null;
			if (set) {
				return this.Gain * set.Gain;
			}
			return this.Gain;
		}

		/// <summary>
		/// Progress through the clip of the playing source with the fewest elapsed samples,
		/// remapped from [min, max] to [0, 1]; 1 when nothing of that name plays. With 0.3 to 0.7,
		/// a clip at 50% gives 0.5.
		/// </summary>
		private float GetFxMultiplier(string name, float min, float max)
		{
			Transform child = this.GetComponent<Transform>().Find(name);
			float fxMultiplier = 1.0f;
			if (child) {
				AudioSource mostRecent = null;
				foreach (AudioSource source in child.GetComponents<AudioSource>()) {
					if (source && source.clip && source.isPlaying) {
						if (!mostRecent || mostRecent.timeSamples > source.timeSamples) {
							mostRecent = source;
						}
					}
				}
				if (mostRecent) {
					float timeSamples = mostRecent.timeSamples;
					float numSamples = mostRecent.clip.samples;
					float sample = Mathf.Clamp(timeSamples / numSamples, 0.0f, 1.0f);
					fxMultiplier = Mathf.Clamp((sample - min) / (max - min), 0.0f, 1.0f);
				}
			}
			return fxMultiplier;
		}

		/// <summary>
		/// The lower of EngineRev's progress over its first half and EngineStart's between 30% and
		/// 70%, so either sound early in playback lowers the result.
		/// </summary>
		private float GetMinFxMultiplier()
		{
			float engineRevFxMultiplier = this.GetFxMultiplier("EngineRev", 0.0f, 0.5f);
			float engineStartFxMultiplier = this.GetFxMultiplier("EngineStart", 0.3f, 0.3f + 0.4f);
			return Mathf.Min(engineRevFxMultiplier, engineStartFxMultiplier);
		}

		/// <summary>
		/// Playback position in seconds of the first source in FindAllSources order; Infinity when
		/// none plays or the child is missing, so every cooldown check passes.
		/// </summary>
		private float GetTimeSinceLastPlayed(string name)
		{
			AudioSource[] sources = this.FindAllSources(name);
			if (sources != null && sources.Length != 0 && sources.First().isPlaying) {
				return sources.First().time;
			}
			return Mathf.Infinity;
		}
		
		/// <summary>
		/// Uses the depth between this object and the main camera so the screen point lands on the
		/// vehicle's plane.
		/// </summary>
		private Vector3 ScreenToWorld(Vector2 point)
		{
			Camera camera = Camera.main;
			return camera.ScreenToWorldPoint(new Vector3(point.x, point.y, this.transform.position.z - camera.transform.position.z));
		}
		
		#region Sound Helper Functions
		/// <summary>
		/// Adds a source to the named child, or returns null when there is no such child;
		/// playOnAwake is cleared so it stays silent until configured.
		/// </summary>
		private AudioSource CreateSource(string name)
		{
			AudioSource source = null;
			Transform child = this.GetComponent<Transform>().Find(name);
			if (child) {
				source = child.gameObject.AddComponent<AudioSource>();
				source.playOnAwake = false;
				source.Stop();
			}
			return source;
		}
		
		private AudioSource[] FindAllSources(string name)
		{
			Transform child = this.GetComponent<Transform>().Find(name);
			if (child) {
				List<AudioSource> sources = new List<AudioSource>(child.GetComponents<AudioSource>());
				// Playing sources sort first, and among equals fewer elapsed samples come first,
				// so index 0 is the latest started playing source.
				sources.Sort((a, b) => {
					int notEquals = 0;
					notEquals = notEquals != 0 ? notEquals : b.isPlaying.CompareTo(a.isPlaying);
					notEquals = notEquals != 0 ? notEquals : a.timeSamples.CompareTo(b.timeSamples);
					return notEquals;
				});
				return sources.ToArray();
			}
			return null;
		}
		
		private AudioSource FindAnySource(string name)
		{
			Transform child = this.GetComponent<Transform>().Find(name);
			if (child) {
				return child.GetComponent<AudioSource>();
			}
			return null;
		}

		/// <summary>
		/// Prefers an idle source; if all are busy and there are three or more, the one that has
		/// played longest is stopped and reused, otherwise null lets the caller add another.
		/// </summary>
		private AudioSource FindNextSource(string name)
		{
			Transform child = this.GetComponent<Transform>().Find(name);
			if (child) {
				AudioSource[] sources = this.FindAllSources(name);
				foreach (AudioSource source in sources) {
					if (source && !source.isPlaying) {
						return source;
					}
				}
				if (sources.Length >= 3) {
					AudioSource source = sources[sources.Length - 1];
					source.Stop();
					return source;
				}
			}
			return null;
		}
		
		private AudioSource FindOrCreateAnySource(string name)
		{
			AudioSource source = null;
			if (!source) {
				source = this.FindAnySource(name);
			}
			if (!source) {
				source = this.CreateSource(name);
			}
			return source;
		}
		
		/// <summary>
		/// New sources are added only when every existing one is playing and there are fewer than
		/// three.
		/// </summary>
		private AudioSource FindOrCreateNextSource(string name)
		{
			AudioSource source = null;
			if (!source) {
				source = this.FindNextSource(name);
			}
			if (!source) {
				source = this.CreateSource(name);
			}
			return source;
		}
		
		/// <summary>
		/// One fade step per call: with response 0.1 a volume of 1 goes to 0.9, then 0.81, and
		/// stops once under 0.001.
		/// </summary>
		private void FadeOutAndStop(AudioSource source, float response)
		{
			if (source && source.isPlaying) {
				source.volume = Mathf.Lerp(source.volume, 0, response);
				if (source.volume < 0.001f) {
					source.volume = 0.0f;
					source.Stop();
				}
			}
		}

		/// <summary>
		/// Starts a looping random clip on the child's first source unless it is already playing;
		/// the Update methods set its volume.
		/// </summary>
		private AudioSource PlayLoop(string name)
		{
			AudioSource source = this.FindOrCreateAnySource(name);
			if (source && !source.isPlaying) {
				source.clip = source.GetComponent<VehicleAudioClipSet>().RandomClip;
				source.loop = true;
				source.Play();
			}
			return source;
		}
		
		/// <summary>
		/// Restarts at time 0 with a new random clip at the name's gain; the child needs a
		/// VehicleAudioClipSet.
		/// </summary>
		private AudioSource PlayOnce(string name)
		{
			AudioSource source = this.FindOrCreateNextSource(name);
			if (source) {
				source.clip = source.GetComponent<VehicleAudioClipSet>().RandomClip;
				source.loop = false;
				source.time = 0.0f;
				source.volume = this.CalculateGain(name);
				source.Play();
			}
			return source;
		}

		/// <summary>
		/// Tags the source so UpdateRev knows how to pitch it; a reused source is retagged.
		/// </summary>
		private AudioSource PlayRev(VehicleAudioRevType type)
		{
			AudioSource source = this.PlayOnce("EngineRev");
			if (source) {
				if (this.RevTypeLookup.ContainsKey(source)) {
					this.RevTypeLookup[source] = type;
				} else {
					this.RevTypeLookup.Add(source, type);
				}
			}
			return source;
		}

		private void StopAllSources()
		{
			// Includes sources on inactive children.
			foreach (AudioSource source in this.GetComponentsInChildren<AudioSource>(true)) {
				source.Stop();
			}
		}
		#endregion // Sound Helper Functions
	}
}
