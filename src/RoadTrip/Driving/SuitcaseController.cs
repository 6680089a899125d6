/*
 * A suitcase object that the player can drag, drop on the road, or throw into the scene's vehicle,
 * where it attaches to the vehicle's suitcase anchor and shrinks away. Components are looked up or
 * created lazily and cached behind properties, and every real state change goes through the State
 * setter, which restarts the "Idle" animation. FixedUpdate sets depth and keeps a standing
 * suitcase on screen; LateUpdate runs the pulse hint, scale easing, landing detection and anchor
 * following, in that order. The RigidbodyDrag2D callbacks drive the transitions, and road contact
 * is tracked through 2D collision callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RoadTrip.Physics;
using SagoEasing;
using PelneTra;
using Touch = PelneTra.Touch;

namespace RoadTrip.Driving {
	public class SuitcaseController : MonoBehaviour, IRigidbodyDragObserver2D {
		public delegate void SuitcaseEventHandler(SuitcaseController suitcase);
		/// <summary>
		/// Raised after Vehicle and State are already set, so handlers see the suitcase as
		/// attached.
		/// </summary>
		public event SuitcaseEventHandler OnConnectedToVehicle;
		/// <summary>
		/// Raised only when a vehicle was actually attached, after Vehicle is cleared.
		/// </summary>
		public event SuitcaseEventHandler OnDisconnectedFromVehicle;

		[NonSerialized] protected JalteTra.AudioSet m_AudioSet;
		[NonSerialized] protected TalsaVio.BounceScaleBehaviour m_Bounce;
		[NonSerialized] protected TalsaVio.PulseScaleBehaviour m_Pulse;
		[NonSerialized] protected SquishScaleBehaviour m_Squish;
		[NonSerialized] protected Camera m_Camera;
		[NonSerialized] protected MelvoRo.MeshAnimatorMultiplexer m_Mux;
		[NonSerialized] protected Rigidbody2D m_Rigidbody;
		[NonSerialized] protected RigidbodyDrag2D m_RigidbodyDrag;
		/// <summary>
		/// Road colliders currently touched; a destroyed collider reads as null, so readers prune
		/// it before using the count.
		/// </summary>
		[NonSerialized] protected HashSet<Collider2D> m_RoadColliders;
		[NonSerialized] protected Transform m_ScaleTransform;
		[NonSerialized] protected DrivingController m_Scene;
		[NonSerialized] protected SuitcaseState m_State;
		[NonSerialized] protected Transform m_Transform;

		public JalteTra.AudioSet AudioSet {
			get {
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<JalteTra.AudioSet>();
				return m_AudioSet;
			}
		}

		public TalsaVio.BounceScaleBehaviour Bounce {
			get {
				if (m_Bounce == null) {
					// The scale effects go on the Mux's GameObject, so they scale the animated
					// mesh while the root transform stays under physics; the component is added
					// only once and then cached.
					m_Bounce = Mux.gameObject.AddComponent<TalsaVio.BounceScaleBehaviour>();
					m_Bounce.AmplitudeInPercent = 25;
					m_Bounce.DurationInFrames = 30;
					m_Bounce.Damping = 0.3f;
					m_Bounce.Strength = 0.2f;
				}
				return m_Bounce;
			}
		}

		public Camera Camera {
			get {
				if (m_Camera == null) {
					m_Camera = Transform.root.GetComponentInChildren<Camera>();
				}
				return m_Camera;
			}
		}

		public bool IsCollidingWithRoad {
			get {
				// Pruning first keeps a road piece destroyed while in contact from leaving the
				// suitcase grounded forever.
				RemoveNullRoadColliders();
				return RoadColliders.Count > 0;
			}
		}

		public bool IsDroppingToVehicle {
			get { return State == SuitcaseState.VehicleDrop; }
		}

		public MelvoRo.MeshAnimatorMultiplexer Mux {
			get {
				if (m_Mux == null) {
					m_Mux = GetComponentInChildren<MelvoRo.MeshAnimatorMultiplexer>();
				}
				return m_Mux;
			}
		}

		public TalsaVio.PulseScaleBehaviour Pulse {
			get {
				if (m_Pulse == null) {
					m_Pulse = Mux.gameObject.AddComponent<TalsaVio.PulseScaleBehaviour>();
					m_Pulse.AmplitudeInPercent = 15;
					m_Pulse.PeriodInFrames = 45;
				}
				return m_Pulse;
			}
		}

		public float PulseTimeoutDuration { get; protected set; }

		public float PulseTimeoutElapsed { get; protected set; }

		public Rigidbody2D Rigidbody {
			get {
				if (m_Rigidbody == null) {
					m_Rigidbody = GetComponent<Rigidbody2D>();
				}
				return m_Rigidbody;
			}
		}

		public RigidbodyDrag2D RigidbodyDrag {
			get {
				if (m_RigidbodyDrag == null) {
					m_RigidbodyDrag = GetComponent<RigidbodyDrag2D>();
				}
				return m_RigidbodyDrag;
			}
		}

		/// <summary>
		/// Recreated empty on first read after OnEnable sets it to null.
		/// </summary>
		public HashSet<Collider2D> RoadColliders {
			get {
				if (m_RoadColliders == null) {
					m_RoadColliders = new HashSet<Collider2D>();
				}
				return m_RoadColliders;
			}
			protected set { m_RoadColliders = value; }
		}

		public Transform ScaleTransform {
			get {
				m_ScaleTransform = m_ScaleTransform ?? Transform.Find("Scale");
				return m_ScaleTransform;
			}
		}

		public DrivingController Scene {
			get {
				if (m_Scene == null) {
					m_Scene = GetComponentInParent<DrivingController>();
				}
				return m_Scene;
			}
		}

		public VehicleController SceneVehicle {
			get { return Scene ? Scene.Vehicle : null; }
		}

		public SquishScaleBehaviour Squish {
			get {
				if (m_Squish == null) {
					m_Squish = Mux.gameObject.AddComponent<SquishScaleBehaviour>();
					m_Squish.AmplitudeInPercent = 15;
					m_Squish.DurationInFrames = 30;
					m_Squish.Damping = 0.3f;
					m_Squish.Strength = 0.2f;
				}
				return m_Squish;
			}
		}

		/// <summary>
		/// Hooks run only on a real change, so assigning the current state again does not restart
		/// the Idle animation.
		/// </summary>
		public SuitcaseState State {
			get { return m_State; }
			protected set {
				var oldState = m_State;
				var newState = value;
				if (oldState != newState) {
					OnStateWillChange(oldState, newState);
					m_State = value;
					OnStateDidChange(oldState, newState);
				}
			}
		}

		public Transform Transform {
			get {
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		public VehicleController Vehicle { get; protected set; }

		// MonoBehaviour
		private void OnEnable() {
			// Drops contacts remembered from an earlier enable; the next read makes a fresh empty
			// set.
			RoadColliders = null;
			// Fits the box collider to the Idle animator's world bounds, with the center converted
			// into local space for the offset.
			var bounds = Mux.GetAnimator("Idle").Bounds;
			var boxCollider = GetComponent<BoxCollider2D>();
			boxCollider.offset = Transform.InverseTransformPoint(bounds.center);
			boxCollider.size = bounds.size;
		}

		private void FixedUpdate() {
			UpdateDepth();
			UpdateKeepOnScreen();
		}

		/// <summary>
		/// UpdateVehicleDrop runs before UpdateTransform, so a suitcase that connects this frame
		/// (and turns kinematic) snaps to the anchor in the same frame.
		/// </summary>
		private void LateUpdate() {
			UpdatePulse();
			UpdateScale();
			UpdateVehicleDrop();
			UpdateTransform();
		}

		private void Start() {
			InitScaleBehaviours();
			foreach (var animator in Mux.Animators) {
				var observer = animator.gameObject.AddComponent<MelvoRo.MeshAnimatorObserver>();
				observer.JumpDelegate = OnMeshAnimatorJump;
				observer.PlayDelegate = OnMeshAnimatorPlay;
				observer.StopDelegate = OnMeshAnimatorStop;
			}
			PulseTimeoutElapsed = 0;
			PulseTimeoutDuration = 1f;
			// Setting the state here also starts the Idle animation whenever this differs from the
			// default state.
			State = SuitcaseState.StandIdle;
		}

		/// <summary>
		/// Chooses z: attached sits at the anchor's z; a dropping suitcase stays in front while
		/// rising (velocity.y &gt; 0) and moves to the anchor's z once falling, so it appears to
		/// fall into the trunk; otherwise it sits at -0.04. With no scene vehicle anchor, the
		/// "rear" z is simply the current z.
		/// </summary>
		private void UpdateDepth() {
			var transform = Transform;
			var vehicleAnchor = SceneVehicle ? SceneVehicle.SuitcaseAnchor.Transform : null;
			var vehicleRearZ = vehicleAnchor ? vehicleAnchor.position.z : transform.position.z;
			var depthInFront = -0.04f;
			var oldZ = transform.position.z;
			var newZ = transform.position.z;
			if (Vehicle) {
				newZ = vehicleRearZ;
			} else if (IsDroppingToVehicle) {
				newZ = Rigidbody.velocity.y > 0 ? depthInFront : vehicleRearZ;
			} else {
				newZ = depthInFront;
			}
			if (oldZ != newZ) {
				var position = transform.position;
				position.z = newZ;
				transform.position = position;
			}
		}

		/// <summary>
		/// Only standing states are kept on screen. An off-screen suitcase is parked one width past
		/// the nearest edge with its x speed zeroed, waits there until its height is within 0.1 of
		/// the road at that spot, and is then thrown back to a spot one width inside that edge.
		/// </summary>
		private void UpdateKeepOnScreen() {
			if (State.IsStanding()) {
				var cameraTransform = Camera.GetComponent<Transform>();
				var animator = Mux.Animator;
				var rigidbody = Rigidbody;
				var transform = Transform;
				// For example, with the suitcase at x=12, the camera at x=0 and velocity.x=-3,
				// both signs are -1, so it is already returning and is left alone.
				var isFlyingTowardsCamera = Mathf.Abs(rigidbody.velocity.x) > 0 &&
					Mathf.Sign(rigidbody.velocity.x) == Mathf.Sign(cameraTransform.position.x - transform.position.x);
				var cameraBounds = new Bounds {
					min= Camera.ViewportToWorldPoint(new Vector3(0, 0, transform.position.z - cameraTransform.position.z)),
					max = Camera.ViewportToWorldPoint(new Vector3(1, 1, transform.position.z - cameraTransform.position.z))
				};
				// Gives the box a depth of 1 so it can intersect the flat suitcase bounds at the
				// same z.
				cameraBounds.size += Vector3.forward;
				var suitcaseBounds = animator.Bounds;
				if (animator && !isFlyingTowardsCamera && !cameraBounds.Intersects(suitcaseBounds)) {
					var suitcaseOffset = transform.position - suitcaseBounds.center;
					var offCameraPosition = GetNearestOffCameraPosition(cameraBounds, suitcaseBounds, suitcaseOffset);
					var onCameraPosition = GetNearestOnCameraPosition(cameraBounds, suitcaseBounds, suitcaseOffset);
					var position = transform.position;
					position.x = offCameraPosition.x;
					var velocity = Rigidbody.velocity;
					velocity.x = 0;
					rigidbody.velocity = velocity;
					transform.position = position;
					// Only x was moved; gravity settles y over later physics steps before the
					// throw happens.
					if (Mathf.Abs(transform.position.y - offCameraPosition.y) > 0.1f) {
						return;
					}
					transform.position = offCameraPosition;
					Rigidbody.velocity = GetThrowVelocity(offCameraPosition, onCameraPosition, 0.5f);
				}
			}
		}

		/// <summary>
		/// Hints that the suitcase should be loaded when the driver has a vehicle and the suitcase
		/// rests on the road, unattached, undragged and not dropping. Time builds up only while not
		/// pulsing, and the pulse starts once it passes PulseTimeoutDuration (1 s from Start). Any
		/// frame failing the conditions resets the timer and stops the pulse.
		/// </summary>
		private void UpdatePulse() {
			var shouldBeginPulse = Scene.Driver.Vehicle != null &&
			                       Vehicle == null &&
			                       !RigidbodyDrag.IsDragging &&
			                       !IsDroppingToVehicle &&
			                       IsCollidingWithRoad;
			if (shouldBeginPulse && !IsPulsing) {
				if (PulseTimeoutElapsed > PulseTimeoutDuration) {
					TriggerPulse();
				} else {
					PulseTimeoutElapsed += Time.deltaTime;
				}
			}
			if (!shouldBeginPulse) {
				PulseTimeoutElapsed = 0;
			}
			if (!shouldBeginPulse && IsPulsing) {
				StopPulse();
			}
		}

		/// <summary>
		/// Steps halfway toward the target each frame: from 1 toward 1.25 this gives 1.125, 1.1875
		/// and so on. An attached suitcase is left at whatever scale the coroutine produced, and
		/// nothing here runs while a coroutine owns the scale.
		/// </summary>
		private void UpdateScale() {
			if (!ScaleAsyncIsRunning) {
				var scaleTransform = ScaleTransform;
				if (RigidbodyDrag.IsDragging) {
					scaleTransform.localScale = Vector3.Lerp(scaleTransform.localScale, Vector3.one * 1.25f, 0.5f);
				} else if (!Vehicle) {
					scaleTransform.localScale = Vector3.Lerp(scaleTransform.localScale, Vector3.one, 0.5f);
				}
			}
		}

		private void UpdateTransform() {
			var transform = Transform;
			// Kinematic bodies ignore physics, so the pose is copied from the anchor each frame.
			if (Vehicle && Rigidbody.isKinematic) {
				var vehicleAnchorTransform = Vehicle.SuitcaseAnchor.Transform;
				transform.position = vehicleAnchorTransform.position;
				transform.rotation = vehicleAnchorTransform.rotation;
			}
		}

		/// <summary>
		/// Lands a dropping suitcase once it is falling and below the anchor. ConnectToVehicle
		/// moves the state to VehicleIdle, so this fires once per drop.
		/// </summary>
		private void UpdateVehicleDrop() {
			if (State == SuitcaseState.VehicleDrop && SceneVehicle && !Vehicle) {
				if (Rigidbody.velocity.y < 0) {
					if (Transform.position.y < SceneVehicle.SuitcaseAnchor.transform.position.y) {
						ConnectToVehicle(SceneVehicle);
						TriggerSquish();
						AudioSet.Play("In Trunk");
					}
				}
			}
		}

		// Coroutines
		private bool ScaleAsyncIsRunning { get; set; }

		/// <summary>
		/// Name-based StopCoroutine only stops coroutines started by name, as ConnectToVehicle
		/// does. The flag is reset here because a stopped coroutine never reaches its own reset.
		/// </summary>
		private void StopScaleAsync() {
			StopCoroutine("ScaleDownAsync");
			StopCoroutine("ScaleUpAsync");
			ScaleAsyncIsRunning = false;
		}

		private IEnumerator ScaleDownAsync() {
			var transform = ScaleTransform;
			var initial = transform.localScale;
			var target = Vector3.zero;
			var elapsed = 0f;
			var duration = 0.75f;
			var time = 0f;
			ScaleAsyncIsRunning = true;
			// Clamping holds time at 1 when the last frame overshoots; the assignment after the
			// loop then lands exactly on the target.
			while (elapsed < duration) {
				elapsed += Time.deltaTime;
				time = Mathf.Clamp(elapsed / duration, 0, 1);
				transform.localScale = Elastic.EaseIn(initial, target, time, 2.0f, 0.7f);
				yield return null;
			}
			transform.localScale = target;
			ScaleAsyncIsRunning = false;
		}

		private IEnumerator ScaleUpAsync() {
			var transform = ScaleTransform;
			var initial = transform.localScale;
			var target = Vector3.one;
			var elapsed = 0f;
			var duration = 2f;
			var time = 0f;
			ScaleAsyncIsRunning = true;
			while (elapsed < duration) {
				elapsed += Time.deltaTime;
				time = Mathf.Clamp(elapsed / duration, 0, 1);
				transform.localScale = Cubic.EaseOut(initial, target, time);
				yield return null;
			}
			transform.localScale = target;
			ScaleAsyncIsRunning = false;
		}

		// MeshAnimatorObserver delegates
		private void OnMeshAnimatorJump(MelvoRo.MeshAnimator animator) { }

		private void OnMeshAnimatorPlay(MelvoRo.MeshAnimator animator) { }

		private void OnMeshAnimatorStop(MelvoRo.MeshAnimator animator) {
			if (!animator.IsComplete) {
				return;
			}
		}

		// IRigidbodyDragObserver2D
		public void OnDragBegan2D(RigidbodyDrag2D drag) {
			// Disconnecting does nothing when unattached; it may set StandIdle, which the next
			// line overrides with StandDrag.
			AudioSet.Play("Pick Up");
			TriggerBounce();
			DisconnectFromVehicle(Vehicle);
			State = SuitcaseState.StandDrag;
		}

		public void OnDragMoved2D(RigidbodyDrag2D drag) { }

		public void OnDragEnded2D(RigidbodyDrag2D drag) {
			// A release with almost no movement counts as a tap and throws the suitcase straight
			// at the vehicle.
			if (IsTap(drag.Touch)) {
				ThrowIntoSceneVehicle();
				return;
			}
			if (IsCollidingWithRoad) {
				State = SuitcaseState.StandIdle;
				AudioSet.Play("On Ground");
				TriggerSquish();
			} else {
				State = SuitcaseState.StandDrop;
			}
			// Runs after the landing state is chosen, so a release above the vehicle with an
			// acceptable speed replaces that state with VehicleDrop and a throw velocity.
			CheckVehicleDrop();
		}

		public void OnDragCancelled2D(RigidbodyDrag2D drag) { }

		// On Ground Detection
		private void OnCollisionEnter2D(Collision2D collision) {
			// Only contacts with the Road layer count; the squish plays only when landing from a
			// drop.
			if (collision.gameObject.layer == LayerMask.NameToLayer("Road")) {
				RoadColliders.Add(collision.collider);
				RemoveNullRoadColliders();
				AudioSet.Play("On Ground");
				if (State == SuitcaseState.StandDrop) {
					TriggerSquish();
				}
			}
		}

		private void OnCollisionExit2D(Collision2D collision) {
			if (RoadColliders.Contains(collision.collider)) {
				RoadColliders.Remove(collision.collider);
				RemoveNullRoadColliders();
			}
		}

		private void RemoveNullRoadColliders() {
			RoadColliders.RemoveWhere(collider => collider == null);
		}

		// Vehicle
		public void ConnectToVehicle(VehicleController vehicle) {
			// Kinematic stops gravity and collisions from moving it, and drag is disabled while
			// attached. Any running scale coroutine is stopped first so two coroutines never fight
			// over localScale.
			Rigidbody.isKinematic = true;
			RigidbodyDrag.enabled = false;
			State = SuitcaseState.VehicleIdle;
			Vehicle = vehicle;
			StopScaleAsync();
			StartCoroutine("ScaleDownAsync");
			if (OnConnectedToVehicle != null) {
				OnConnectedToVehicle(this);
			}
		}

		public void DisconnectFromVehicle(VehicleController vehicle) {
			if (Vehicle) {
				Rigidbody.isKinematic = false;
				RigidbodyDrag.enabled = true;
				State = RigidbodyDrag.IsDragging ? SuitcaseState.StandDrag : SuitcaseState.StandIdle;
				Vehicle = null;
				if (OnDisconnectedFromVehicle != null) {
					OnDisconnectedFromVehicle(this);
				}
			}
		}

		/// <summary>
		/// Restores an already-packed suitcase: it attaches, then skips the shrink animation and
		/// jumps straight to zero scale.
		/// </summary>
		public void OnRestoreSavedTrip(DrivingController scene) {
			ConnectToVehicle(scene.Vehicle);
			RigidbodyDrag.enabled = false;
			StopScaleAsync();
			ScaleTransform.localScale = Vector3.zero;
		}

		public void OnVehicleDidChange(IVehicle oldVehicle, IVehicle newVehicle) {
			// The `as` casts give null for vehicles that are not VehicleController, so only a
			// suitcase on the outgoing vehicle is moved over.
			if (Vehicle && Vehicle == oldVehicle as VehicleController) {
				DisconnectFromVehicle(oldVehicle as VehicleController);
				ConnectToVehicle(newVehicle as VehicleController);
			}
		}

		// SuitcaseController
		private void OnStateWillChange(SuitcaseState oldState, SuitcaseState newState) { }

		/// <summary>
		/// Every state change restarts the Idle animator from time 0.
		/// </summary>
		private void OnStateDidChange(SuitcaseState oldState, SuitcaseState newState) {
			Mux.Play(Mux.GetAnimator("Idle"), 0);
		}

		// Vehicle Drop
		private bool CheckVehicleDrop() {
			if (!Vehicle && SceneVehicle && SceneVehicle.SuitcaseAnchor) {
				var vehicleSuitcaseTransform = SceneVehicle.SuitcaseAnchor.Transform;
				var selfTransform = Transform;
				var selfPosition = (Vector2) selfTransform.position;
				var velocity = GetThrowVelocity(selfTransform.position, vehicleSuitcaseTransform.position, 0.75f);
				if (CheckVehicleDropPosition(SceneVehicle, selfPosition) && CheckVehicleDropVelocity(velocity)) {
					Rigidbody.velocity = velocity;
					State = SuitcaseState.VehicleDrop;
					return true;
				}
			}
			return false;
		}

		private bool CheckVehicleDropPosition(VehicleController vehicle, Vector2 position) {
			if (Mux && Mux.Animator) {
				var selfBounds = Mux.Animator.Bounds;
				// Both boxes get a depth of 1 and share the suitcase's z, so only x and y decide
				// the overlap. The vehicle box is also stretched 100 units tall, so height above
				// the vehicle hardly matters.
				selfBounds.size += Vector3.forward;
				var vehicleBounds = vehicle.Bounds;
				vehicleBounds.center = new Vector3(vehicleBounds.center.x, vehicleBounds.center.y, selfBounds.center.z);
				vehicleBounds.size += Vector3.up*100;
				vehicleBounds.size += Vector3.forward;
				return selfBounds.Intersects(vehicleBounds);
			}
			return false;
		}

		/// <summary>
		/// Accepts when the suitcase is nearly still horizontally (|x| &lt; 0.5), or moving under 3
		/// in the same direction as the needed throw. For example, current x=2 and needed x=1
		/// passes, while current x=2 and needed x=-1 fails.
		/// </summary>
		private bool CheckVehicleDropVelocity(Vector2 velocity) {
			var currentVelocity = Rigidbody.velocity;
			if (Mathf.Abs(currentVelocity.x) < 0.5f) {
				return true;
			}
			if (Mathf.Abs(currentVelocity.x) < 3f && Mathf.Sign(velocity.x) == Mathf.Sign(currentVelocity.x)) {
				return true;
			}
			return false;
		}

		// Off Camera
		private Vector3 GetNearestOffCameraPosition(Bounds cameraBounds, Bounds suitcaseBounds, Vector3 suitcaseOffset) {
			var position = suitcaseBounds.center;
			if (suitcaseBounds.center.x > cameraBounds.center.x) {
				position.x = cameraBounds.max.x + suitcaseBounds.size.x;
			} else {
				position.x = cameraBounds.min.x - suitcaseBounds.size.x;
			}
			position.y = GetRoadPositionAt(position.x).y + suitcaseBounds.extents.y;
			return position + suitcaseOffset;
		}

		/// <summary>
		/// Mirror of the off-camera spot: one width inside the same edge, also resting on the road.
		/// </summary>
		private Vector3 GetNearestOnCameraPosition(Bounds cameraBounds, Bounds suitcaseBounds, Vector3 suitcaseOffset) {
			var position = suitcaseBounds.center;
			if (suitcaseBounds.center.x > cameraBounds.center.x) {
				position.x = cameraBounds.max.x - suitcaseBounds.size.x;
			} else {
				position.x = cameraBounds.min.x + suitcaseBounds.size.x;
			}
			position.y = GetRoadPositionAt(position.x).y + suitcaseBounds.extents.y;
			return position + suitcaseOffset;
		}

		// Projectile
		private Vector2 GetRoadPositionAt(float x) {
			const string ROAD = "Road";
			const float limit = float.PositiveInfinity;
			var center = new Vector2(x, 1000);
			var direction = new Vector2(0, -1);
			// Casts straight down from y=1000 over an unlimited distance against the Road layer
			// only; a miss returns y = negative infinity.
			var hit = Physics2D.Raycast(center, direction, limit, 1 << LayerMask.NameToLayer(ROAD));
			return hit.collider ? hit.point : new Vector2(x, float.NegativeInfinity);
		}

		/// <summary>
		/// Ballistic solve: h is the apex height above the start, equal to clearance plus any rise
		/// to the target, and vF is the upward speed that reaches that apex. t is the rise time
		/// plus the fall time from the apex down to the target. With gravity 10, start (0,0),
		/// target (3,1) and clearance 0.75: h=1.75, vF≈5.92, t≈0.592+0.387=0.979, so vX≈3.06.
		/// </summary>
		private Vector2 GetThrowVelocity(Vector2 current, Vector2 target, float clearance) {
			var deltaX = target.x - current.x;
			var deltaY = target.y - current.y;
			var h = clearance - Mathf.Min(-deltaY, 0);
			var a = Mathf.Abs(Physics2D.gravity.y);
			var vF = Mathf.Sqrt(2 * a * h);
			var t = vF / a + Mathf.Sqrt(2 * (h - deltaY) / a);
			var vX = deltaX / t;
			return new Vector2(vX, vF);
		}

		private bool IsTap(Touch touch) {
			// Turns DistanceMovedInPixels into world units by measuring it as a horizontal screen
			// offset from the touch.
			var rightPosition = (Vector2) ScreenToWorldPoint(touch.Position + Vector2.right*touch.DistanceMovedInPixels);
			var previousPosition = (Vector2) ScreenToWorldPoint(touch.PreviousPosition);
			var currentPosition = (Vector2) ScreenToWorldPoint(touch.Position);
			var distanceToPrevious = (previousPosition - currentPosition).magnitude;
			var distanceToRight = (rightPosition - currentPosition).magnitude;
			// A tap needs under 0.1 world units of movement since the previous position and under
			// 0.3 of total movement, both measured at the suitcase's depth.
			return distanceToPrevious < 0.1f && distanceToRight < 0.3f;
		}

		private Vector3 ScreenToWorldPoint(Vector3 screenPoint) {
			var point = screenPoint;
			// Using the suitcase-to-camera distance as z makes the result land on the suitcase's
			// own plane.
			point.z = Transform.position.z - Camera.transform.position.z;
			point = Camera.ScreenToWorldPoint(point);
			return point;
		}

		/// <summary>
		/// Unlike CheckVehicleDrop, this throws without checking position or current speed.
		/// </summary>
		private bool ThrowIntoSceneVehicle() {
			if (!Vehicle && SceneVehicle && SceneVehicle.SuitcaseAnchor) {
				var vehicleSuitcaseTransform = SceneVehicle.SuitcaseAnchor.Transform;
				var selfTransform = Transform;
				var velocity = GetThrowVelocity(selfTransform.position, vehicleSuitcaseTransform.position, 0.75f);
				Rigidbody.velocity = velocity;
				State = SuitcaseState.VehicleDrop;
				return true;
			}
			return false;
		}

		// Scale
		private bool IsBouncing {
			// These read the fields, not the properties, so checking a state never creates a
			// component.
			get { return m_Bounce && m_Bounce.enabled; }
		}

		private bool IsPulsing {
			get { return m_Pulse && m_Pulse.enabled; }
		}

		private bool IsSquishing {
			get { return m_Squish && m_Squish.enabled; }
		}

		/// <summary>
		/// Reading each property creates its component; each is then initialised and disabled until
		/// triggered.
		/// </summary>
		private void InitScaleBehaviours() {
			Bounce.Init();
			Bounce.enabled = false;
			Pulse.Init();
			Pulse.enabled = false;
			Squish.Init();
			Squish.enabled = false;
		}

		private void StopScaleBehaviours() {
			StopBounce();
			StopPulse();
			StopSquish();
		}

		private void StopBounce() {
			if (IsBouncing) {
				Bounce.enabled = false;
				// Restores the scale captured by Init so a stopped effect does not leave the mesh
				// mid-scale.
				Bounce.transform.localScale = Bounce.InitialScale;
			}
		}

		private void StopPulse() {
			if (IsPulsing) {
				Pulse.enabled = false;
				Pulse.transform.localScale = Pulse.InitialScale;
			}
		}

		private void StopSquish() {
			if (IsSquishing) {
				Squish.Stop();
			}
		}

		/// <summary>
		/// Each trigger stops the other two effects, so only one of them drives the mesh scale at a
		/// time.
		/// </summary>
		private void TriggerBounce() {
			StopPulse();
			StopSquish();
			Bounce.Trigger();
		}

		private void TriggerPulse() {
			StopBounce();
			StopSquish();
			Pulse.enabled = true;
		}

		private void TriggerSquish() {
			StopBounce();
			StopPulse();
			if (Mux && Mux.Animator) {
				var bounds = Mux.Animator.Bounds;
				var bottomCenter = new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
				// Pins the squish to the bottom center of the animator bounds, converted into the
				// squish object's local space, so the mesh compresses toward the ground.
				Squish.LocalBottom = Squish.transform.InverseTransformPoint(bottomCenter);
			}
			Squish.Trigger();
		}
		
	}
}
