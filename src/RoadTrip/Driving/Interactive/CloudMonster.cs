/*
 * Plays a hit animation on a cloud object when the current vehicle comes within reaction distance
 * or the object is touched, then returns to an idle loop. A small state machine drives it: Update
 * polls distance while Standing and waits for the hit animator to finish while in Hit. SetState
 * swaps and solos the animators. A wasHit latch stops proximity from firing again until the
 * vehicle moves far enough away. The touch area is created on first access, with an observer that
 * routes touch-down to OnTouchDown.
 */
using UnityEngine;
using MelvoRo;

namespace RoadTrip.Driving.Interactive
{
  public class CloudMonster : MonoBehaviour
  {

    /// <summary>
    /// Entering Die destroys the game object immediately in SetState.
    /// </summary>
    protected enum State
    {
      Unknown = 0,
      Standing = 1,
      Hit = 2,
      Die = 3,
    };




    [SerializeField]
    protected float m_reactionDistance;
    protected float ReactionDistance
    {
      get
      {
        return m_reactionDistance;
      }
    }

    protected State CurrentState { get; set; }

    protected float CurrentStateStartTime { get; set; }

    private Transform m_transform;
    public Transform Transform
    {
      get
      {
        if (!m_transform)
        {
          m_transform = GetComponent<Transform>();
        }
        return m_transform;
      }
    }

    private MelvoRo.MeshAnimatorMultiplexer m_animationMux;
    public MelvoRo.MeshAnimatorMultiplexer AnimationMux
    {
      get
      {
        if (!m_animationMux)
        {
          m_animationMux = gameObject.GetComponentInChildren<MelvoRo.MeshAnimatorMultiplexer>();
        }
        return m_animationMux;
      }
    }

    private const string ANIM_NONE = "None";
    private const string ANIM_STANDINGLOOP = "Idle";
    private const string ANIM_HIT = "Hit";
    protected MelvoRo.MeshAnimator CurrentAnimator { get; set; }

    bool wasHit = false;

    //starting position
    protected Vector3 StartingPosition { get; set; }

    private void Reset()
    {
      // Unity calls Reset when the component is added or reset in the editor, so new instances
      // start with a reaction distance of 2.
      m_reactionDistance = 2.0f;
    }

    private PelneTra.TouchArea m_touchArea;
    public PelneTra.TouchArea TouchArea
    {
      get
      {
        // Only an area added here is configured and given an observer; an existing TouchArea is
        // returned as found.
        if (!m_touchArea)
        {
          m_touchArea = gameObject.GetComponent<PelneTra.TouchArea>();
          if (!m_touchArea)
          {
            m_touchArea = gameObject.AddComponent<PelneTra.TouchArea>();
            m_touchArea.Camera = Camera.main;
            m_touchArea.TouchAnywhere = false;
            m_touchArea.UseRendererBounds = true;
            m_touchArea.UseUnboundTouches = false;
            m_touchArea.Priority = 10;
            PelneTra.TouchAreaObserver observer = gameObject.AddComponent<PelneTra.TouchAreaObserver>();
            observer.TouchDownDelegate = OnTouchDown;
          }
        }
        return m_touchArea;
      }
    }

    // Use this for initialization
    void Start()
    {
      wasHit = false;
      StartingPosition = Transform.position;
      // CurrentState defaults to Unknown (0), so this call passes the same-state check in
      // SetState.
      SetState(State.Standing);
    }

    void Update()
    {
      switch (CurrentState)
      {
        case State.Unknown:
          SetState(State.Standing);
          break;
        case State.Standing:

          // Reading TouchArea here is what creates the touch area on first use.
          TouchArea.enabled = true;

          if (VehicleController.Current)
          {
            // Squared distances avoid a square root: with a reaction distance of 2, the vehicle
            // triggers inside 2 units (squared 4).
            if (((Vector2)VehicleController.Current.Body.VehicleTransform.position - (Vector2)Transform.position).sqrMagnitude < ReactionDistance * ReactionDistance && !wasHit)
            {
              wasHit = true;
              SetState(State.Hit);
            }
          }

          //reset spooky cloud
          if (VehicleController.Current && ((Vector2)VehicleController.Current.Body.VehicleTransform.position - (Vector2)Transform.position).sqrMagnitude > Mathf.Max(4.0f, ReactionDistance * ReactionDistance))
          {
            // The re-arm threshold is the larger of 4 and the squared reaction distance. With
            // distance 1, a hit fires inside 1 unit but re-arms only beyond 2. With distance 2
            // both limits are 4.
            wasHit = false;
          }

          break;
        case State.Hit:
          // CurrentAnimator is the hit animator that SetState assigned and started on entering
          // Hit.
          if (CurrentAnimator.IsComplete)
          {
            SetState(State.Standing);
          }
          break;
      }
    }

    // change state
    private void SetState(State newState)
    {
      // Re-entering the current state is ignored, so a running animation is not restarted.
      if (newState == CurrentState)
      {
        return;
      }

      CurrentState = newState;
      CurrentStateStartTime = Time.time;
      switch (CurrentState)
      {
        case State.Unknown:
          break;
        case State.Standing:
          CurrentAnimator = AnimationMux.GetAnimator(ANIM_STANDINGLOOP);
          AnimationMux.Solo(CurrentAnimator);
          break;
        case State.Hit:
          CurrentAnimator = AnimationMux.GetAnimator(ANIM_HIT);
          AnimationMux.Solo(CurrentAnimator);
          CurrentAnimator.Play();
          break;
        case State.Die:
          Destroy(gameObject);
          break;
        default:
          break;
      }
    }

    private void OnTouchDown(PelneTra.TouchArea touchArea, PelneTra.Touch touch)
    {
      switch (CurrentState)
      {
        case State.Unknown:
          break;
        case State.Standing:
          // A touch triggers Hit without checking distance or the wasHit latch.
          SetState(State.Hit);
          break;
        case State.Hit:
          break;
        default:
          break;
      }
    }
  }
}
