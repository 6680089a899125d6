/*
 * Spawns weighted random prefabs over the trip's bounds and drifts them sideways with a wind
 * velocity. GenerateTile takes the bounds from the TripBuilder, raises their top by
 * HeightAboveHills, and walks a staggered grid. In each cell it rolls against Density, then
 * places, scales, depth-offsets and may flip a prefab under a new root object. Update then moves
 * each child of that root by Velocity and wraps any that leave the bounds on X to the other side.
 * The seed is stored for RegenerateTile, and Instance points to the most recently enabled manager.
 */
using UnityEngine;
using System;
using RoadTrip.Terrain;

namespace RoadTrip.Driving.Interactive
{
  public class CloudManager : MonoBehaviour, ITripBuilder
  {

    /// <summary>
    /// X is the minimum and Y the maximum wind speed; the default range is negative, so objects
    /// drift toward -X.
    /// </summary>
    [SerializeField]
    protected Vector2 m_windSpeedRange;
    public float WindSpeedMin { get { return m_windSpeedRange[0]; } }
    public float WindSpeedMax { get { return m_windSpeedRange[1]; } }

    [SerializeField]
    protected RandomSpawnSet m_spawnSet;
    public RandomSpawnSet Spawnables { get { return m_spawnSet; } protected set { m_spawnSet = value; } }

    [SerializeField]
    protected Vector2 m_spawnOffsetRangeZ;
    public Vector2 SpawnOffsetRangeZ { get { return m_spawnOffsetRangeZ; } set { m_spawnOffsetRangeZ = value; } }

    [SerializeField]
    protected Vector2 m_spawnScaleRange;
    public Vector2 SpawnScaleRange { get { return m_spawnScaleRange; } protected set { m_spawnScaleRange = value; } }

    [SerializeField]
    protected float m_heightAboveHills;
    public float HeightAboveHills { get { return m_heightAboveHills; } }

    /// <summary>
    /// Chance per grid cell, from 0 to 1, that a prefab is spawned.
    /// </summary>
    [Range(0, 1.0f)]
    [SerializeField]
    protected float m_density;
    public float Density { get { return m_density; } }

    /// <summary>
    /// Width and height of one spawn cell in world units.
    /// </summary>
    [SerializeField]
    protected Vector2 m_spawnGridSize;
    public Vector2 SpawnGridSize { get { return m_spawnGridSize; } }

    public Vector3 Velocity { get; set; }

    private Transform m_windTransform;

    [SerializeField]
    protected GameObject m_spawnedObjectRoot;
    public GameObject SpawnedObjectRoot { get { return m_spawnedObjectRoot; } protected set { m_spawnedObjectRoot = value; } }

    [SerializeField]
    protected int m_randomSeed;

    protected Bounds TripBounds { get; set; }

    // Shortcut to Singleton Instance
    private static CloudManager m_instance;
    /// <summary>
    /// Set on enable and cleared on disable only while it still points here, so disabling an older
    /// manager leaves a newer one in place.
    /// </summary>
    public static CloudManager Instance { get; protected set; }

    void Reset()
    {
      m_windSpeedRange = new Vector2(-0.4f, -0.1f);
      m_spawnOffsetRangeZ = new Vector2(1.0f, 3.0f);
      m_spawnScaleRange = new Vector2(3.0f, 5.0f);
      m_heightAboveHills = 15.0f;
      m_density = 0.325f;
      m_spawnGridSize = new Vector2(9.0f, 3.0f);
    }

    void OnEnable()
    {
      Instance = this;
      // A new random horizontal wind speed is picked each time the component is enabled.
      Velocity = new Vector3(UnityEngine.Random.Range(WindSpeedMin, WindSpeedMax), 0.0f, 0.0f);
    }

    void OnDisable()
    {
      if (Instance == this)
      {
        Instance = null;
      }
    }

