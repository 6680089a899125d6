/*
 * Drives an item through a packing state machine. The item waits, is dragged, is dropped or
 * packed, folds, lands on top of the suitcase contents, moves down, and is finally hidden.
 * SetState runs each state's entry actions once, and Update runs that state's per-frame motion and
 * scaling. Packing motion is done by hand on a kinematic body: a ballistic arc into the suitcase,
 * then linear moves to its top and second positions. Items with both normal and folded visuals
 * swap them during the fold. Other items scale uniformly toward TargetScale instead.
 */
namespace RoadTrip.Packing
{
	using System;
	using System.Collections.Generic;

	using UnityEngine;

	using JalteTra;
	using RoadTrip.Physics;

	public class PackableObject : RigidbodyDrag2D
	{
		/// <summary>
		/// InitializeObjectType matches the "Clothing" and "Accessory" prefixes of these names
		/// against the GameObject name.
		/// </summary>
		public enum PackableObjectType
		{
			Unknown = 0,
			ClothingBathingSuit = 1,
			ClothingDress = 2,
			ClothingJacket = 3,
			ClothingPants = 4,
			ClothingShorts = 5,
			ClothingSocks = 6,
			ClothingUnderwear = 7,
			AccessoryApple = 50,
			AccessoryBall = 51,
			AccessoryBalloon = 52,
			AccessoryBear = 53,
			AccessoryBoot = 54,
			AccessoryCake = 55,
			AccessoryCamera = 56,
			AccessoryCheese = 57,
			AccessoryCowboyHat = 58,
			AccessoryFishBowl = 59,
			AccessoryFlippers = 60,
			AccessoryMap = 61,
			AccessoryPlant = 62,
			AccessoryPoolToy = 63,
			AccessorySunblock = 64,
			AccessorySunglasses = 65,
			AccessorySunhat = 66,
			AccessoryToast = 67,
			AccessoryToothbrush = 68,
			AccessoryYarn = 69,
		}

		/// <summary>
		/// IsOutOfSuitcase relies on this numeric order, treating Waiting through Fold (1 to 5) as
		/// outside the suitcase, so reordering the values changes its meaning.
		/// </summary>
		public enum State
		{
			Unknown = 0,
			Waiting = 1,
			Dragging = 2,
			Dropped = 3,
			BeginPacking = 4,
			Fold = 5,
			TopOfSuitcase = 6,
			MoveDownInSuitcase = 7,
			Hide = 8,
		}

		#region Exposed Properties

		[SerializeField]
		protected PackableObjectType m_objectType;

		[SerializeField]
		protected GameObject m_normalVisuals;

		[SerializeField]
		protected GameObject m_foldedVisuals;

		[SerializeField]
		protected float m_clearance;

		#endregion

		#region Local variables

		private Transform m_transform;
		private Rigidbody2D m_rigidbody;
		private Renderer m_renderer;
		private Suitcase m_suitcase;
		/// <summary>
		/// Shared by MoveTowards, where it is SmoothDamp's running velocity, and by the ballistic
		/// fold, where entering Fold overwrites it with a throw velocity.
		/// </summary>
		private Vector3 m_kinematicVelocity;
		private float m_kinematicAngularVelocity;
		/// <summary>
		/// Running velocity for the SmoothDamp scale animation in UpdateScaling.
		/// </summary>
		protected Vector3 m_scaleVelocity;
		private AudioSet m_AudioSet;

		#endregion

		/// <summary>
		/// 0.0001 squared means a position counts as reached within 0.01 world units.
		/// </summary>
		private const float MAX_DIST_SQR = 0.0001f;
		/// <summary>
		/// Degrees, because Rotation reads eulerAngles.z.
		/// </summary>
		private const float MAX_DELTA_ANGLE = 0.5f;
		/// <summary>
		/// World units per second for MoveTowardsLinear.
		/// </summary>
		private const float LINEAR_SPEED = 4f;
		private const float MAX_TOUCH_DISTANCE = 10f;

