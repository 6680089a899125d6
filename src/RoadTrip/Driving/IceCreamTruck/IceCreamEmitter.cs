/*
 * Spawns ice creams from a pool when the parent vehicle's rigidbody speeds up forward past a
 * threshold, and splashes them into coloured droplets when they hit something. Each LateUpdate
 * reads the body's velocity and takes the change since the previous frame as acceleration. It
 * projects that onto the emitter's local right axis, and crossing the threshold (a higher one
 * while the vehicle's drag is active) queues a random number of ice creams. Queued ice creams
 * leave one at a time, a random number of frames apart, each with the vehicle's velocity plus a
 * backward and upward kick. A colliding ice cream goes back to its pool after six droplets are
 * drawn around it, and each droplet is repooled when it expires.
 */
using UnityEngine;

namespace RoadTrip.Driving.IceCreamTruck {

  public class IceCreamEmitter : MonoBehaviour {

    [SerializeField]
    int m_MinSpawnCount = 1;
    [SerializeField]
    int m_MaxSpawnCount = 5;

    [SerializeField]
    float m_SpawnThresholdDrag = 2.4f;
    [SerializeField]
    float m_SpawnThreshold = 0.15f;

    [SerializeField]
    int m_MinFramesBetweenSpawns = 5;
    [SerializeField]
    int m_MaxFramesBetweenSpawns = 10;

    [SerializeField]
    float m_MinDropletVelocity = 0.02f;
    [SerializeField]
    float m_MaxDropletVelocity = 0.04f;