    void Update()
    {
      if (HasGeneratedTile)
      {
        var deltaPos = Velocity * Time.deltaTime;
        foreach (Transform childTransform in SpawnedObjectRoot.transform)
        {
          if (childTransform)
          {
            childTransform.position += deltaPos;
            // With bounds from x=0 to x=100, an object reaching 100.2 is moved to 0.2, so the same
            // objects keep cycling through the bounds.
            if (childTransform.position.x > TripBounds.max.x)
            {
              Vector3 newPos = childTransform.position;
              newPos.x -= TripBounds.size.x;
              childTransform.position = newPos;
            }
            else if (childTransform.position.x < TripBounds.min.x)
            {
              Vector3 newPos = childTransform.position;
              newPos.x += TripBounds.size.x;
              childTransform.position = newPos;
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws six of the box's edges in the editor, three from the min corner and three from the max
    /// corner.
    /// </summary>
    void OnDrawGizmosSelected()
    {
      if (HasGeneratedTile)
      {
        Bounds b = TripBounds;
        Gizmos.DrawLine(b.min, new Vector3(b.min.x, b.min.y, b.max.z));
        Gizmos.DrawLine(b.min, new Vector3(b.max.x, b.min.y, b.min.z));
        Gizmos.DrawLine(b.min, new Vector3(b.min.x, b.max.y, b.min.z));
        Gizmos.DrawLine(b.max, new Vector3(b.max.x, b.max.y, b.min.z));
        Gizmos.DrawLine(b.max, new Vector3(b.max.x, b.min.y, b.max.z));
        Gizmos.DrawLine(b.max, new Vector3(b.min.x, b.max.y, b.max.z));
      }
    }

    /// <summary>
    /// Draws a red cross with arms one unit each way from the point, kept for ten seconds.
    /// </summary>
    void DrawDebugX(float x, float y, float z)
    {
      Vector3 point = new Vector3(x, y, z);
      Debug.DrawLine(point + new Vector3(0.0f, 1.0f, 0.0f), point - new Vector3(0.0f, 1.0f, 0.0f), Color.red, 10.0f);
      Debug.DrawLine(point + new Vector3(1.0f, 0.0f, 0.0f), point - new Vector3(1.0f, 0.0f, 0.0f), Color.red, 10.0f);
    }

    /// <summary>
    /// Uses Unity's object-to-bool conversion, so a destroyed root counts as no tile.
    /// </summary>
    public bool HasGeneratedTile
    {
      get
      {
        return SpawnedObjectRoot;
      }
    }

    public int TileRandomSeed
    {
      get
      {
        return m_randomSeed;
      }
      protected set
      {
        m_randomSeed = value;
      }
    }

    public void GenerateTile(int seed, TripBuilder tripBuilder)
    {
      // Delete any previously generated objects
      if (HasGeneratedTile)
      {
        // Deleting first makes repeated calls replace the layout instead of stacking a second one.
        DeleteGeneratedTile();
      }

      // Check if I actually spawn any objects
      if (Spawnables && Spawnables.TotalWeight > 0)
      {
        // With no spawn set or zero total weight nothing is created and HasGeneratedTile stays
        // false.
        SpawnedObjectRoot = new GameObject("Spawned Objects");
        Transform spawnRootTransform = SpawnedObjectRoot.transform;
        spawnRootTransform.parent = transform;
        spawnRootTransform.localPosition = Vector3.zero;
        spawnRootTransform.localRotation = Quaternion.identity;

        // The seed is passed by ref, and its value after this call is the one stored for
        // RegenerateTile.
        System.Random rand = TripBuilder.GetRandom(ref seed);
        TileRandomSeed = seed;

        Spawnables.OnNewTrip();

        TripBounds = tripBuilder.GetTripCurveBoundsSecondary();

        // Stretches the box up above its top centre, so rows extend above the curve; max.y 20 with
        // HeightAboveHills 15 runs the grid up to 35.
        var extraTopPoint = new Vector3(TripBounds.center.x, TripBounds.max.y + HeightAboveHills, TripBounds.center.z);
        var boundsBuffer = TripBounds;
        boundsBuffer.Encapsulate(extraTopPoint);
        TripBounds = boundsBuffer;

        bool oddRow = false;
        // Rows start at the bottom and step by the cell height; oddRow flips before each row, so
        // the first, third and later alternate rows are shifted half a cell right.
        for (float spawnY = TripBounds.min.y; spawnY < TripBounds.max.y; spawnY += SpawnGridSize.y)
        {
          oddRow = !oddRow;
          for (float spawnX = TripBounds.min.x; spawnX < TripBounds.max.x; spawnX += SpawnGridSize.x)
          {
            if (TripBuilder.RandomRange(rand, 0.0f, 1.0f) < Density)
            {
              SpawnableConfig spawnObject = Spawnables.GetRandomPrefabToSpawn(rand);
              if (spawnObject != null && spawnObject.Prefab != null)
              {
                spawnObject.OnSpawn();

                GameObject spawnInstance;
                if (Application.isPlaying)
                {
                  spawnInstance = Instantiate<GameObject>(spawnObject.Prefab, Vector3.zero, Quaternion.identity);
                }
                else
                {
                  spawnInstance = Instantiate<GameObject>(spawnObject.Prefab, Vector3.zero, Quaternion.identity);
                }
                Transform instanceTransform = spawnInstance.transform;
                instanceTransform.parent = spawnRootTransform;

                // Only prefabs that allow scaling draw a scale; the others keep 1, which also sets
                // their inset below.
                float randomScale = spawnObject.AllowScaling ? TripBuilder.RandomRange(rand, SpawnScaleRange[0], SpawnScaleRange[1]) : 1.0f;

                float spawnWidth = spawnObject.Width * randomScale;
                // Picks a random point in the cell, inset by half the scaled width on both axes; a
                // 9×3 cell at spawnX 0 with width 2 and scale 1 gives x in 1..8 and y in
                // spawnY+1..spawnY+2.
                Vector2 spawnPosition = new Vector2(
                  TripBuilder.RandomRange(rand, spawnX + 0.5f * spawnWidth, spawnX + SpawnGridSize.x - 0.5f * spawnWidth),
                  TripBuilder.RandomRange(rand, spawnY + 0.5f * spawnWidth, spawnY + SpawnGridSize.y - 0.5f * spawnWidth));

                // offset odd rows
                if (oddRow)
                {
                  spawnPosition.x += SpawnGridSize.x * 0.5f;
                }

                // Depth follows height: the bottom of the bounds gets SpawnOffsetRangeZ.x and the
                // top gets .y, so with the defaults an object halfway up sits 2 units further
                // along Z than the root.
                float randomOffsetZ = Mathf.Lerp(SpawnOffsetRangeZ[0], SpawnOffsetRangeZ[1], Mathf.InverseLerp(TripBounds.min.y, TripBounds.max.y, spawnPosition.y));

                float instantiateZ = instanceTransform.parent.position.z + randomOffsetZ;
                instanceTransform.position = new Vector3(spawnPosition.x, spawnPosition.y, instantiateZ);
                instanceTransform.localRotation = Quaternion.identity;

                // When flipping is allowed and the roll returns 1, the object is mirrored by
                // pointing its right axis along -X.
                if (spawnObject.AllowRandomFlipX && TripBuilder.RandomRange(rand, 0, 2) == 1)
                {
                  instanceTransform.right = Vector3.left;
                }

                if (spawnObject.AllowScaling)
                {
                  instanceTransform.localScale = new Vector3(randomScale, randomScale, randomScale);
                }
              }
            }
          }
        }
      }
    }

    public void RegenerateTile(TripBuilder trip)
    {
      // Reuses the seed stored by the last GenerateTile.
      GenerateTile(TileRandomSeed, trip);
    }

    public void DeleteGeneratedTile()
    {
      if (HasGeneratedTile)
      {
        // Destroy is for play mode and DestroyImmediate for edit mode; clearing the reference
        // afterwards makes HasGeneratedTile read false straight away.
        if (Application.isPlaying)
        {
          Destroy(SpawnedObjectRoot);
        }
        else
        {
          DestroyImmediate(SpawnedObjectRoot);
        }
        SpawnedObjectRoot = null;
      }
    }
  }
}