		#region Public Properties

		public PackableObjectType ObjectType
		{
			get { return m_objectType; }
			protected set { m_objectType = value; }
		}

		protected GameObject NormalVisuals
		{
			get { return m_normalVisuals; }
		}

		protected GameObject FoldedVisuals
		{
			get { return m_foldedVisuals; }
		}

		protected float Clearance
		{
			// Takes the smallest of the configured clearance, the rendered height and 0.5. With a
			// clearance of 0.25, a 0.4-high item gets 0.25 and a 0.1-high item gets 0.1.
			get { return Mathf.Min(m_clearance, Renderer.bounds.size.y, 0.5f); }
		}

		public Vector3 Position
		{
			get { return Transform.position; }
			set { Transform.position = value; }
		}

		public float Z
		{
			get { return Transform.position.z; }
			set
			{
				// Writes only on a real change, leaving x and y untouched.
				if (Z != value)
				{
					Vector3 position = Position;
					position.z = value;
					Position = position;
				}
			}
		}

		public float Rotation
		{
			get { return Transform.eulerAngles.z; }
			// Zeroes the x and y rotation, so the item only turns in the 2D plane.
			set { Transform.eulerAngles = new Vector3(0, 0, value); }
		}

		public Rigidbody2D Rigidbody
		{
			get
			{
				if (!m_rigidbody)
				{
					m_rigidbody = GetComponent<Rigidbody2D>();
				}
				return m_rigidbody;
			}
		}

		public Renderer Renderer
		{
			get
			{
				if (!m_renderer)
				{
					m_renderer = GetComponentInChildren<Renderer>();
				}
				return m_renderer;
			}
			// Setting null makes the next read search the children again. After the visuals are
			// swapped, this picks up the renderer of whichever visuals are now active, since
			// GetComponentInChildren skips inactive objects by default.
			set { m_renderer = value; }
		}

		protected bool WasDropped { get; set; }

		public State CurrentState { get; protected set; }

		protected float CurrentStateStartTime { get; set; }

		public float CurrentStateTime
		{
			get { return Time.time - CurrentStateStartTime; }
		}

		public Suitcase Suitcase
		{
			get
			{
				if (!m_suitcase)
				{
					// Searches from the hierarchy root, so the suitcase only needs to share the
					// item's root.
					m_suitcase = Transform.root.GetComponentInChildren<Suitcase>();
				}
				return m_suitcase;
			}
		}

		public Vector3 TopOfContents
		{
			get
			{
				Vector3 position = Suitcase.TopOfContents;
				// Lifts the item by half its rendered height so its bottom edge rests on the
				// contents.
				position.y += Renderer.bounds.extents.y;
				return position;
			}
		}

		public Vector3 TopOfSuitcase
		{
			get
			{
				Vector3 position = Suitcase.TopOfSuitcase;
				// Sits the item so its top is Clearance above the suitcase top.
				position.y = position.y + Clearance - Renderer.bounds.extents.y;
				return position;
			}
		}

		public Vector3 SecondPosition
		{
			get
			{
				Vector3 position = Suitcase.SecondPosition;
				position.y -= Renderer.bounds.extents.y;
				return position;
			}
		}

		public virtual bool IsAttached
		{
			get { return false; }
		}

		public bool IsWaiting
		{
			get { return CurrentState == State.Waiting; }
		}

		public bool IsOutOfSuitcase
		{
			get { return CurrentState >= State.Waiting && CurrentState <= State.Fold; }
		}

		protected Vector3 InitialScale { get; set; }

		public Vector3 TargetScale { get; protected set; }

		public float FoldedScale
		{
			get
			{
				// Width is divided by localScale.x to get the unscaled width. For example, an item
				// 3 units wide at scale 1 with a maximum width of 2 gets 2 / 3, about 0.67, while
				// anything narrower than the maximum keeps 1.
				if (Renderer.bounds.size.x / Transform.localScale.x < Suitcase.MaxItemWidth)
				{
					return 1f;
				}
				return Suitcase.MaxItemWidth / (Renderer.bounds.size.x / Transform.localScale.x);
			}
		}

