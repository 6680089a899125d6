using UnityEngine;
using PelneTra;
using Touch = PelneTra.Touch;

namespace RoadTrip.PitStop.Wash {
  /// <summary>
  /// Class handling drag of the vehicle
  /// </summary>
  [RequireComponent(typeof(Rigidbody2D))]
  public class WashingVehicleDrag : MonoBehaviour, ISingleTouchObserver {
    /// <summary>
    /// Max distance between root of drag and end part
    /// </summary>
    [SerializeField] protected float m_maxDistance;

    /// <summary>
    /// Touch drag priority
    /// </summary>
    [SerializeField] protected int m_Priority;

    /// <summary>
    /// Command Factor 
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField] protected float m_Response;


    /// <summary>
    /// Cached transform object
    /// </summary>
    private Transform m_transform;

    /// <summary>
    /// Cached rigidbody object
    /// </summary>
    private Rigidbody2D m_rigidbody2D;

    /// <summary>
    /// Cached vehicle object
    /// </summary>
    private WashingVehicle m_washingVehicle;

    /// <summary>
    /// Cached WashSceneController object
    /// </summary>
    private WashSceneController m_washSceneController;


    /// <summary>
    /// Max distance property
    /// </summary>
    public float MaxDistance {
      get { return m_maxDistance; }
      protected set { m_maxDistance = value; }
    }

    /// <summary>
    /// Priority property
    /// </summary>
    public int Priority {
      get { return m_Priority; }
      set { m_Priority = value; }
    }

    /// <summary>
    /// Response property
    /// </summary>
    public float Response {
      get { return m_Response; }
      set { m_Response = value; }
    }


    /// <summary>
    /// Touch property
    /// </summary>
    public Touch Touch { get; protected set; }

    /// <summary>
    /// Offset property
    /// </summary>
    public Vector3 Offset { get; protected set; }

    /// <summary>
    /// Starting position of the body
    /// </summary>
    private Vector3 StartingPosition { get; set; }


    /// <summary>
    /// Transform property
    /// </summary>
    public Transform Transform {
      get {
        if (!m_transform) {
          m_transform = GetComponent<Transform>();
        }
        return m_transform;
      }
    }

    /// <summary>
    /// Rigidbody property
    /// </summary>
    public Rigidbody2D Rigidbody {
      get {
        if (!m_rigidbody2D) {
          m_rigidbody2D = GetComponent<Rigidbody2D>();
        }
        return m_rigidbody2D;
      }
    }

    /// <summary>
    /// WashingVehicle property
    /// </summary>
    public WashingVehicle WashingVehicle {
      get {
        if (!m_washingVehicle) {
          m_washingVehicle = GetComponentInParent<WashingVehicle>();
        }
        return m_washingVehicle;
      }
    }

    /// <summary>
    /// WashSceneController property
    /// </summary>
    private WashSceneController WashSceneController {
      get {
        if (!m_washSceneController) {
          m_washSceneController = GetComponentInParent<WashSceneController>();
        }
        return m_washSceneController;
      }
    }


    /// <summary>
    /// Delta angle for correct
    /// </summary>
    private float DeltaAngle { get; set; }

    private float CorrectiveTorque { get; set; }

    /// <summary>
    /// Corrective torque per squared radian of error, per unit of mass.
    /// </summary>
    private const float TorqueScale = 200.0f;
    private const float CorrectiveTorqueAngle = 15.0f;


    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake() {
      StartingPosition = Transform.position;
    }

    /// <summary>
    /// Use Start to ensure all the rigidbody bodies in the hierarchy have been created.
    /// </summary>
    private System.Collections.IEnumerator Start() {
      // Wait till the first physics update
      yield return new WaitForFixedUpdate();

      // Cycle through rigidbodies twice to correct issue with MaxDistance.
      var rbs = GetComponentsInChildren<Rigidbody2D>();
      foreach (var rb in rbs) {
        // Kinematic bodies are skipped and stay kinematic; the others end dynamic.
        if (!rb.isKinematic) {
          rb.isKinematic = true;
          rb.isKinematic = false;
        }
      }
    }

