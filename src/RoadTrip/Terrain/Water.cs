/*
 * Builds water meshes under a TileCurve and animates their surface as a row of spring-driven
 * points. GenerateMeshes samples the curve over Range and keeps the samples that lie below a water
 * line set by DepthAtCenter. It emits chunked strips that pair a surface vertex with a bed vertex,
 * and it sizes a trigger BoxCollider2D to fit them. Start reads those meshes back, takes the rest
 * level and x span from their vertices, and lays out evenly spaced points with one extra fixed
 * point beyond each end. OnTriggerStay2D drags and lifts overlapping bodies and feeds AddImpact,
 * FixedUpdate integrates the points, and Update writes interpolated heights into the surface
 * vertices.
 */
using UnityEngine;
using System.Collections.Generic;
using TalveLio;
using RoadTrip.Core;
using RoadTrip.Driving;
using RoadTrip.Physics;
using JalteTra;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// RegenerateMeshes hands this component to the parent TileCurve, while GenerateMeshes builds
    /// the geometry itself; everything else assumes those meshes exist before Start runs.
    /// </summary>
    public class Water : MonoBehaviour, IGeneratedMesh
    {
        /// <summary>
        /// Integer multiplier on the road's sampling density used by Resolution; with the Reset
        /// default of 2 the water samples the curve twice as densely as the road.
        /// </summary>
        public int RoadResolutionScale
        {
            get
            {
                return m_roadResolutionScale;
            }

            set
            {
                m_roadResolutionScale = value;
            }
        }

        public Vector2 Range
        {
            get
            {
                return m_range;
            }

            set
            {
                m_range = value;
            }
        }

        public float DepthAtCenter
        {
            get
            {
                return m_depthAtCenter;
            }

            set
            {
                m_depthAtCenter = value;
            }
        }

        public float RoadOffsetY
        {
            get
            {
                return m_roadOffsetY;
            }

            set
            {
                m_roadOffsetY = value;
            }
        }

        /// <summary>
        /// Impact-wave tuning: the inspector writes the backing fields, and only this class or
        /// subclasses can change them through the setters.
        /// </summary>
        public float ImpactStrength
        {
            get
            {
                return m_impactStrength;
            }

            protected set
            {
                m_impactStrength = value;
            }

        }

        public float Damping
        {
            get
            {
                return m_damping;
            }

            protected set
            {
                m_damping = value;
            }
        }

        public float BounceUp
        {
            get
            {
                return m_bounceUp;
            }

            protected set
            {
                m_bounceUp = value;
            }
        }

        public float BounceDown
        {
            get
            {
                return m_bounceDown;
            }

            protected set
            {
                m_bounceDown = value;
            }
        }

        public float GravityScale
        {
            get
            {
                return m_gravityScale;
            }

            protected set
            {
                m_gravityScale = value;
            }
        }

        public float SurfaceBounce
        {
            get
            {
                return m_surfaceBounce;
            }

            protected set
            {
                m_surfaceBounce = value;
            }
        }

        public float VerticalVelocityMax
        {
            get
            {
                return m_verticalVelocityMax;
            }

            protected set
            {
                m_verticalVelocityMax = value;
            }
        }

        public float CollisionIntervalMin
        {
            get
            {
                return m_collisionIntervalMin;
            }

            protected set
            {
                m_collisionIntervalMin = value;
            }
        }

        public float CollisionDamping
        {
            get
            {
                return m_collisionDamping;
            }

            protected set
            {
                m_collisionDamping = value;
            }
        }

        public float CollisionSplashMinV
        {
            get
            {
                return m_collisionSplashMinV;
            }

            protected set
            {
                m_collisionSplashMinV = value;
            }
        }

        public GameObject[] SplashPrefabs
        {
            get
            {
                return m_splashPrefabs;
            }

            protected set
            {
                m_splashPrefabs = value;
            }
        }

        public float WaterResolutionScale
        {
            get
            {
                return m_waterResolutionScale;
            }

            protected set
            {
                m_waterResolutionScale = value;
            }
        }

        /// <summary>
        /// Read only by MenuAddImpact, together with TestImpactWidth, to place a test impact across
        /// the mesh span.
        /// </summary>
        public float TestNormalizedCenter
        {
            get
            {
                return m_testNormalizedCenter;
            }

            protected set
            {
                m_testNormalizedCenter = value;
            }
        }

        public float TestImpactWidth
        {
            get
            {
                return m_testImpactWidth;
            }

            protected set
            {
                m_testImpactWidth = value;
            }
        }

        /// <summary>
        /// Curve samples per unit for mesh generation: a sibling or child Road found under the
        /// parent scales the result, and 10 is used when no road is found; scale 2 with road
        /// resolution 5 gives 10. Transform.parent must exist here.
        /// </summary>
        public float Resolution
        {
            get
            {
                var road = Transform.parent.GetComponentInChildren<Road>();
                if (road)
                {
                    return RoadResolutionScale * road.Resolution;
                }
                else
                {
                    return RoadResolutionScale * 10.0f;
                }
            }
        }

        /// <summary>
        /// Simulation point density per unit; for example, Resolution 10 with the Reset scale 0.25
        /// gives 2.5 points per unit.
        /// </summary>
        public float WaterResolution
        {
            get
            {
                return Resolution * WaterResolutionScale;
            }
        }

        /// <summary>
        /// Lazily found, or added as a trigger so that OnTriggerStay2D receives overlapping bodies;
        /// GenerateMeshes later sets its offset and size.
        /// </summary>
        public BoxCollider2D Collider
        {
            get
            {
                if (!m_collider)
                {
                    m_collider = GetComponent<BoxCollider2D>();
                    if (!m_collider)
                    {
                        m_collider = gameObject.AddComponent<BoxCollider2D>();
                        m_collider.isTrigger = true;
                    }
                }
                return m_collider;
            }
        }

        /// <summary>
        /// Cached on first access in child order. That order must match m_vertices, because Update
        /// pairs Meshes[m] with m_vertices[m].
        /// </summary>
        public List<Mesh> Meshes
        {
            get
            {
                if (m_meshes == null)
                {
                    var filters = GetComponentsInChildren<MeshFilter>();

                    m_meshes = new List<Mesh>(filters.Length);

                    foreach (MeshFilter filter in filters)
                    {
                        m_meshes.Add(filter.mesh);
                    }
                }
                return m_meshes;
            }

            protected set
            {
                m_meshes = value;
            }
        }

        /// <summary>
        /// Local-space rest height of the surface, taken from the first vertex in Start; every
        /// spring force and clamp is measured from it.
        /// </summary>
        public float WaterLevel { get; set; }

        public TileCurve TileCurve
        {
            get
            {
                if (!m_tileCurve)
                {
                    m_tileCurve = GetComponentInParent<TileCurve>();
                }
                return m_tileCurve;
            }
        }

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

        /// <summary>
        /// Includes inactive renderers and is cached once; Update and FixedUpdate return early
        /// unless one of them is visible.
        /// </summary>
        public MeshRenderer[] Renderers
        {
            get
            {
                if (m_renderers == null)
                {
                    m_renderers = GetComponentsInChildren<MeshRenderer>(true);
                }
                return m_renderers;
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

        [Header("Mesh Generation")]
        [SerializeField]
        protected int m_roadResolutionScale;

        /// <summary>
        /// Normalized curve parameters of the water's start and end; OnValidate keeps both in 0..1
        /// with x not above y.
        /// </summary>
        [SerializeField]
        protected Vector2 m_range;

        /// <summary>
        /// Height of the water line above the curve point at the midpoint of Range.
        /// </summary>
        [SerializeField]
        protected float m_depthAtCenter;

        /// <summary>
        /// Vertical shift added to curve samples for the bed vertices, and subtracted when bed
        /// depth is measured in Start.
        /// </summary>
        [SerializeField]
        protected float m_roadOffsetY;

        /// <summary>
        /// Minimum seconds between impacts that OnTriggerStay2D may add.
        /// </summary>
        [Range(0.0f, 0.5f)]
        [SerializeField]
        protected float m_collisionIntervalMin;

        [SerializeField]
        protected GameObject[] m_splashPrefabs;

        [Header("Drawing/Interpolation")]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float m_waterResolutionScale;

        [Header("Impact Waves")]
        [Range(0.0f, 5.0f)]
        [SerializeField]
        protected float m_impactStrength = 0.125f;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float m_damping = 0.5f;

        [Range(0.0f, 100.0f)]
        [SerializeField]
        protected float m_bounceUp = 5.0f;

        [Range(0.0f, 100.0f)]
        [SerializeField]
        protected float m_bounceDown = 1.0f;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float m_gravityScale = 0.375f;

        [Range(0.0f, 100.0f)]
        [SerializeField]
        protected float m_surfaceBounce = 25.0f;

        [Range(0.0f, 10.0f)]
        [SerializeField]
        protected float m_verticalVelocityMax = 1.0f;

        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float m_collisionDamping = 0.05f;

        [SerializeField]
        protected float m_collisionSplashMinV = 0.125f;

        [Header("Testing")]
        [ContextMenuItem("Add Impact Here", "MenuAddImpact")]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        protected float m_testNormalizedCenter = 0.5f;

        [Range(0.0f, 5.0f)]
        [SerializeField]
        protected float m_testImpactWidth = 0.5f;

        protected AudioSet m_AudioSet;

        private Transform m_transform;
        private BoxCollider2D m_collider;
        private MeshRenderer[] m_renderers;
        private List<Mesh> m_meshes;
        /// <summary>
        /// Local x of the first vertex of the first mesh and of the last vertex of the last mesh,
        /// so it spans the whole surface.
        /// </summary>
        private Vector2 MeshRangeX { get; set; }

        private TileCurve m_tileCurve;
        /// <summary>
        /// Working copies of each mesh's vertices; Update edits them in place and assigns them
        /// back.
        /// </summary>
        private List<Vector3[]> m_vertices;
        /// <summary>
        /// m_waterPointVelocities, m_waterPointPositions and m_waterPointDepths are parallel arrays
        /// of equal length. Index 0 and the last index sit one spacing outside MeshRangeX and are
        /// never integrated, so they stay at WaterLevel as anchors.
        /// </summary>
        private float[] m_waterPointVelocities;
        private Vector2[] m_waterPointPositions;
        private float[] m_waterPointDepths;
        private float LastCollisionTime { get; set; }
        /// <summary>
        /// Gains 1 to 9 per Splash call and spawns at above 25, so a spawn typically comes after
        /// about six calls.
        /// </summary>
        private int SplashAccumulator { get; set; }
        protected GameObjectPool SplashPool { get; set; }

        /// <summary>
        /// Cubic in Hermite form: c0 and c1 give the start point and tangent. The other two
        /// coefficients make Evaluate(1) equal p1, because c0+c1+c2+c3 simplifies to p1.
        /// </summary>
        private struct CubicPoly
        {
            public Vector2 c0, c1, c2, c3;

            public CubicPoly(Vector2 p0, Vector2 p1, Vector2 tangent0, Vector2 tangent1)
            {
                this.c0 = p0;
                this.c1 = tangent0;
                this.c2 = -3 * p0 + 3 * p1 - 2 * tangent0 - tangent1;
                this.c3 = 2 * p0 - 2 * p1 + tangent0 + tangent1;
            }

            public Vector2 Evaluate(float t)
            {
                float t2 = t * t;
                float t3 = t2 * t;
                return c0 + c1 * t + c2 * t2 + c3 * t3;
            }

            /// <summary>
            /// Segment from p1 to p2 whose tangents are half the differences of the outer
            /// neighbours, so adjacent segments share slopes at the joins.
            /// </summary>
            public static CubicPoly CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
            {
                return new CubicPoly(p1, p2, 0.5f * (p2 - p0), 0.5f * (p3 - p1));
            }
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, and it restores
        /// these defaults.
        /// </summary>
        void Reset()
        {
            m_roadResolutionScale = 2;
            m_range = new Vector2(0.0f, 1.0f);
            m_depthAtCenter = 0.5f;
            m_roadOffsetY = 0.0f;

            m_impactStrength = 0.125f;
            m_damping = 0.5f;
            m_bounceUp = 5.0f;
            m_bounceDown = 1.0f;
            m_gravityScale = 0.375f;
            m_surfaceBounce = 25.0f;
            m_verticalVelocityMax = 1.0f;
            m_collisionIntervalMin = 0;
            m_collisionDamping = 0.05f;
            m_waterResolutionScale = 0.25f;
            m_testNormalizedCenter = 0.5f;
            m_testImpactWidth = 0.5f;
        }
        /// <summary>
        /// Keeps Range ordered and inside 0..1; for example, (0.8, 0.3) becomes (0.8, 0.8).
        /// </summary>
        void OnValidate()
        {
            m_range.x = Mathf.Clamp(m_range.x, 0.0f, 1.0f);
            m_range.y = Mathf.Clamp(m_range.y, m_range.x, 1.0f);
        }

        /// <summary>
        /// Draws the range ends and the centre up to the water line. An end is red when its curve
        /// point plus RoadOffsetY lies below the water line, meaning the bank there does not reach
        /// the surface.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            TileCurve tileCurve = GetComponentInParent<TileCurve>();

            if (tileCurve != null)
            {
                Color waterLineColor = new Color(0.0f, 0.25f, 1.0f, 0.75f);
                Color waterTooShallowColor = Color.red;
                Transform transform = GetComponent<Transform>();

                Vector3 a = transform.TransformPoint(tileCurve.PointAt(Range[0]));
                Vector3 b = transform.TransformPoint(tileCurve.PointAt(Range[1]));

                float t = (Range[0] + Range[1]) * 0.5f;
                Vector3 center = transform.TransformPoint(tileCurve.PointAt(t));

                float waterY = center.y + DepthAtCenter;
                Gizmos.color = a.y >= waterY - RoadOffsetY ? waterLineColor : waterTooShallowColor;
                Gizmos.DrawLine(a, new Vector3(a.x, waterY, a.z));

                Gizmos.color = b.y >= waterY - RoadOffsetY ? waterLineColor : waterTooShallowColor;
                Gizmos.DrawLine(b, new Vector3(b.x, waterY, b.z));

                Gizmos.color = waterLineColor;
                Gizmos.DrawLine(center, center + new Vector3(0.0f, DepthAtCenter, 0.0f));
            }
        }

        /// <summary>
        /// Needs meshes built by GenerateMeshes. Even with no meshes present, disabling the
        /// component stops Update and FixedUpdate from using arrays that were never created.
        /// </summary>
        void Start()
        {
            if (Meshes.Count > 0)
            {
                m_vertices = new List<Vector3[]>();
                foreach (var mesh in Meshes)
                {
                    m_vertices.Add(mesh.vertices);
                }

                // Vertex 0 is a surface vertex in GenerateMeshes' interleaved order, so its y is
                // the water line.
                WaterLevel = m_vertices[0][0].y;
                var lastMesh = m_vertices[m_vertices.Count-1];
                MeshRangeX = new Vector2(m_vertices[0][0].x, lastMesh[lastMesh.Length - 1].x);

                // Points spanning the mesh plus one ghost point on each side. For width 4 at 2.5
                // points per unit, ceil(10) gives count 13 and an interval of 4/10 = 0.4, so
                // points run from x0-0.4 to x1+0.4.
                int count = 2 + Mathf.CeilToInt((MeshRangeX[1] - MeshRangeX[0]) * WaterResolution) + 1;

                var tileCurve = GetComponentInParent<TileCurve>();
                // The x distance between the anchors maps local x linearly to a clamped curve
                // parameter for sampling the bed.
                var curveLength = (tileCurve.AnchorB.x - tileCurve.AnchorA.x);
                m_waterPointPositions = new Vector2[count];
                m_waterPointVelocities = new float[count];
                m_waterPointDepths = new float[count];
                float interval = (MeshRangeX[1] - MeshRangeX[0]) / (count - 3);
                float x = MeshRangeX[0] - interval;
                for (int i = 0; i < count; i++)
                {
                    m_waterPointPositions[i] = new Vector2(x, WaterLevel);
                    m_waterPointVelocities[i] = 0.0f;
                    // Depth from the rest surface down to the offset bed; FixedUpdate uses it to
                    // limit how far each point may move.
                    m_waterPointDepths[i] = WaterLevel - RoadOffsetY - tileCurve.PointAt(Mathf.Clamp01((x - tileCurve.AnchorA.x) / curveLength)).y;
                    x += interval;
                }

                // Created once with 50 instances parented under the SceneController, and only when
                // splash prefabs are assigned.
                if (SplashPool == null && SplashPrefabs != null && SplashPrefabs.Length > 0)
                {
                    SplashPool = GameObjectPool.Create(SplashPrefabs, 50, GetComponentInParent<SceneController>().transform);
                }
            }
            else
            {
                enabled = false;
            }
        }

        /// <summary>
        /// Runs for each overlapping non-kinematic body. Dividing by fixedDeltaTime turns the
        /// intended per-step velocity change into a force: mass 2, velocity (3,0), damping 0.05 and
        /// dt 0.02 give (-15,0), which removes 0.15, or 5%, of the speed in one step.
        /// </summary>
        void OnTriggerStay2D(Collider2D col)
        {
            var rb = col.attachedRigidbody;
            if (rb == null || rb.isKinematic)
            {
                return;
            }

            /* Being in the water drags on you. */
            var drag = (rb.mass * rb.velocity * -CollisionDamping) / Time.fixedDeltaTime;

            /* Get the amount of force that should be due to buoyancy when submerged */
            IBuoyant buoyant = col.GetComponent(typeof(IBuoyant)) as IBuoyant;
            if (buoyant != null)
            {
                // The surface height under the centre of mass is sampled in local space, then
                // converted back to world so the buoyant body can measure its submerged area.
                var localPosition = Transform.InverseTransformPoint(rb.worldCenterOfMass);
                localPosition.y = CurrentWaterLevel(localPosition.x);
                var worldPosition = Transform.TransformPoint(localPosition);
                float area = buoyant.GetAreaUnder(worldPosition.y);
                if (area > 0.0f)
                {
                    // Upward force that adds area times Buoyancy to the vertical velocity each
                    // step, independent of mass.
                    drag += (area * buoyant.Buoyancy * rb.mass) / Time.fixedDeltaTime * Vector2.up;

                }
            }

            rb.AddForce(drag);

            // Drag and buoyancy apply every step, but wave impacts are throttled by
            // CollisionIntervalMin.
            if ((Time.time - LastCollisionTime) < CollisionIntervalMin) { return; }

            if (Mathf.Abs(rb.angularVelocity) > 180)
            {
                /* Spinning more than 180deg/s, assume the car will land or bounce on the water */
                /* Angular velocity is in degrees per second, let's convert that a normal value
                 */
                float angvelocity = rb.angularVelocity * Mathf.Deg2Rad;
                /* If there's buoyancy, the angular velocity should be less */
                if (buoyant != null && buoyant.Buoyancy > 0.0f)
                {
                    // Buoyancy damps the spin impulse with a floor of 5%: Buoyancy 0.7 keeps 0.3
                    // of it, and Buoyancy 1.2 clamps to 0 and then keeps 0.05.
                    angvelocity *= Mathf.Max(0.05f, Mathf.Clamp01(1.0f - buoyant.Buoyancy));
                }
                var offset = new Vector2(col.bounds.extents.x, 0);
                // Opposite impulses at the body's left and right extents make a rocking wave;
                // width 0 is widened in AddImpact to just over one point spacing.
                AddImpact(rb.position + offset, 0.0f, angvelocity);
                Debug.DrawRay(rb.position + offset, angvelocity * Vector3.up, Color.white);
                AddImpact(rb.position - offset, 0.0f, -angvelocity);
                Debug.DrawRay(rb.position - offset, -angvelocity * Vector3.up, Color.yellow);
                LastCollisionTime = Time.fixedTime;
            }
            else
            if (rb.velocity.magnitude > 0.5f)
            {
                /* Check and adjust for buoyancy */
                var velocity = rb.velocity;
                if (buoyant != null && buoyant.Buoyancy > 0.0f)
                {
                    // Only the vertical part sets the wave force in AddImpact; the full vector
                    // becomes the launch velocity of any splash.
                    velocity *= Mathf.Clamp01(1.0f - buoyant.Buoyancy);
                }
                AddImpact(rb.position, col.bounds.size.x, velocity);
                LastCollisionTime = Time.fixedTime;
            }
        }

        void FixedUpdate()
        {
            /* Update the water velocities */
            bool isVisible = false;
            for(int i = 0; i < Renderers.Length; ++i)
            {
                if(Renderers[i].isVisible)
                {
                    isVisible = true;
                    break;
                }
            }
            if(!isVisible) { return; }

            // First pass computes new velocities from the current heights only, so the update
            // order within this loop does not change the result.
            for (int i = 1; i < m_waterPointPositions.Length - 1; i++)
            {
                float x = m_waterPointPositions[i].x;
                float y = m_waterPointPositions[i].y;
                float velocity = m_waterPointVelocities[i];

                // Friction like behaviour
                var targetVelocity = velocity * (1.0f - Damping * Time.fixedDeltaTime);

                // Bounce up down
                if (y >= WaterLevel)
                {
                    // In the air
                    // Gravity acts
                    targetVelocity += GravityScale * Physics2D.gravity.y * Time.fixedDeltaTime;
                    // Bouncy down
                    float bounce = BounceDown * (WaterLevel - y) * Time.fixedDeltaTime;
                    // Above the rest level, scaled gravity and the weaker BounceDown spring pull
                    // the point down.
                    targetVelocity += bounce;
                }
                else
                {
                    // Under the water
                    // Buoyancy acts
                    float bounce = BounceUp * (WaterLevel - y) * Time.fixedDeltaTime;
                    // Below the rest level, BounceUp pushes the point back up; a point 0.1 under
                    // with BounceUp 5 and dt 0.02 gains 0.01 per step.
                    targetVelocity += bounce;
                }

                // Bounce with two neighbours
                if (i >= 2)
                {
                    // Couples each point to those two indices away; the guards keep i-2 and i+2
                    // inside the array, so the ghost points act as fixed anchors for indices 2 and
                    // Length-3.
                    targetVelocity += SurfaceBounce * (m_waterPointPositions[i - 2].y - y) * Time.fixedDeltaTime;
                }
                if (i < m_waterPointPositions.Length - 2)
                {
                    targetVelocity += SurfaceBounce * (m_waterPointPositions[i + 2].y - y) * Time.fixedDeltaTime;
                }

                targetVelocity = ClampVelocity(targetVelocity);
                m_waterPointVelocities[i] = targetVelocity;

                /* Little splashy experiment */
                if (targetVelocity < 0 && velocity > 0 && y - WaterLevel > ImpactStrength) { Splash(x, y); }
            }

            /* Update the water positions - this is what we actually see. */
            for (int i = 1; i < m_waterPointPositions.Length - 1; i++)
            {
                // Update water point position using velocity
                float y = m_waterPointPositions[i].y;
                float velocity = m_waterPointVelocities[i];
                y += velocity * Time.fixedDeltaTime;

                // Apply some clamping so the water doesn't over splash
                float minY = WaterLevel - 0.5f * m_waterPointDepths[i];
                // Movement is limited to half the bed depth below the rest level and the full
                // depth above it; depth 0.4 allows -0.2 to +0.4. At a limit, velocity heading
                // further out is zeroed.
                float maxY = WaterLevel + 1.0f * m_waterPointDepths[i];

                if (y < minY)
                {
                    y = minY;
                    velocity = Mathf.Max(velocity, 0.0f);
                }
                else if (y > maxY)
                {
                    y = maxY;
                    velocity = Mathf.Min(velocity, 0.0f);
                }

                // Update the actual positions
                m_waterPointPositions[i].y = y;
                m_waterPointVelocities[i] = velocity;
            }
        }

        /// <summary>
        /// Even indices are the surface vertices in GenerateMeshes' interleaved order; only those
        /// are moved, and the bed vertices stay fixed.
        /// </summary>
        void Update()
        {
            bool isVisible = false;
            for (int i = 0; i < Renderers.Length; ++i)
            {
                if (Renderers[i].isVisible)
                {
                    isVisible = true;
                    break;
                }
            }
            if (!isVisible) { return; }

            int i0 = 1;
            CubicPoly poly = CubicPoly.CatmullRom(
                m_waterPointPositions[i0 - 1],
                m_waterPointPositions[i0 + 0],
                m_waterPointPositions[i0 + 1],
                m_waterPointPositions[i0 + 2]
            );

            for (int m = 0; m < Meshes.Count; m++)
            {
                Mesh mesh = Meshes[m];
                var vertices = m_vertices[m];

                /* Update Vertex Heights */
                for (int i = 0; i < vertices.Length; i += 2)
                {
                    float x = vertices[i].x;
                    // The segment index i0 only moves forward and is not reset between meshes,
                    // which relies on vertex x increasing across the mesh list. The bound Length-3
                    // keeps i0+2 valid.
                    if (i0 < m_waterPointPositions.Length - 3 && x > m_waterPointPositions[i0 + 1].x)
                    {
                        for (; i0 < m_waterPointPositions.Length - 3 && x > m_waterPointPositions[i0 + 1].x; i0++) {}
                        poly = CubicPoly.CatmullRom(
                            m_waterPointPositions[i0 - 1],
                            m_waterPointPositions[i0 + 0],
                            m_waterPointPositions[i0 + 1],
                            m_waterPointPositions[i0 + 2]
                        );
                    }

                    // InverseLerp clamps t to 0..1, so vertices outside the segment take its end
                    // heights.
                    float t = Mathf.InverseLerp(m_waterPointPositions[i0].x, m_waterPointPositions[i0 + 1].x, x);
                    vertices[i].y = poly.Evaluate(t).y;
                }

                // Clear drops the triangles, so they are saved first and assigned after the
                // vertices they index. RecalculateBounds keeps culling in step with the wave
                // heights.
                var triangles = mesh.triangles;
                mesh.Clear();
                mesh.MarkDynamic();
                mesh.vertices = vertices;
                mesh.triangles = triangles;
                mesh.RecalculateBounds();
            }
        }

        private void Splash(float meshX, float meshY)
        {
            Splash(meshX, meshY, Vector2.up);
        }

        /// <summary>
        /// The sound plays only when it is not already playing and the current vehicle's world x
        /// exceeds 0.9.
        /// </summary>
        private void Splash(float meshX, float meshY, Vector2 velocity)
        {
            if (AudioSet != null && !AudioSet.IsPlaying("Splash"))
            {
                if (VehicleController.Current.Body.VehicleTransform.position.x > 0.9f)
                {
                    AudioSet.Play("Splash");
                }
            }

            SplashAccumulator += UnityEngine.Random.Range(1, 10);
            if (SplashAccumulator > 25 && SplashPool != null)
            {
                SplashAccumulator = 0;
                // Water points live in mesh-local space, so they are converted to world space
                // before spawning.
                var worldPosition = Transform.TransformPoint(new Vector3(meshX, meshY, 0.0f));
                var instance = SplashPool.Spawn(worldPosition);
                var body = instance.GetComponent<Rigidbody2D>();
                if (body)
                {
                    body.velocity = velocity;
                }
            }
        }

        public void AddImpact(Vector2 worldPosition, float width, float strength)
        {
            AddImpact(worldPosition, width, new Vector2(0.0f, strength));
        }

        /// <summary>
        /// Only the vertical component matters: ImpactStrength 0.125 and velocity (2,-4) give a
        /// force of -0.5, added to every point between the clamped bounds and then capped by
        /// ClampVelocity.
        /// </summary>
        public void AddImpact(Vector2 worldPosition, float width, Vector2 velocity)
        {
            Vector3 localPosition = Transform.InverseTransformPoint(worldPosition);
            float impact = localPosition.x;
            float force = ImpactStrength * Vector2.Dot(velocity, Vector2.up);
            float spacing = m_waterPointPositions[1].x - m_waterPointPositions[0].x;
            // Width is kept just above one spacing so an impact inside the span always reaches at
            // least one point; bounds clamped to MeshRangeX never touch the ghost points.
            width = Mathf.Max(width, spacing + 0.001f);
            float min = Mathf.Max(MeshRangeX[0], impact - 0.5f * width);
            float max = Mathf.Min(MeshRangeX[1], impact + 0.5f * width);
            for (int i = 0; i < m_waterPointPositions.Length; i++)
            {
                float x = m_waterPointPositions[i].x;
                if (x < min || x > max)
                {
                    continue;
                }
                float y = m_waterPointPositions[i].y;
                float pointVelocity = m_waterPointVelocities[i];
                pointVelocity += force;
                pointVelocity = ClampVelocity(pointVelocity);
                m_waterPointVelocities[i] = pointVelocity;
                // With a positive threshold, only upward impacts of enough force splash here.
                if (force >= CollisionSplashMinV) { Splash(x, y, velocity); }
            }
        }

        /// <summary>
        /// Takes local x and interpolates linearly between the first point at or beyond xPos and
        /// the one before it, unlike the curved interpolation that Update renders. A position left
        /// of every point uses point 0.
        /// </summary>
        public float CurrentWaterLevel(float xPos)
        {
            int idx = 0;
            for (int i = 0; i < m_waterPointPositions.Length; ++i)
            {
                float x = m_waterPointPositions[i].x;
                if (x >= xPos)
                {
                    idx = i;
                    break;
                }
            }
            idx = Mathf.Clamp(idx, 1, m_waterPointPositions.Length - 1);
            int prev_idx = idx - 1;
            Vector2 prev = m_waterPointPositions[prev_idx];
            Vector2 cur = m_waterPointPositions[idx];
            return Mathf.Lerp(prev.y, cur.y, Mathf.InverseLerp(prev.x, cur.x, xPos));
        }

        /// <summary>
        /// Also reachable from the context menu item on m_testNormalizedCenter. It only works
        /// during play because the point arrays are created in Start, and strength -1 pushes the
        /// surface down by ImpactStrength.
        /// </summary>
        [ContextMenu("Add Impact")]
        public void MenuAddImpact()
        {
            if (Application.isPlaying)
            {
                float meshX = Mathf.Lerp(MeshRangeX[0], MeshRangeX[1], TestNormalizedCenter);
                AddImpact(Transform.TransformPoint(new Vector2(meshX, 0.0f)), TestImpactWidth, -1.0f);
            }
            else
            {
                Debug.Log("You need to be playing to add impacts", this);
            }
        }

        /// <summary>
        /// Keeps the sign and caps the magnitude; with a maximum of 1, -2.3 becomes -1.
        /// </summary>
        private float ClampVelocity(float v)
        {
            return Mathf.Sign(v) * Mathf.Min(Mathf.Abs(v), VerticalVelocityMax);
        }

        /// <summary>
        /// Converts a local point to world space with a small z offset, so the cross is drawn just
        /// in front of the mesh plane.
        /// </summary>
        private void DrawDebugX(Vector2 p, Color color)
        {
            DrawDebugX(Transform.TransformPoint(new Vector3(p.x, p.y, -0.01f)), color);

        }

        private void DrawDebugX(Vector3 p, Color color)
        {
            var size = 0.05f;
            // Passed as Debug.DrawLine's duration, so each cross stays visible for 0.02 seconds.
            float thickness = 0.02f;
            Debug.DrawLine(
                p + new Vector3(0.0f, size, 0.0f),
                p - new Vector3(0.0f, size, 0.0f),
                color,
                thickness
            );
            Debug.DrawLine(
                p + new Vector3(size, 0.0f, 0.0f),
                p - new Vector3(size, 0.0f, 0.0f),
                color,
                thickness
            );
        }

        public Mesh[] RegenerateMeshes(int maxVerts)
        {
            return TileCurve.RegenerateMeshes(this, maxVerts);
        }

        public MonoBehaviour Mono
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns null when no TileCurve is found in the parents; maxVerts is raised to 4 so every
        /// chunk can hold at least one quad.
        /// </summary>
        public Mesh[] GenerateMeshes(int maxVerts)
        {
            var curve = GetComponentInParent<TileCurve>();
            if (curve != null)
            {
                maxVerts = Mathf.Max(maxVerts, 4);

                var verts = new List<Vector3>();
                var indices = new List<int>();
                var output = new List<Mesh>();
                var bounds = new List<Vector2>();

                float t = (Range[0] + Range[1]) * 0.5f;
                Vector3 center = curve.PointAt(t);
                float waterY = center.y + DepthAtCenter;

                // Points are produced in the curve's local space at Resolution density over Range;
                // lastSample counts every sample, including skipped ones, so chunk names follow
                // curve sample indices.
                TileCurvePointsEnumerator points = curve.GetPointsEnumerator(Resolution, Range);

                Vector2 cmin = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
                Vector2 cmax = new Vector2(float.NegativeInfinity, float.NegativeInfinity);

                int startSample = 0;
                int lastSample = -1;

                while (points.MoveNext())
                {
                    lastSample++;

                    Vector2 point = (Vector2)points.Current + new Vector2(0.0f, RoadOffsetY);

                    // Samples above the water line add nothing, and the next kept pair joins
                    // directly to the last kept pair.
                    if (point.y > waterY) { continue; }

                    var surfacePoint = new Vector3(point.x, waterY, 0.0f);

                    bounds.Add(point);
                    verts.Add(surfacePoint);
                    verts.Add(point);


                    /* Determine the min and max surface bounds */
                    ClampMinMax(surfacePoint, ref cmin, ref cmax);
                    ClampMinMax(point, ref cmin, ref cmax);

                    // Each new pair after the first closes a quad from the previous surface
                    // (i0-3), current surface (i0-1), current bed (i0) and previous bed (i0-2).
                    // With vertices 0 to 3 this gives triangles (0,2,3) and (3,1,0).
                    if (verts.Count >= 4)
                    {
                        int i0 = verts.Count - 1;

                        int toa = i0 - 3;
                        int tob = i0 - 1;
                        int toc = i0;
                        int td = toc;
                        int te = i0 - 2;

                        indices.Add(toa);
                        indices.Add(tob);
                        indices.Add(toc);
                        indices.Add(td);
                        indices.Add(te);
                        indices.Add(toa);
                    }

                    // Once a chunk reaches maxVerts-2 vertices it is emitted, and the next chunk
                    // starts by repeating the last pair so the strips meet without a gap. maxVerts
                    // 8 emits at 6 vertices, named with samples such as 0000-0002.
                    if (verts.Count >= maxVerts - 2)
                    {
                        var name = string.Format("{0}-{1:D4}-{2:D4}", this.name, startSample, lastSample);
                        output.Add(TileCurve.MakeMesh(verts, indices, name));

                        verts.Clear();
                        indices.Clear();
                        startSample = lastSample;
                        verts.Add(surfacePoint);
                        verts.Add(point);
                    }
                }
                /* Make (at least) one last mesh if there's anything left over */
                if (indices.Count > 0)
                {
                    var name = string.Format("{0}-{1:D4}-{2:D4}", this.name, startSample, lastSample);
                    output.Add(TileCurve.MakeMesh(verts, indices, name));
                }
                // The trigger box covers every surface and bed vertex; its offset and size come
                // from the running min and max.
                Collider.offset = (cmin + cmax) * 0.5f;
                Collider.size = cmax - cmin;

                return output.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Grows min and max component-wise; starting from positive and negative infinity, the
        /// first point sets both.
        /// </summary>
        private void ClampMinMax(Vector2 point, ref Vector2 min, ref Vector2 max)
        {
            min.x = Mathf.Min(min.x, point.x);
            min.y = Mathf.Min(min.y, point.y);
            max.x = Mathf.Max(max.x, point.x);
            max.y = Mathf.Max(max.y, point.y);
        }

        /// <summary>
        /// Start reads mesh.vertices and Update rewrites them, and Unity only allows that on
        /// readable meshes.
        /// </summary>
        public bool MakeReadableMeshes
        {
            get
            {
                return true;
            }
        }
    }

}