		public bool CanFold
		{
			get { return NormalVisuals && FoldedVisuals; }
		}

		public bool IsInHotspot
		{
			get { return Suitcase.IsInHotspot(Position) && !Suitcase.SuitcaseLid.IsPartiallyClosed; }
		}

		protected float AnimationTime
		{
			// Runs at double speed, so 0.25 of animation time is 0.125 seconds.
			get { return (Time.time - CurrentStateStartTime) * 2f; }
		}

		protected virtual Transform ScalingTransform
		{
			get
			{
				// For items that fold, the active visuals child is scaled and the root keeps its
				// scale.
				if (CanFold)
				{
					if (FoldedVisuals.activeInHierarchy)
					{
						return FoldedVisuals.transform;
					}
					return NormalVisuals.transform;
				}
				return Transform;
			}
		}

		public AudioSet AudioSet
		{
			get
			{
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
				return m_AudioSet;
			}
		}

		#endregion

		#region Unity Methods

		protected virtual void Start()
		{
			// InitialScale is captured before non-folding items are shrunk to 0.25. Entering
			// Waiting then sets that initial scale as the target, so the item grows back into
			// view.
			InitialScale = Transform.localScale;
			TargetScale = InitialScale;

			if (NormalVisuals == null || FoldedVisuals == null)
			{
				Transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
			}

			// CurrentState starts as Unknown, so this transition always runs its Waiting entry
			// actions.
			SetState(State.Waiting);
		}

		protected void Update()
		{
			// Scaling runs every frame before the state logic, in every state.
			UpdateScaling();

			switch (CurrentState)
			{
				case State.Unknown:
					// If state is unknown, do nothing.
					break;

				case State.Waiting:
					// If waiting, do nothing.
					break;

				case State.Dragging:
					// While dragging, rotate upright.
					if (!IsAttached)
					{
						RotateTowards(0f);
					}
					PackingSceneController.KeepAlive();
					break;

				case State.Dropped:
					if (!Renderer.isVisible)
					{
						Destroy(gameObject);
						// Returning right away skips any further work on an object that is being
						// destroyed.
						return;
					}
					break;

				case State.BeginPacking:
					// Move to the folding position inside the suitcase.
					MoveTowards(Suitcase.FoldingPosition);
					RotateTowards(0f);
					if (IsAtFoldingPosition())
					{
						SetState(State.Fold);
					}
					PackingSceneController.KeepAlive();
					break;

				case State.Fold:
					RotateTowards(0f);
					UpdatePosition();
					// Lands once the item has fallen to or below the contents top while moving
					// downward. It snaps to that height, and MoveInstant keeps the current z, so
					// the 0 given here is ignored.
					if (Position.y <= TopOfContents.y && m_kinematicVelocity.y < 0f)
					{
						MoveInstant(new Vector3(Position.x, TopOfContents.y, 0f));
						SetState(State.TopOfSuitcase);
					}
					else if (IsAtTopOfContents())
					{
						SetState(State.TopOfSuitcase);
					}
					PackingSceneController.KeepAlive();
					break;

				case State.TopOfSuitcase:
					MoveTowardsLinear(TopOfSuitcase);
					RotateTowards(0f);
					if (IsAtTopOfSuitcase())
					{
						// Runs every frame while the item is at the top.
						Suitcase.ClearOfOpening(this);
					}
					break;

				case State.MoveDownInSuitcase:
					MoveTowardsLinear(SecondPosition);
					RotateTowards(0f);
					if (IsAtSecondPosition())
					{
						SetState(State.Hide);
					}
					break;

				case State.Hide:
					// If hidden, do nothing.
					break;
			}
		}

		protected override void Reset()
		{
			base.Reset();

			m_clearance = 0.25f;
		}

		#endregion