    /// <summary>
    /// This function is called when the object becomes enabled and active.
    /// </summary>
    protected void OnEnable() {
      // Registered only if a dispatcher exists at the moment of enabling.
      if (TouchDispatcher.Instance) {
        TouchDispatcher.Instance.Add(this, Priority, true);
      }
    }

    /// <summary>
    /// This function is called when the behaviour becomes disabled
    /// </summary>
    protected void OnDisable() {
      // Release the held touch before leaving the dispatcher so no grab survives the disable.
      if (Touch != null) {
        OnTouchEnded(Touch);
      }

      if (TouchDispatcher.Instance) {
        TouchDispatcher.Instance.Remove(this);
      }
    }

    /// <summary>
    /// Reset to default values.
    /// </summary>
    public void Reset() {
      // Defaults used when the component is added at runtime.
      MaxDistance = 0.25f;
      Priority = 1;
      Response = 0.5f;
    }

    /// <summary>
    /// This function is called every fixed framerate frame, if the MonoBehaviour is enabled.
    /// </summary>
    protected void FixedUpdate() {
      if (Touch != null) {
        // World position of the grab point, which moves with the body.
        var root = base.transform.TransformPoint(Offset);

        var touchPosition = ScreenToWorld(Touch.Position);
        DrawDebugX(touchPosition, Color.red);

        touchPosition = ApplyDragLimit2D(touchPosition);
        DrawDebugX(touchPosition, Color.green);

        // PD Controller

        var error = touchPosition - root;
        // PD step: the desired velocity closes Response of the error in one fixed step, and the
        // force removes the velocity gap in one step. Error 0.2, Response 0.5 and dt 0.02 give 5
        // units/s; at a current 1 units/s the force is mass * 200.
        var desiredVelocity = (Vector2)error * Response / Time.fixedDeltaTime;
        var errorVelocity = desiredVelocity -
            GetComponent<Rigidbody2D>().velocity;
        var desiredAccel = errorVelocity / Time.fixedDeltaTime;

        // F_p = (M * a_p)
        var force = Rigidbody.mass * desiredAccel;

        DrawDebugX(root, Color.blue);

        //clamp mouse position with relative to rigidbody
        var relative = (Vector2)root - Rigidbody.worldCenterOfMass;
        // Force point kept within MaxDistance of the centre of mass, which caps the lever arm and
        // so the torque from a grab far from the centre.
        relative = Vector2.ClampMagnitude(relative, MaxDistance);

        var clampedPosition = Rigidbody.worldCenterOfMass + relative;

        DrawDebugX(Rigidbody.worldCenterOfMass, Color.green);

        Rigidbody.AddForceAtPosition(force, clampedPosition);
      }

      // If the vehicle is badly angled, give a corrective torque
      var newAngle = Transform.eulerAngles.z + Rigidbody.angularVelocity *
          Time.fixedDeltaTime;
      // Error to upright wrapped into [-180, 180): at 30 degrees, Repeat(-30, 360) = 330, giving
      // -30.
      DeltaAngle = Mathf.Repeat(0.0f - newAngle, 360.0f);
      DeltaAngle = DeltaAngle < 180.0f ? DeltaAngle : DeltaAngle - 360.0f;

      // Dead zone of CorrectiveTorqueAngle degrees. Torque grows with the square of the error in
      // radians and keeps its sign: -30 degrees gives -0.274 * 200 * mass, about -54.8 * mass.
      if (Mathf.Abs(DeltaAngle) > CorrectiveTorqueAngle) {
        var deltaAngle = DeltaAngle * Mathf.Deg2Rad;
        // F_a / r = (M * a_a)
        CorrectiveTorque = Mathf.Sign(deltaAngle) * deltaAngle * deltaAngle *
            TorqueScale * Rigidbody.mass;
        Rigidbody.AddTorque(CorrectiveTorque);
      }
      else {
        CorrectiveTorque = 0.0f;
      }
    }

