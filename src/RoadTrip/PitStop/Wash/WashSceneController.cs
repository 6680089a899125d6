/*
 * Runs the wash stop: it scatters dirt splats over the current vehicle, tracks them until they are
 * all cleaned, and then auto-exits once the player has been idle. A vehicle change clears the old
 * splats and soap bubbles, activates the matching vehicle, picks its WashingVehicle and, one frame
 * later, places splats on grid points that hit the vehicle's mask collider and miss its wheels.
 * Splats report back through OnDirtSplatCleaned; removing the last one plays the sparkle animation
 * and starts ExitScene. Every touch event stamps LastTouchTime, which ExitScene uses to delay the
 * exit. While enabled, the controller is published through the static Current, and the nozzle
 * reads Sponge, FloorCollider and AutoExitTime from it.
 */
using System.Collections;
using PelneTra;
using CalterelFX;

using System.Collections.Generic;
using UnityEngine;

using RoadTrip.Core;
using RoadTrip.Driving;
using Touch = PelneTra.Touch;

namespace RoadTrip.PitStop.Wash
{
    public class WashSceneController : PitStopSceneController, ISingleTouchObserver
    {
        #region Variables

        // Inspector values

        [SerializeField]
        protected WashSponge m_sponge;

        [SerializeField]
        protected WashNozzle m_nozzle;

        [SerializeField]
        protected Collider2D m_floorCollider;
        /// <summary>
        /// In the shown code this is read only by the editor gizmo that draws the floor line.
        /// </summary>
        [SerializeField]
        [Tooltip("Global Y Position of floor for comparisons; see reddish line")]
        protected float m_floorY;

        [SerializeField]
        protected GameObject[] m_dirtSplatPrefabs;
        /// <summary>
        /// Element 0 is the minimum splat scale and element 1 the maximum. Their mean also sets
        /// GridSize.
        /// </summary>
        [SerializeField]
        protected Vector2 m_dirtSplatScaleRange;
        /// <summary>
        /// The spawn count is drawn from min to max inclusive; with the Reset defaults, that is 20
        /// to 30 splats.
        /// </summary>
        [SerializeField]
        protected int m_dirtSplatCountMin;
        [SerializeField]
        protected int m_dirtSplatCountMax;

        /// <summary>
        /// Drawn in OnDrawGizmosSelected, with its center taken as local to this transform.
        /// </summary>
        [SerializeField]
        protected Bounds m_dragBounds;

        // Private Fields
        private Sparkle m_sparkle;

        #endregion

        #region Properties

        public WashSponge Sponge
        {
            get
            {
                return m_sponge;
            }
        }

        public WashNozzle Nozzle
        {
            get
            {
                return m_nozzle;
            }
        }

        public Collider2D FloorCollider
        {
            get
            {
                return m_floorCollider;
            }
        }

        public GameObject[] DirtSplatPrefabs
        {
            get
            {
                return m_dirtSplatPrefabs;
            }
        }

        public Vector2 DirtSplatScaleRange
        {
            get
            {
                return m_dirtSplatScaleRange;
            }
            protected set
            {
                m_dirtSplatScaleRange = value;
            }
        }

        public int DirtSplatCountMin
        {
            get
            {
                return m_dirtSplatCountMin;
            }
            protected set
            {
                m_dirtSplatCountMin = value;
            }
        }

        public int DirtSplatCountMax
        {
            get
            {
                return m_dirtSplatCountMax;
            }
            protected set
            {
                m_dirtSplatCountMax = value;
            }
        }

        public float FloorY
        {
            get
            {
                return m_floorY;
            }
        }

        public Bounds DragBounds
        {
            get
            {
                return m_dragBounds;
            }
        }

        public List<WashDirtSplat> SpawnedDirtSplats
        {
            get;
            protected set;
        }

        public WashingVehicle CurrentWashingVehicle
        {
            get;
            protected set;
        }

        public static WashSceneController Current
        {
            get;
            protected set;
        }
        #endregion

        #region Methods

        /// <summary>
        /// 0.88 times the mean splat scale, so grid cells are a little smaller than an average
        /// splat. With the Reset defaults: (0.0625 + 0.1) / 2 = 0.08125, and × 0.88 ≈ 0.0715.
        /// </summary>
        private Vector2 GridSize
        {
            get
            {
                float average = 0.88f * (DirtSplatScaleRange[1] + DirtSplatScaleRange[0]) / 2;
                return new Vector2(average, average);
            }
        }

        public float LastTouchTime
        {
            get;
            protected set;
        }
        #endregion

        #region Methods

        protected override void OnEnable()
        {
            base.OnEnable();
            // Registers for touches only in play mode and only when a dispatcher exists.
            if (Application.isPlaying && TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Add(this, 99999, false);
            }
            WashSceneController.Current = this;

            m_sparkle = GetComponentInChildren<Sparkle>();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            DeleteDirtSplats();
            if (Application.isPlaying && TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }
            // Clears Current only if it still points here, so another controller that has since
            // registered keeps its entry.
            if (Current == this)
            {
                Current = null;
            }
        }