		public void MoveDown()
		{
			AudioSet.Play("Down");
			SetState(State.MoveDownInSuitcase);
		}

		public void MoveUp()
		{
			SetState(State.TopOfSuitcase);
		}

		protected virtual void SetState(State newState)
		{
			// An attached item cannot be dropped, so it goes back to waiting on its joint instead.
			if (newState == State.Dropped && IsAttached)
			{
				newState = State.Waiting;
			}

			// Repeated requests are ignored, so entry actions, the state timer and sounds fire
			// only once per change.
			if (newState == CurrentState)
			{
				return;
			}

			CurrentState = newState;
			CurrentStateStartTime = Time.time;
			PackingSceneController.KeepAlive();

			switch (CurrentState)
			{
				case State.Unknown:
					// Do nothing
					break;

				case State.Waiting:
					TargetScale = InitialScale;
					if (CanFold)
					{
						Renderer = null;
						NormalVisuals.SetActive(true);
						FoldedVisuals.SetActive(false);
					}
					else
					{
						AudioSet.Play("Pop");
					}
					break;

				case State.Dragging:
					// Pulls the item in front of the suitcase and hands it to the physics engine
					// while it is dragged.
					SetInFrontOfSuitcase();
					PackingSceneController.Current.JinjaLookAt(Transform, true);
					Rigidbody.bodyType = RigidbodyType2D.Dynamic;
					break;

				case State.Dropped:
					if (IsInHotspot)
					{
						// A drop inside the hotspot starts packing right away, and the drop sound
						// plays only outside it.
						SetState(State.BeginPacking);
					}
					if (!IsInHotspot)
					{
						AudioSet.Play("Drop");
					}
					break;

				case State.BeginPacking:
					Suitcase.InOpening(this);
					// Packing motion is applied by hand, so the body must stop reacting to
					// physics.
					Rigidbody.bodyType = RigidbodyType2D.Kinematic;
					SetBehindSuitcase();
					// Packing goes straight on into Fold, and the throw is set up in Fold's entry
					// actions.
					SetState(State.Fold);
					break;

				case State.Fold:
					if (!CanFold)
					{
						// Items without folded visuals shrink to fit the suitcase width instead.
						float scale = FoldedScale;
						TargetScale = new Vector3(scale, scale, scale);
					}
					// Sets how far the arc's peak rises above the current position: 0.1 inside the
					// hotspot, otherwise enough to clear the contents top by 0.5 and the current
					// height by 0.1. For example, at y 1 with contents at y 2 this gives max(2.5,
					// 1.1) - 1 = 1.5.
					float clearance = IsInHotspot ? 0.1f : Mathf.Max(TopOfContents.y + 0.5f, Position.y + 0.1f) - Position.y;
					m_kinematicVelocity = GetThrowVelocity(Position, TopOfContents, clearance);
					AudioSet.Play("Fold");
					break;

				case State.TopOfSuitcase:
					AudioSet.Play("Land");
					// Reactivates the object, which Hide turns off, so an item moved back up is
					// visible again.
					gameObject.SetActive(true);
					Suitcase.Add(this);
					PackingSceneController.Current.JinjaStopLookingAt(Transform);
					break;

				case State.MoveDownInSuitcase:
					Suitcase.ClearOfOpening(this);
					break;

				case State.Hide:
					Suitcase.ClearOfOpening(this);
					gameObject.SetActive(false);
					break;
			}
		}

		public void InstantPack()
		{
			// A BeginPacking item falls through into the Fold block below, so both starting states
			// end on top of the suitcase with no animation.
			if (CurrentState == State.BeginPacking)
			{
				MoveInstant(TopOfSuitcase);
				Rotation = 0f;
				SetState(State.Fold);
			}

			if (CurrentState == State.Fold)
			{
				ToggleFolded();
				if (!CanFold)
				{
					Transform scalingTransform = ScalingTransform;
					// Applies the target scale directly instead of waiting for SmoothDamp.
					if (scalingTransform.localScale != TargetScale)
					{
						scalingTransform.localScale = TargetScale;
					}
				}
				MoveInstant(TopOfSuitcase);
				Rotation = 0f;
				SetState(State.TopOfSuitcase);
				Suitcase.ClearOfOpening(this);
			}
		}