    Transform m_Transform;
    public Transform Transform {
      get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    JalteTra.AudioSet Audio { get; set; }

    Rigidbody2D m_Body;
    Rigidbody2D Body {
      get {
        m_Body = m_Body ?? Vehicle.GetComponent<Rigidbody2D>();
        return m_Body;
      }
    }

    IceCreamDropletPool m_DropletPool;
    IceCreamDropletPool DropletPool {
      get {
        m_DropletPool = m_DropletPool ?? GetComponentInChildren<IceCreamDropletPool>();
        return m_DropletPool;
      }
    }

    Transform EffectsContainer { get { return Vehicle.EffectsContainer; } }

    int FramesBeforeSpawn { get; set; }

    int IceCreamToSpawn { get; set; }

    Vector3 IceCreamSpawnForce { get; set; }

    IceCreamPool m_IceCreamPool;
    IceCreamPool IceCreamPool {
      get {
        m_IceCreamPool = m_IceCreamPool ?? GetComponentInChildren<IceCreamPool>();
        return m_IceCreamPool;
      }
    }

    VehicleController m_Vehicle;
    VehicleController Vehicle {
      get {
        m_Vehicle = m_Vehicle ?? GetComponentInParent<VehicleController>();
        return m_Vehicle;
      }
    }

    Vector3 Velocity { get; set; }

    Vector3 Acceleration { get; set; }

    void Start () {
      // droplets are enclosing children
      DropletPool.gameObject.SetActive(false);
      // ice creams are enclosed
      IceCreamPool.gameObject.SetActive(false);
      //audio
      Audio = GetComponentInChildren<JalteTra.AudioSet>();
    }

    // Update is called once per frame
    void LateUpdate () {
      TrackMotion();
      UpdateSpawnIceCream();
    }

    void TrackMotion() {
      var velocity = (Vector3) Body.velocity;
      // Acceleration is per frame, not per second: a velocity of (3,0) after (2.8,0) gives
      // (0.2,0), which clears the default 0.15 threshold. On the first frame Velocity is still
      // zero, so the whole starting velocity counts.
      var acceleration = velocity - Velocity;
      Velocity = velocity;
      Acceleration = acceleration;
    }

    void UpdateSpawnIceCream() {
      var forward = Transform.TransformDirection(Vector3.right);
      var acceleration = Vector3.Dot(Acceleration, forward);
      var spawnThreshold = Vehicle.RigidbodyDrag.IsDragging ? m_SpawnThresholdDrag : m_SpawnThreshold;
      if(acceleration > spawnThreshold) {
        IceCreamSpawnForce = Acceleration;
        // Integer Random.Range excludes its maximum, so the +1 gives 1 to 5 inclusive with the
        // defaults. Mathf.Max lets a new trigger top up a pending count but never lower it.
        IceCreamToSpawn = Mathf.Max(IceCreamToSpawn, Random.Range(m_MinSpawnCount, m_MaxSpawnCount + 1));
      }
      // FramesBeforeSpawn only counts down while ice creams are pending. It starts at 0, so the
      // first spawn happens on the triggering frame itself (--0 is -1, which is below 1).
      if(IceCreamToSpawn > 0 && --FramesBeforeSpawn < 1) {
        SpawnIceCream();
      }
    }

    void SpawnIceCream() {
      var iceCream = IceCreamPool.Depool();
      iceCream.CollideAction = OnIceCreamCollide;
      iceCream.Body.velocity = SpawnedIceCreamVelocity();
      iceCream.Transform.parent = EffectsContainer;
      iceCream.Transform.position = Transform.position;

      // The audio set is optional; without one, spawning goes ahead silently.
      if (Audio) {
        // Only play if we have one
        Audio.Play ("Spawn");
      }

      --IceCreamToSpawn;
      // Integer Random.Range excludes the maximum, so the defaults give a wait of 5 to 9 frames.
      FramesBeforeSpawn = Random.Range(m_MinFramesBetweenSpawns, m_MaxFramesBetweenSpawns);
    }

    Vector2 SpawnedIceCreamVelocity() {
      var left = Transform.TransformDirection(Vector3.left);
      var up = Transform.TransformDirection(Vector3.up);
      var velocity = (Vector2) Velocity;
      // Left is the opposite of the forward axis used for detection, so ice creams fly backward at
      // 1.75 to 3.25 and upward at 2.5 to 4.0 on top of the vehicle's velocity.
      velocity += (1.75f + 1.5f * Random.value) * (Vector2) left;
      velocity += (2.5f + 1.5f * Random.value) * (Vector2) up;
      return velocity;
    }

    void OnIceCreamCollide(IceCream icecream) {
      SplashIceCream(icecream);
      IceCreamPool.Repool(icecream);
    }

    void SplashIceCream(IceCream icecream) {
      // Indexes 0 to 2 require the ice cream to carry at least three colours; each colour gets two
      // droplets.
      var colors = icecream.Colors;
      AddDropletNear(icecream.Transform.position, colors[0]);
      AddDropletNear(icecream.Transform.position, colors[0]);
      AddDropletNear(icecream.Transform.position, colors[1]);
      AddDropletNear(icecream.Transform.position, colors[1]);
      AddDropletNear(icecream.Transform.position, colors[2]);
      AddDropletNear(icecream.Transform.position, colors[2]);
    }

    void AddDropletNear(Vector3 position, Color color) {
      var droplet = DropletPool.Depool();
      droplet.Color = color;
      droplet.ExpireAction = OnDropletExpire;
      droplet.Transform.parent = EffectsContainer;
      droplet.Transform.position = DropletPositionNear(position);
      // Droplets start rising along world up at 0.02 to 0.04, independent of the ice cream's own
      // velocity.
      droplet.Velocity = Random.Range(m_MinDropletVelocity, m_MaxDropletVelocity) * Vector3.up;
    }

    Vector3 DropletPositionNear(Vector3 position) {
      float proximity = 0.1f;
      // A random angle about the Z axis, with a distance uniform in 0 to 0.1, so droplets scatter
      // within a small disc in the XY plane.
      var offset = Random.value * proximity * (Quaternion.Euler(360.0f * Random.value * Vector3.forward) * Vector3.right);
      return position + offset;
    }

    void OnDropletExpire(IceCreamDroplet droplet) {
      DropletPool.Repool(droplet);
    }
  }
}