        private void Reset()
        {
            DirtSplatScaleRange = new Vector2(0.5f / 8, 1.0f / 10);
            DirtSplatCountMin = 20;
            DirtSplatCountMax = 30;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1, 0.5f, 0.5f);
            // The floor line spans local x from −25 to 25 and is drawn at the world height FloorY.
            Vector3 start = Transform.TransformPoint(-25, 0, 0);
            Vector3 end = Transform.TransformPoint(25, 0, 0);
            Gizmos.DrawLine(new Vector3(start.x, FloorY, start.z), new Vector3(end.x, FloorY, end.z));

            Gizmos.color = new Color(0.25f, 0.25f, 0.75f);
            float z = Transform.position.z;
            Bounds bounds = DragBounds;
            // Only the center is moved into world space; the size stays unscaled.
            bounds.center = Transform.TransformPoint(bounds.center);
            Gizmos.DrawLine(new Vector3(bounds.min.x, bounds.min.y, z), new Vector3(bounds.min.x, bounds.max.y, z));
            Gizmos.DrawLine(new Vector3(bounds.min.x, bounds.min.y, z), new Vector3(bounds.max.x, bounds.min.y, z));
            Gizmos.DrawLine(new Vector3(bounds.max.x, bounds.max.y, z), new Vector3(bounds.min.x, bounds.max.y, z));
            Gizmos.DrawLine(new Vector3(bounds.max.x, bounds.max.y, z), new Vector3(bounds.max.x, bounds.min.y, z));
        }

        public override void OnVehicleDidChange(IStory story)
        {
            DeleteDirtSplats();
            Sponge.DestroyAllSoapBubbles();

            VehicleMultiplexer.Activate(story.Vehicle);
            // Takes the first active child whose WashingVehicle type matches the story's vehicle.
            // If none matches, CurrentWashingVehicle keeps its previous value.
            foreach (Transform vehicle in VehicleMultiplexer.GetComponent<Transform>())
            {
                if (vehicle.gameObject.activeInHierarchy)
                {
                    var washingVehicle = vehicle.gameObject.GetComponent<WashingVehicle>();
                    if (washingVehicle && washingVehicle.Type == story.Vehicle)
                    {
                        CurrentWashingVehicle = washingVehicle;
                        break;
                    }
                }
            }

            // Spawning Dirt; NEEDS to be a little delayed to render!
            StopAllCoroutines();
            StartCoroutine(RespawnDirtSplatsCo());
        }

        private void DeleteDirtSplats()
        {
            if (SpawnedDirtSplats != null)
            {
                foreach (var dirt in SpawnedDirtSplats)
                {
                    Destroy(dirt.gameObject);
                }
                SpawnedDirtSplats.Clear();
                // Set to null so a later RespawnDirtSplats starts from a new list.
                SpawnedDirtSplats = null;
            }
        }

        private IEnumerator RespawnDirtSplatsCo()
        {
            yield return null; // delay 1 frame to allow for rendering
            RespawnDirtSplats();
        }

        public void RespawnDirtSplats()
        {
            DeleteDirtSplats();

            SpawnedDirtSplats = new List<WashDirtSplat>();

            StopCoroutine(ExitScene());

            // Build Path!
            var path = BuildGrid();

            var mask = CurrentWashingVehicle.GetComponentInChildren<VehicleMask>(true);
            Transform parent = mask.transform;

            // select to spawn based on limits
            int count = Random.Range(DirtSplatCountMin, DirtSplatCountMax + 1);

            Vector2 gridSize = GridSize;
            for (int i = 0; i < count; i++)
            {
                // select random one
                int index = Random.Range(0, DirtSplatPrefabs.Length);
                GameObject dirtGo = GameObject.Instantiate(DirtSplatPrefabs[index]);
                WashDirtSplat dirt = dirtGo.GetComponent<WashDirtSplat>();
                if (!dirt)
                {
                    dirt = dirtGo.AddComponent<WashDirtSplat>();
                }
                Transform dirtTransform = dirtGo.GetComponent<Transform>();
                dirtTransform.parent = parent;
                // Each grid point is used at most once, because it is removed below. When the
                // points run out, the extra splat is destroyed and the loop stops, leaving fewer
                // splats than count.
                if (path.Count == 0)
                {
                    Destroy(dirtGo);
                    break; // We ran out of road...
                }
                int pathIndex = Random.Range(0, path.Count);
                Vector3 position = path[pathIndex];
                // Jitters each splat by up to an eighth of a grid cell on each axis, so the splats
                // don't line up exactly.
                position.x += Random.Range(-1.0f / 8 * gridSize.x, 1.0f / 8 * gridSize.x);
                position.y += Random.Range(-1.0f / 8 * gridSize.y, 1.0f / 8 * gridSize.y);
                position.z = parent.position.z - 0.1f; // Right smack behind the vehicle lowest point (use Mask Root instead of Mask Front Surface)
                path.RemoveAt(pathIndex);
                dirtTransform.position = position;
                dirtTransform.rotation = Quaternion.Euler(0, 0, Random.Range(-180f, 180f));
                float scale = Random.Range(DirtSplatScaleRange[0], DirtSplatScaleRange[1]);
                // The transform is detached before scaling, so the scale is set in world terms.
                // Re-parenting keeps the world transform, so splat size doesn't depend on the
                // mask's scale.
                dirtTransform.parent = null;
                dirtTransform.localScale = new Vector3(scale, scale, scale);
                dirtTransform.parent = parent;
                SpawnedDirtSplats.Add(dirt);
            }
        }