		public void InstantMoveDown()
		{
			if (CurrentState == State.TopOfSuitcase)
			{
				// An item already at the top is only snapped into place and keeps its state.
				MoveInstant(TopOfSuitcase);
			}
			else if (CurrentState == State.MoveDownInSuitcase)
			{
				if (!CanFold)
				{
					Transform scalingTransform = ScalingTransform;
					if (scalingTransform.localScale != TargetScale)
					{
						scalingTransform.localScale = TargetScale;
					}
				}
				MoveInstant(SecondPosition);
				Rotation = 0f;
				SetState(State.Hide);
			}
		}

		#region Animation

		protected virtual void UpdateScaling()
		{
			if (CurrentState == State.Fold && CanFold)
			{
				float time = AnimationTime;
				if (time < 0.25f)
				{
					// The first 0.125 seconds flatten the normal visuals from 1 down to 0.625 in
					// y.
					float scaleY = 1f - 1.5f * time;
					Vector3 normalVisualsScale = new Vector3(1f, scaleY, 1f);
					NormalVisuals.transform.localScale = normalVisualsScale;
				}
				else
				{
					ToggleFolded();
					time = time - 0.25f;
					// A decaying wobble that reaches zero when time reaches 1. For example, at
					// time 0.25 it gives sin(pi / 2) * 0.5 * 0.75 = 0.375, so the scale is (1.375,
					// 0.625).
					float scaleDiff = Mathf.Sin(time * 2f * Mathf.PI) * 0.5f * Mathf.Max(0f, 1f - time);
					float scaleXWide = 1f + scaleDiff;
					float scaleYWide = 1f - scaleDiff;
					Vector3 foldedVisualsScale = new Vector3(scaleXWide, scaleYWide, 1f);
					FoldedVisuals.transform.localScale = foldedVisualsScale;
				}
			}
			else if (CurrentState == State.TopOfSuitcase && CanFold)
			{
				// One squash cycle over 0.4 seconds of the landing state.
				float time = CurrentStateTime * 2.5f;
				if (time <= 1f)
				{
					float scaleDiff = Mathf.Sin(time * 2f * Mathf.PI) * 0.5f;
					float scaleXWide = 1f + 0.5f * scaleDiff;
					float scaleYWide = 1f - scaleDiff;
					Vector3 scale = new Vector3(scaleXWide, scaleYWide, 1f);
					Transform scalingTransform = FoldedVisuals.transform;
					float renderHeight = Renderer.bounds.extents.y;
					float currentScaleY = scalingTransform.localScale.y;
					scalingTransform.localScale = scale;
					Vector3 foldedVisualsPosition = scalingTransform.position;
					// Moves the visuals by the half height times the change in y scale, so
					// squashing lowers them and stretching raises them.
					foldedVisualsPosition.y -= renderHeight * (currentScaleY - scaleYWide);
					scalingTransform.position = foldedVisualsPosition;
				}
				else
				{
					FoldedVisuals.transform.localScale = Vector3.one;
				}
			}
			else
			{
				Transform scalingTransform = ScalingTransform;
				if (scalingTransform.localScale != TargetScale)
				{
					// Items without folded visuals, and every state outside Fold and
					// TopOfSuitcase, ease toward TargetScale with a smooth time of 0.0625 seconds.
					scalingTransform.localScale = Vector3.SmoothDamp(scalingTransform.localScale, TargetScale, ref m_scaleVelocity, 0.0625f);
				}
			}
		}

