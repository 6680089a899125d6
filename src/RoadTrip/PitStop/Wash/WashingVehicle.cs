using System.Collections;
using System.Collections.Generic;
using RoadTrip;
using RoadTrip.Driving;
using UnityEngine;
using ZenneVex;
using RoadTrip.Physics;

namespace RoadTrip.PitStop.Wash {
  /// <summary>
  /// Class controlling how the vehicle is handled in the washing activity
  /// </summary>
  public class WashingVehicle : MonoBehaviour, IVehicle {
    /// <summary>
    /// Type of vehicle
    /// </summary>
    [SerializeField] private VehicleType m_vehicleType;


    /// <summary>
    /// Cached transform component
    /// </summary>
    private Transform m_transform;

    /// <summary>
    /// Cached vehicle controller
    /// </summary>
    private VehicleController m_vehicleController;

    /// <summary>
    /// Cached washing scene controller
    /// </summary>
    private WashSceneController m_washSceneController;

    /// <summary>
    /// Cached dragger component
    /// </summary>
    private WashingVehicleDrag m_washingVehicleDrag;

    /// <summary>
    /// Cached mask transform
    /// </summary>
    private Transform m_maskTransform;

    /// <summary>
    /// Cached mask collider
    /// </summary>
    private Collider m_maskCollider;


    /// <summary>
    /// Vehicle type property
    /// </summary>
    public VehicleType Type { get { return m_vehicleType; } }

    /// <summary>
    /// Fuel type property
    /// </summary>
    public FuelType FuelType { get { return FuelType.Gas; } }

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
    /// Mask collider
    /// </summary>
    public Collider MaskCollider {
      get {
        if (!m_maskCollider) {
          // Includes inactive children and activates the mask object; a VehicleMask child must
          // exist. Without a collider, a trigger MeshCollider is built from the mask's mesh.
          var mask = GetComponentInChildren<VehicleMask>(true);
          mask.gameObject.SetActive(true);
          m_maskCollider = mask.GetComponent<Collider>();
          // Add mesh collider if none exists
          if (!m_maskCollider) {
            var meshCollider = mask.gameObject.AddComponent<MeshCollider>();
            meshCollider.isTrigger = true;
            var meshFilter = mask.GetComponentInChildren<MeshFilter>(true);
            meshCollider.sharedMesh = meshFilter.sharedMesh;
            m_maskCollider = meshCollider;
          }
        }
        return m_maskCollider;
      }
    }

    /// <summary>
    /// Mask transform
    /// </summary>
    public Transform MaskTransform {
      get {
        if (!m_maskTransform) {
          m_maskTransform = MaskCollider.GetComponent<Transform>();
        }
        return m_maskTransform;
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
    /// WashingVehicleDrag property
    /// </summary>
    public WashingVehicleDrag WashingVehicleDrag {
      get {
        if (!m_washingVehicleDrag) {
          m_washingVehicleDrag = GetComponentInChildren<WashingVehicleDrag>();
        }
        return m_washingVehicleDrag;
      }
    }

    /// <summary>
    /// Vehicle wheel circle colliders
    /// </summary>
    public List<CircleCollider2D> WheelColliders { get; protected set; }

    /// <summary>
    /// The current enabled WashingVehicle instance
    /// </summary>
    public static WashingVehicle Current { get; protected set; }


    /// <summary>
    /// OnEnable is called when the object becomes enabled
    /// </summary>
    void OnEnable() {
      // The most recently enabled vehicle becomes Current.
      Current = this;

      // Attempt to fix the visual effects of the springjoint causing problems
      //   when the vehicle has just become active
      if (Application.isPlaying) {
        var springJoint = GetComponent<SpringJoint2D>();
        if (springJoint) {
          // connectedBody must be set. If its object is inactive, the refresh waits one frame.
          if (springJoint.connectedBody.gameObject.activeSelf) {
            FreshenUp();
          }
          else {
            StartCoroutine(DelayedEnable());
          }
        }
      }
    }

    /// <summary>
    /// OnDisable is called when the object becomes disabled
    /// </summary>
    void OnDisable() {
      // Cleared only if still this vehicle, so disabling an older one leaves a newer Current in
      // place.
      if (Current == this) Current = null;
    }


    /// <summary>
    /// Start is called on the frame when a script is enabled
    /// just before any of the Update methods is called the first time.
    /// </summary>
    void Start() {
      // Force-layout of parent object if present
      LayoutComponent layout = GetComponentInParent<LayoutComponent>();
      if (layout) layout.Apply();

      // Get dependent component objects
      WheelColliders = new List<CircleCollider2D>(
        GetComponentsInChildren<CircleCollider2D>());

      Initialize();
    }


    /// <summary>
    /// Fresh up all bodies in the attached body hierarchy to fix issues with
    /// the spring joint affecting the wheels directly
    /// </summary>
    void FreshenUp() {
      var springJoint = GetComponent<SpringJoint2D>();
      if (springJoint) {
        // Two toggles leave the enabled state as it was; the joint is disabled and re-enabled
        // within one call.
        springJoint.enabled = !springJoint.enabled;
        springJoint.enabled = !springJoint.enabled;
      }
    }


    private IEnumerator DelayedEnable() {
      // One frame gives the connected body's object time to become active.
      yield return null;
      FreshenUp();
    }


    /// <summary>
    /// Handle some initialization actions
    /// </summary>
    public void Initialize() {
      var vehicleController =
          GetComponentInChildren<VehicleController>(true);
      // Driving behaviour is turned off for washing; the controller, RigidbodyDrag2D and motor
      // must exist in children, inactive ones included. A vehicle may have no wheels.
      vehicleController.enabled = false;

      var rigidbodyDrag = GetComponentInChildren<RigidbodyDrag2D>(true);
      rigidbodyDrag.enabled = false;

      var vehicleMotor = GetComponentInChildren<VehicleMotor>(true);
      vehicleMotor.enabled = false;

      var vehicleWheels = GetComponentsInChildren<VehicleWheel>(true);
      foreach (var wheel in vehicleWheels) {
        wheel.enabled = false;
      }

      var washDrag = GetComponentInChildren<WashingVehicleDrag>(true);
      if (!washDrag) {
        // Added on the RigidbodyDrag2D object; Reset is called by hand since Unity only calls it
        // in the editor.
        washDrag = rigidbodyDrag.gameObject
            .AddComponent<WashingVehicleDrag>();
        washDrag.Reset();
      }

      // Reading MaskCollider activates the mask and creates its collider if needed.
      MaskCollider.enabled = true;
    }

    /// <summary>
    /// Apply a movement force to the vehicle
    /// </summary>
    public void ApplyMovementForce(Vector2 movementDelta, Vector2 position) {
      // Forwards to the WashingVehicleDrag found in children; none found means a null reference.
      WashingVehicleDrag.ApplyMovementForce(movementDelta, position);
    }
  }
}