        public void OnDirtSplatCleaned(WashDirtSplat dirt)
        {
            // Remove returns false for a splat that isn't tracked, so a repeated report does
            // nothing.
            if (SpawnedDirtSplats.Remove(dirt))
            {
                Destroy(dirt.gameObject);
                if (SpawnedDirtSplats.Count == 0)
                {
                    Debug.Log(string.Format("All clean! - auto exiting, {0:F1}s after idle", AutoExitTime), this);

                    m_sparkle.GetComponent<MelvoRo.MeshAnimator>().Play();

                    StartCoroutine(ExitScene());
                }
            }
        }

        /// <summary>
        /// Waits until AutoExitTime has passed since the last touch and the sparkle has stopped
        /// playing. For example, with an AutoExitTime of 3 and a last touch at 10 s, it leaves no
        /// earlier than 13 s. It navigates only if a scene navigator exists.
        /// </summary>
        private IEnumerator ExitScene()
        {
            while (Time.time < LastTouchTime + AutoExitTime ||
                    m_sparkle.GetComponent<MelvoRo.MeshAnimator>().IsPlaying)
            {
                yield return null;
            }

            if (SagoNavigation.SceneNavigator.Instance != null)
            {
                NavigateToAutoExitScene();
            }
        }

        /// <summary>
        /// Builds grid according to vehicle mask, where intersecting grid points are possible dirt spawning locations
        /// </summary>
        /// <returns>List of valid points</returns>
         private List<Vector2> BuildGrid()
        {
            // Grid points start half a cell in from the mask's minimum corner. For example, a mask
            // 1.0 wide with 0.0715 cells gives columns at 0.036, 0.107 and so on: 14 in all.
            var path = new List<Vector2>();
            var mask = CurrentWashingVehicle.GetComponentInChildren<VehicleMask>(true);
            Bounds maskBounds = mask.GetComponentInChildren<MeshRenderer>().bounds;
            Collider collider = CurrentWashingVehicle.MaskCollider;
            Vector2 gridSize = GridSize;
            for (float x = 0.5f * gridSize.x; x < maskBounds.size.x; x += gridSize.x)
            {
                for (float y = 0.5f * gridSize.y; y < maskBounds.size.y; y += gridSize.y)
                {
                    Vector3 point = new Vector3(x, y, -10) + maskBounds.min;
                    Ray ray = new Ray(point, Vector3.forward);
                    RaycastHit hit;
                    // Casts from z = −10 toward +z for up to 100 units, so only points over the
                    // mask collider count.
                    if (collider.Raycast(ray, out hit, 100f))
                    {
                        // Check for wheel collisions
                        const float WHEEL_RADIUS = 0.125f;
                        bool hitWheel = false;
                        // Tests the four corners of a square 0.25 wide around the point. A point
                        // is dropped if any corner lies inside any wheel collider.
                        Vector2 upperRight = point + new Vector3(WHEEL_RADIUS, WHEEL_RADIUS);
                        Vector2 upperLeft = point + new Vector3(-WHEEL_RADIUS, WHEEL_RADIUS);
                        Vector2 lowerLeft = point + new Vector3(-WHEEL_RADIUS, -WHEEL_RADIUS);
                        Vector2 lowerRight = point + new Vector3(WHEEL_RADIUS, -WHEEL_RADIUS);
                        foreach (var circle in CurrentWashingVehicle.WheelColliders)
                        {
                            if (circle.OverlapPoint(upperRight) || circle.OverlapPoint(upperLeft) || circle.OverlapPoint(lowerLeft) || circle.OverlapPoint(lowerRight))
                            {
                                hitWheel = true;
                                break;
                            }
                        }

                        if (!hitWheel)
                        {
                            path.Add(new Vector2(point.x, point.y));
                        }
                    }
                }
            }
            return path;
        }

        // Touch-Triggers: postpone auto-exit
        public bool OnTouchBegan(Touch touch)
        {
            // Each of the four touch events moves the idle clock forward, so any touch restarts
            // the countdown in ExitScene.
            LastTouchTime = Time.time;
            return true;
        }
        public void OnTouchMoved(Touch touch)
        {
            LastTouchTime = Time.time;
        }
        public void OnTouchEnded(Touch touch)
        {
            LastTouchTime = Time.time;
        }
        public void OnTouchCancelled(Touch touch)
        {
            LastTouchTime = Time.time;
        }

        #endregion
    }
}