		private void ToggleFolded()
		{
			// Runs only once per fold, because after the swap the folded visuals are already
			// active.
			if (CanFold && !FoldedVisuals.activeInHierarchy)
			{
				Renderer = null;
				NormalVisuals.SetActive(false);
				// Resets the squash on the hidden normal visuals so they show at full size when
				// restored.
				NormalVisuals.transform.localScale = Vector3.one;
				FoldedVisuals.SetActive(true);
			}
		}

		#endregion

		#region Movement

		private bool IsAtFoldingPosition()
		{
			return ((Vector2)Transform.position - (Vector2)Suitcase.FoldingPosition).sqrMagnitude < MAX_DIST_SQR &&
				Mathf.Abs(Rotation) < MAX_DELTA_ANGLE;
		}

		private bool IsAtTopOfContents()
		{
			return ((Vector2)Transform.position - (Vector2)TopOfContents).sqrMagnitude < MAX_DIST_SQR &&
				Mathf.Abs(Rotation) < MAX_DELTA_ANGLE;
		}

		private bool IsAtTopOfSuitcase()
		{
			return ((Vector2)Transform.position - (Vector2)TopOfSuitcase).sqrMagnitude < MAX_DIST_SQR &&
				Mathf.Abs(Rotation) < MAX_DELTA_ANGLE;
		}

		private bool IsAtSecondPosition()
		{
			return ((Vector2)Transform.position - (Vector2)SecondPosition).sqrMagnitude < MAX_DIST_SQR &&
				Mathf.Abs(Rotation) < MAX_DELTA_ANGLE;
		}

		private void MoveTowards(Vector3 targetPosition, float smoothTime = 0.25f)
		{
			targetPosition.z = Position.z;
			Position = Vector3.SmoothDamp(Position, targetPosition, ref m_kinematicVelocity, smoothTime);
		}

		private void UpdatePosition()
		{
			// Gravity is integrated by hand because a kinematic body does not respond to it.
			m_kinematicVelocity += (Vector3)Physics2D.gravity * Rigidbody.gravityScale * Time.deltaTime;
			Position += m_kinematicVelocity * Time.deltaTime;
		}

		private Vector2 GetThrowVelocity(Vector2 current, Vector2 target, float clearance)
		{
			float distX = target.x - current.x;
			float distY = target.y - current.y;
			// The peak rises clearance above the start, plus the climb when the target is higher.
			// The fall from the peak to the target is then height - distY.
			float height = clearance - Mathf.Min(-distY, 0f);
			float gravity = Mathf.Abs(Physics2D.gravity.y * Rigidbody.gravityScale);
			float velocityY = Mathf.Sqrt(2f * gravity * height);
			// For example, with gravity 9.81, clearance 1.5, distY 1 and distX 2: height is 2.5,
			// velocityY is about 7.0, rise time is 0.714 s and fall time is 0.553 s. That gives a
			// flight time of 1.267 s and a velocityX of about 1.58.
			float time = velocityY / gravity + Mathf.Sqrt(2f * (height - distY) / gravity);
			float velocityX = distX / time;
			return new Vector2(velocityX, velocityY);
		}

		private void MoveTowardsLinear(Vector3 targetPosition)
		{
			targetPosition.z = Position.z;
			Vector3 delta = targetPosition - Position;
			Vector3 direction = delta.normalized;
			Vector3 target = Position + direction * LINEAR_SPEED * Time.deltaTime;
			// Snaps to the target instead of overshooting. For example, at 4 units per second and
			// a frame of 0.02 s the step is 0.08, so a remaining 0.05 ends right at the target.
			if ((target - Position).sqrMagnitude > delta.sqrMagnitude)
			{
				target = targetPosition;
			}
			Position = target;
		}

		private void MoveInstant(Vector3 targetPosition)
		{
			// The move functions keep the current z, so the depth set by SetInFrontOfSuitcase or
			// SetBehindSuitcase is kept.
			targetPosition.z = Position.z;
			Position = targetPosition;
		}

		protected void RotateTowards(float angle)
		{
			Rotation = Mathf.SmoothDampAngle(Rotation, angle, ref m_kinematicAngularVelocity, 0.2f);
		}