    /// <summary>
    /// Debug draw a x
    /// </summary>
    private void DrawDebugX(Vector3 p, Color color) {
      Debug.DrawLine(p + new Vector3(0.0f, 0.1f),
          p - new Vector3(0.0f, 0.1f), color);
      Debug.DrawLine(p + new Vector3(0.1f, 0.0f),
          p - new Vector3(0.1f, 0.0f), color);
    }

    /// <summary>
    /// Apply limit
    /// </summary>
    public Vector3 ApplyDragLimit2D(Vector3 position) {
      var dragBounds = WashSceneController.DragBounds;
      // Only the centre is moved to world space; the extents are used as they are, so they are
      // world units only while the controller has no rotation or scale.
      dragBounds.center = WashSceneController.Transform
          .TransformPoint(dragBounds.center);

      position.x = Mathf.Max(position.x, dragBounds.min.x);
      position.x = Mathf.Min(position.x, dragBounds.max.x);
      position.y = Mathf.Max(position.y, dragBounds.min.y);
      position.y = Mathf.Min(position.y, dragBounds.max.y);

      // The target is then held within MaxDistance of the grab point.
      var root = base.transform.TransformPoint(Offset);
      var relative = (Vector2)position - (Vector2)root;
      relative = Vector2.ClampMagnitude(relative, MaxDistance);
      return root + (Vector3)relative;
    }

    /// <summary>
    /// Apply a movement force to the rigidbody at certain position
    /// </summary>
    public void ApplyMovementForce(Vector2 movementDelta, Vector2 position) {
      // movementDelta is a velocity change delivered over one fixed step: force = mass * delta /
      // dt.
      Rigidbody.AddForceAtPosition(
          movementDelta * Rigidbody.mass / Time.fixedDeltaTime,
          position);
    }


    /// <summary>
    /// Convert from screen to world position
    /// </summary>
    protected Vector3 ScreenToWorld(Vector2 point) {
      // Depth for ScreenToWorldPoint is the camera-to-vehicle distance along z, which holds for a
      // camera looking along +z.
      var offset = Transform.position.z - Camera.main.transform.position.z;
      return Camera.main.ScreenToWorldPoint(new Vector3(
          point.x, point.y, offset));
    }

    /// <summary>
    /// OnTouchBegan is called when a touch begins
    /// </summary>
    public virtual bool OnTouchBegan(Touch touch) {
      // One touch at a time; a touch is claimed only if it lands on one of this object's 2D
      // colliders.
      if (Touch == null) {
        var worldPosition = ScreenToWorld(touch.Position);
        var colliders = GetComponentsInChildren<Collider2D>();
        foreach (var collider in colliders) {
          if (collider && collider.OverlapPoint(worldPosition)) {
            Touch = touch;
            // Stored in local space so the grab point follows the body as it moves and turns.
            Offset = Transform.InverseTransformPoint(worldPosition);
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// OnTouchMoved is called when a touch moves
    /// </summary>
    public void OnTouchMoved(Touch touch) {
    }

    /// <summary>
    /// OnTouchEnded is called when a touch is released
    /// </summary>
    public virtual void OnTouchEnded(Touch touch) {
      if (touch == Touch) {
        Touch = null;
        Offset = Vector3.zero;
      }
    }

    /// <summary>
    /// OnTouchCancelled is called when a touch is cancelled by the frame work.
    /// This will happen due to another higher priority touch object intercepting the touch.
    /// </summary>
    public virtual void OnTouchCancelled(Touch touch) {
      if (touch == Touch) {
        Touch = null;
        Offset = Vector3.zero;
      }
    }
  }
}