		#endregion

		#region Input Handling

		protected bool IsTouchATap(PelneTra.Touch touch)
		{
			return touch.IsTap(Camera, Transform);
		}

		public override bool OnTouchBegan(PelneTra.Touch touch)
		{
			// Only waiting items, or items on top of an open suitcase, react to a new touch.
			if (CurrentState == State.Waiting)
			{
				bool touchHit = base.OnTouchBegan(touch);
				if (touchHit)
				{
					if (!CanFold)
					{
						AudioSet.Play("Pick Up");
					}
					SetState(State.Dragging);
				}
				return touchHit;
			}

			else if (CurrentState == State.TopOfSuitcase)
			{
				if (!Suitcase.SuitcaseLid.IsPartiallyClosed)
				{
					bool touchHit = base.OnTouchBegan(touch);
					if (touchHit)
					{
						RemoveFromTopOfSuitcase();
					}
					return touchHit;
				}
				else
				{
					return false;
				}
			}

			return false;
		}

		public override void OnTouchEnded(PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				base.OnTouchEnded(touch);

				// A tap on a free item with the lid open starts packing, and any other release
				// drops it.
				if (IsTouchATap(touch) && !IsAttached && !Suitcase.SuitcaseLid.IsPartiallyClosed)
				{
					SetState(State.BeginPacking);
				}
				else
				{
					SetState(State.Dropped);
				}
			}
		}

		public override void OnTouchCancelled(PelneTra.Touch touch)
		{
			if (touch == Touch)
			{
				base.OnTouchCancelled(touch);

				SetState(State.Dropped);
			}
		}

		private void RemoveFromTopOfSuitcase()
		{
			if (CanFold)
			{
				Renderer = null;
				NormalVisuals.transform.localScale = Vector3.one;
				NormalVisuals.SetActive(true);
				FoldedVisuals.SetActive(false);
				FoldedVisuals.transform.localScale = Vector3.one;
			}
			else
			{
				TargetScale = InitialScale;
			}
			// Offset comes from the base drag class. The item is shifted by the opposite of the
			// visual centre's offset from its position.
			Offset = Renderer.bounds.center - Position;
			Position += Position - Renderer.bounds.center;
			SetInFrontOfSuitcase();
			// The item leaves the suitcase and is dragged right away.
			Suitcase.Remove();
			SetState(State.Dragging);
		}

		protected void SetInFrontOfSuitcase()
		{
			// Half a unit in front of or behind the suitcase along z controls whether the item
			// draws over or behind it.
			Z = Suitcase.Transform.position.z - 0.5f;
		}

		protected void SetBehindSuitcase()
		{
			Z = Suitcase.Transform.position.z + 0.5f;
		}

		#endregion

		[ContextMenu("Initialize Packable Object Type")]
		protected void InitializeObjectType()
		{
			if (ObjectType == PackableObjectType.Unknown)
			{
				// For example, "Cowboy Hat(Clone)" becomes "CowboyHat", which matches
				// AccessoryCowboyHat.
				string name = gameObject.name.Replace(" ", string.Empty).Replace("(Clone)", string.Empty);
				List<string> objectTypes = new List<string>(Enum.GetNames(typeof(PackableObjectType)));
				int index = objectTypes.IndexOf(string.Format("Clothing{0}", name));
				if (index >= 0)
				{
					// Enum.GetNames and Enum.GetValues are both ordered by underlying value, so
					// the same index picks the matching member.
					ObjectType = (PackableObjectType)Enum.GetValues(typeof(PackableObjectType)).GetValue(index);
					return;
				}
				index = objectTypes.IndexOf(string.Format("Accessory{0}", name));
				if (index >= 0)
				{
					ObjectType = (PackableObjectType)Enum.GetValues(typeof(PackableObjectType)).GetValue(index);
					return;
				}
				Debug.LogError("Failed to automatically determine PackableObjectType for " + gameObject.name, this);
			}
		}
	}
}
