/*
 * Fills the parent TileCurve with spawned child objects under a new root: first landmarks chosen
 * by trip distance, then a random count of weighted random objects. Each object is placed at a
 * normalized x along the curve, with a random vertical offset and a depth derived from that
 * offset, plus optional flip, curve alignment and scale. GenerateTile deletes any previous root
 * and builds a System.Random from the seed; it stores the seed as left by TripBuilder.GetRandom so
 * RegenerateTile can repeat the layout. When overlap prevention is on, a list of free normalized x
 * intervals starts as SpawnRangeX, is sampled by GetRandomSpawnX and is shrunk by ExcludeRange
 * after each placement.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RoadTrip.Terrain
{
	public class TileCurveSpawner : MonoBehaviour, ITripBuilder
	{
		[SerializeField]
		private RandomSpawnSet m_spawnSet;

		/// <summary>
		/// GenerateTile passes SpawnCountMax + 1 as the upper bound to TripBuilder.RandomRange when
		/// drawing the count.
		/// </summary>
		[SerializeField]
		protected int m_spawnCountMin;

		[SerializeField]
		protected int m_spawnCountMax;

		/// <summary>
		/// Normalized fraction of the curve (0..1) where objects may go; it seeds the free interval
		/// list, and ExcludeRange clamps to this same 0..1 space.
		/// </summary>
		[SerializeField]
		protected Vector2 m_spawnRangeX;

		[SerializeField]
		protected bool m_preventOverlapX;

		[SerializeField]
		protected Vector2 m_spawnOffsetRangeY;

		/// <summary>
		/// The Z offset is not drawn separately but mapped from where the Y offset falls in its
		/// range; with the Reset defaults, Y = -1.5 gives t = 0.5 and Z = -0.105.
		/// </summary>
		[SerializeField]
		protected Vector2 m_spawnOffsetRangeZ;

		[SerializeField]
		protected Vector2 m_spawnScaleRange;

		[SerializeField]
		protected GameObject m_spawnedObjectRoot;

		/// <summary>
		/// Holds the seed left by TripBuilder.GetRandom after the last generation, so
		/// RegenerateTile can reproduce it.
		/// </summary>
		[SerializeField]
		protected int m_randomSeed;

		[SerializeField]
		protected TripDistanceSpawnSet m_tripDistanceSpawnSet;

		public RandomSpawnSet Spawnables
		{
			get { return m_spawnSet; }
			protected set { m_spawnSet = value; }
		}

		public int SpawnCountMin
		{
			get { return m_spawnCountMin; }
			set { m_spawnCountMin = value; }
		}
		public int SpawnCountMax
		{
			get { return m_spawnCountMax; }
			set { m_spawnCountMax = value; }
		}

		public Vector2 SpawnRangeX
		{
			get { return m_spawnRangeX; }
			set { m_spawnRangeX = value; }
		}

		public bool PreventOverlapX { get { return m_preventOverlapX; } }

		public Vector2 SpawnOffsetRangeY { 
			get { return m_spawnOffsetRangeY; } 
			set { m_spawnOffsetRangeY = value; }
		}

		public Vector2 SpawnOffsetRangeZ {
			get { return m_spawnOffsetRangeZ; }
			set { m_spawnOffsetRangeZ = value; }
		}

		public Vector2 SpawnScaleRange {
			get { return m_spawnScaleRange; }
			protected set { m_spawnScaleRange = value; }
		}

		public GameObject SpawnedObjectRoot {
			get { return m_spawnedObjectRoot; }
			protected set { m_spawnedObjectRoot = value; }
		}

		public TripDistanceSpawnSet TripDistanceSpawnSet { get { return m_tripDistanceSpawnSet; } }

		void Start()
		{
			// Skipping when a root already exists keeps objects that were generated earlier, for
			// example in the editor; otherwise seed 0 is used.
			if (!HasGeneratedTile)
			{
				GenerateTile(0, TripBuilder.Current);
			}
		}

		void Reset()
		{
			SpawnCountMin = 10;
			SpawnCountMax = 20;
			SpawnRangeX = new Vector2(0.0f, 1.0f);
			SpawnOffsetRangeY = new Vector2(-3.0f, 0.0f);
			SpawnOffsetRangeZ = new Vector2(-0.2f, -0.01f);
			SpawnScaleRange = Vector2.one;
		}

		void OnValidate()
		{
			// A nonpositive end becomes 1 and a reversed pair is then swapped, so (0, 0.5) becomes
			// (1, 0.5) and then (0.5, 1).
			if (SpawnScaleRange[0] <= 0.0f)
			{
				SpawnScaleRange = new Vector2(1.0f, SpawnScaleRange[1]);
			}

			if (SpawnScaleRange[1] <= 0.0f)
			{
				SpawnScaleRange = new Vector2(SpawnScaleRange[0], 1.0f);
			}

			if (SpawnScaleRange[1] < SpawnScaleRange[0])
			{
				SpawnScaleRange = new Vector2(SpawnScaleRange[1], SpawnScaleRange[0]);
			}
		}

		void OnDrawGizmosSelected()
		{
			if (Spawnables == null)
			{
				return;
			}

			TileCurve tileCurve = GetComponentInParent<TileCurve>();
			if (tileCurve == null)
			{
				return;
			}

			Transform trans = GetComponent<Transform>();

			Gizmos.color = new Color(0.9f, 0.5f, 0.2f, 0.325f);

			// Each curve segment draws the lower and upper Y offset bounds plus a diagonal between
			// them, outlining the band where objects can land.
			TileCurvePointsEnumerator enumerator = tileCurve.GetPointsEnumerator(4.0f, SpawnRangeX);

			Vector3 offsetMin = new Vector3(0.0f, SpawnOffsetRangeY[0], 0.0f);
			Vector3 offsetMax = new Vector3(0.0f, SpawnOffsetRangeY[1], 0.0f);

			if (enumerator.MoveNext())
			{
				Vector3 curPos = trans.TransformPoint((Vector2)enumerator.Current);
				curPos.z = trans.position.z - 0.01f;
				while (enumerator.MoveNext())
				{
					Vector3 prevPos = curPos;
					curPos = trans.TransformPoint((Vector2)enumerator.Current);
					curPos.z = trans.position.z;
					Gizmos.DrawLine(prevPos + offsetMin, curPos + offsetMin);
					Gizmos.DrawLine(prevPos + offsetMax, curPos + offsetMax);
					Gizmos.DrawLine(prevPos + offsetMin, curPos + offsetMax);
				}
			}
		}

		/// <summary>
		/// Uses UnityEngine.Object's bool conversion, which is false both for null and for a
		/// destroyed object.
		/// </summary>
		public bool HasGeneratedTile { get { return (bool)SpawnedObjectRoot; } }

		public int TileRandomSeed
		{
			get { return m_randomSeed; }
			protected set { m_randomSeed = value; }
		}

		public void GenerateTile(int seed, TripBuilder tripBuilder)
		{
			if (HasGeneratedTile)
			{
				DeleteGeneratedTile();
			}

			TileCurve tileCurve = GetComponentInParent<TileCurve>();
			if (tileCurve != null)
			{
				List<Vector2> validSpawnRanges = new List<Vector2>();
				validSpawnRanges.Add(SpawnRangeX);

				// The root sits at zero local position and rotation under the spawner, so deleting
				// it removes every spawned object at once.
				SpawnedObjectRoot = new GameObject("Spawned Objects");
				Transform spawnRootTrans = SpawnedObjectRoot.transform;
				spawnRootTrans.parent = this.transform;
				spawnRootTrans.localPosition = Vector3.zero;
				spawnRootTrans.localRotation = Quaternion.identity;

				System.Random rnd = TripBuilder.GetRandom(ref seed);
				TileRandomSeed = seed;

				// spawn landmarks
				if (TripDistanceSpawnSet)
				{
					
					int tileId = tripBuilder.GetTileId(GetComponentInParent<Tile>());
					
					float minDist, maxDist;
					float tripDistance = tripBuilder.GetDistances(tileId, out minDist, out maxDist);

					// Maps SpawnRangeX onto the trip distance covered by this tile; with minDist
					// 100, maxDist 200 and SpawnRangeX (0.25, 0.75), landmarks between 125 and 175
					// are requested.
					float spawnDistance = maxDist - minDist;
					float minSpawnDist = minDist + SpawnRangeX[0] * spawnDistance;
					float maxSpawnDist = minDist + SpawnRangeX[1] * spawnDistance;

					List<TripDistanceSpawnConfig> landmarksToSpawn = TripDistanceSpawnSet.GetTripDistanceToSpawn(minSpawnDist, maxSpawnDist, tripDistance);
				
					foreach (TripDistanceSpawnConfig landmark in landmarksToSpawn)
					{
						if (landmark == null || landmark.Prefab == null)
						{
							continue;
						}

						// DistancePercentage is a fraction of the whole trip, so the tile bounds
						// are converted to fractions too; with a trip of 1000, a tile spanning
						// 100..200 and a percentage of 0.15, the landmark lands at x = 0.5.
						// InverseLerp clamps the result to 0..1.
						float tileMinDist = minDist / tripDistance;
						float tileMaxDist = maxDist / tripDistance;
						float xInRange = Mathf.InverseLerp(tileMinDist, tileMaxDist, landmark.DistancePercentage);

						// The landmark is always placed; only its footprint is removed from the
						// free intervals so later random objects avoid it. Its width is divided by
						// the tile's trip distance span.
						if (PreventOverlapX && landmark.Width > 0.0f)
						{
							float objectWidthWorld = landmark.Width; 
							float objectWidthLocal = objectWidthWorld / spawnDistance;
							Vector2 excludeRange = new Vector2(xInRange - (0.5f * objectWidthLocal), xInRange + (0.5f * objectWidthLocal));
							ExcludeRange(validSpawnRanges, excludeRange);
						}

						GameObject spawnedObj;
						if (Application.isPlaying)
						{
							spawnedObj = UnityEngine.Object.Instantiate(landmark.Prefab, Vector3.zero, Quaternion.identity);
						}
						else
						{
							spawnedObj = UnityEngine.Object.Instantiate(landmark.Prefab, Vector3.zero, Quaternion.identity);
						}

						spawnedObj.name = string.Format("{0} - {1}", landmark.Prefab.name, landmark.DistancePercentage);

						Transform spawnedObjTrans = spawnedObj.transform;
						spawnedObjTrans.parent = spawnRootTrans;

						Vector2 spawnPos = tileCurve.PointAt(xInRange);
						// Landmarks draw from the same rnd before random objects do, so a change
						// in landmark count shifts every later random draw for this tile.
						float offsetYLocal = TripBuilder.RandomRange(rnd, SpawnOffsetRangeY[0], SpawnOffsetRangeY[1]);
						Vector3 spawnPosLocal = spawnPos + Vector2.up * offsetYLocal;
						
						// transform to world coordinates from tile's local space
						spawnPos = tileCurve.transform.TransformPoint(spawnPosLocal);
						// adjust Z position using world coordinates
						float offsetZ = Mathf.Lerp(SpawnOffsetRangeZ[0], SpawnOffsetRangeZ[1], Mathf.InverseLerp(SpawnOffsetRangeY[0], SpawnOffsetRangeY[1], offsetYLocal));
						// Depth comes from the root's world z plus the offset, not from the curve
						// point.
						float objectZ = spawnedObjTrans.parent.position.z + offsetZ;
						spawnedObjTrans.position = new Vector3(
							spawnPos.x,
							spawnPos.y,
							objectZ
						);
						spawnedObjTrans.localRotation = Quaternion.identity;
					}

				}

				if (Spawnables)
				{
					Spawnables.OnNewTile();

					// spawn random objects
					if (Spawnables.TotalWeight > 0)
					{
						// The count is drawn even if every pick later turns out null or finds no
						// room.
						int spawnCount = TripBuilder.RandomRange(rnd, SpawnCountMin, SpawnCountMax + 1);
						for (int s = 0; s < spawnCount; s++)
						{
							SpawnableConfig contentToSpawn = Spawnables.GetRandomPrefabToSpawn(rnd);
							if (contentToSpawn == null || contentToSpawn.Prefab== null)
							{
								continue;
							}

							float scaleAmount = 1.0f;
							if (contentToSpawn.AllowScaling)
							{
								// Scale is drawn before the position so the overlap width below
								// accounts for it.
								scaleAmount = TripBuilder.RandomRange(rnd, SpawnScaleRange[0], SpawnScaleRange[1]);
							}

							float spawnPointX;
							if (PreventOverlapX && contentToSpawn.Width > 0.0f)
							{
								float objectWidthWorld = contentToSpawn.Width * scaleAmount;
								// Here the width is divided by the horizontal distance between the
								// curve anchors, unlike the landmark case, which divides by the
								// trip distance span.
								float spawnDistance = Mathf.Abs(tileCurve.AnchorB.x - tileCurve.AnchorA.x);

								float objectWidthLocal = objectWidthWorld / spawnDistance;
								spawnPointX = GetRandomSpawnX(rnd, validSpawnRanges, objectWidthLocal);
								// No free interval is wide enough for this object; the loop moves
								// on because a narrower pick may still fit.
								if (spawnPointX < 0.0f)
								{
									continue;
								}

								Vector2 excludeRange = new Vector2(spawnPointX - (0.5f * objectWidthLocal), spawnPointX + (0.5f * objectWidthLocal));
								ExcludeRange(validSpawnRanges, excludeRange);
							}
							else
							{
								// With zero width, a negative result ends the whole loop rather
								// than skipping one pick.
								spawnPointX = GetRandomSpawnX(rnd, validSpawnRanges, 0.0f);
								if (spawnPointX < 0.0f)
								{
									break;
								}
							}

							// Called only after a position is found, so skipped picks are not
							// reported.
							contentToSpawn.OnSpawn();

							GameObject spawnedObj;
							if (Application.isPlaying)
							{
								spawnedObj = UnityEngine.Object.Instantiate(contentToSpawn.Prefab, Vector3.zero, Quaternion.identity);
							}
							else
							{
								spawnedObj = UnityEngine.Object.Instantiate(contentToSpawn.Prefab, Vector3.zero, Quaternion.identity);
							}

							Transform spawnedObjTrans = spawnedObj.transform;
							spawnedObjTrans.parent = spawnRootTrans;

							Vector2 spawnPos = tileCurve.PointAt(spawnPointX);
							float offsetYLocal = TripBuilder.RandomRange(rnd, SpawnOffsetRangeY[0], SpawnOffsetRangeY[1]);
							Vector3 spawnPosLocal = spawnPos + Vector2.up * offsetYLocal;

							// transform to world coordinates from tile's local space
							spawnPos = tileCurve.transform.TransformPoint(spawnPosLocal);
							// adjust Z position using world coordinates
							float offsetZ = Mathf.Lerp(SpawnOffsetRangeZ[0], SpawnOffsetRangeZ[1], Mathf.InverseLerp(SpawnOffsetRangeY[0], SpawnOffsetRangeY[1], offsetYLocal));
							float objectZ = spawnedObjTrans.parent.position.z + offsetZ;
							spawnedObjTrans.position = new Vector3(
								spawnPos.x,
								spawnPos.y,
								objectZ
							);
							spawnedObjTrans.localRotation = Quaternion.identity;

							// flip?
							if (contentToSpawn.AllowRandomFlipX && TripBuilder.RandomRange(rnd, 0, 2) == 1)
							{
								// Pointing the local right axis left turns the object 180 degrees
								// about Y, mirroring it horizontally.
								spawnedObjTrans.right = Vector3.left;
							}

							// align with curve?
							if (contentToSpawn.AlignToCurve)
							{
								Vector2 curveNormAt = tileCurve.NormalAt(spawnPointX);
								// Subtracting 90 degrees makes the object's up axis follow the
								// normal, so a normal of (0, 1) gives no rotation. Multiplying
								// onto the current rotation keeps any flip.
								float rotZ = Mathf.Atan2(curveNormAt.y, curveNormAt.x) * Mathf.Rad2Deg - 90.0f;
								spawnedObjTrans.localRotation = Quaternion.Euler(0, 0, rotZ) * spawnedObjTrans.localRotation;
							}

							if (contentToSpawn.AllowScaling)
							{
								spawnedObjTrans.localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
							}
						}
					}

				}
			}
		}

		public void RegenerateTile(TripBuilder trip)
		{
			// Reuses the stored seed so the same layout is produced again, as long as the spawn
			// sets and trip data are unchanged.
			GenerateTile(TileRandomSeed, trip);
		}

		public void DeleteGeneratedTile()
		{
			if (HasGeneratedTile)
			{
				// Destroy is deferred to the end of the frame in play mode; in edit mode
				// DestroyImmediate is used. The reference is cleared in either case so
				// HasGeneratedTile turns false at once.
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(SpawnedObjectRoot);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(SpawnedObjectRoot);
				}
				SpawnedObjectRoot = null;
			}
		}


		/// <summary>
		/// Sums the lengths of the intervals that are at least requiredWidth long, draws a point in
		/// that total, then walks those intervals to map the point back. For example, with (0, 0.2)
		/// and (0.5, 1), a width of 0.1 and a draw of 0.45, the point passes the first interval
		/// (0.2) and lands halfway through the second, giving x = 0.75. x is then clamped so the
		/// whole width fits: a draw of 0.01 becomes 0.05.
		/// </summary>
		static float GetRandomSpawnX(System.Random rnd, List<Vector2> validRanges, float requiredWidth)
		{
			// calculate total valid range
			float totalValidRange = 0.0f;
			foreach (Vector2 r in validRanges)
			{
				float rangeSize = r[1] - r[0];
				if (rangeSize >= requiredWidth)
				{ 
					totalValidRange += rangeSize;
				}
			}

			// pick a random spawnpoint with the total range
			float randRangePoint = TripBuilder.RandomRange(rnd, 0.0f, totalValidRange);

			// translate the chosen spawn point to between the ranges
			float accumulatedDist = 0.0f;
			foreach (Vector2 r in validRanges)
			{
				float rangeSize = r[1] - r[0];
				if (rangeSize < requiredWidth)
				{
					continue;
				}

				if (randRangePoint <= accumulatedDist + rangeSize)
				{
					float x = Mathf.Lerp(r[0], r[1], Mathf.InverseLerp(accumulatedDist, accumulatedDist + rangeSize, randRangePoint));
					if (x - (0.5f * requiredWidth) < r[0])
					{
						x = r[0] + (0.5f * requiredWidth);
					}
					else if (x + (0.5f * requiredWidth) > r[1])
					{
						x = r[1] - (0.5f * requiredWidth);
					}
					return x;
				}

				accumulatedDist += rangeSize;
			}

			// should not get here
			return -1.0f;
		}

		/// <summary>
		/// Clamps to 0..1, orders the ends and ignores zero-length ranges. The first pass handles a
		/// range that matches or sits inside one interval: an exact match is removed, a shared
		/// start trims the front, a shared end trims the back, and a strictly inner range splits
		/// the interval, so (0, 1) minus (0.4, 0.6) gives (0, 0.4) and (0.6, 1).
		/// </summary>
		static void ExcludeRange(List<Vector2> validRanges, Vector2 excludeRange)
		{
			excludeRange[0] = Mathf.Clamp01(excludeRange[0]);
			excludeRange[1] = Mathf.Clamp01(excludeRange[1]);

			if (excludeRange[1] < excludeRange[0])
			{
				excludeRange = new Vector2(excludeRange[1], excludeRange[0]);
			}
			else if (excludeRange[0] == excludeRange[1])
			{
				return;
			}

			// remove any fully eclipsed ranges
			// modify any semi-eclipsed ranges
			for (int i = 0; i < validRanges.Count; i++)
			{
				// remove exact same range
				if (excludeRange == validRanges[i])
				{
					validRanges.RemoveAt(i);
					return;
				}
				if (excludeRange[0] == validRanges[i][0] && excludeRange[1] < validRanges[i][1])
				{
					validRanges[i] = new Vector2(excludeRange[1], validRanges[i][1]);
					return;
				}
				if (excludeRange[1] == validRanges[i][1] && excludeRange[0] > validRanges[i][0])
				{
					validRanges[i] = new Vector2(validRanges[i][0], excludeRange[0]);
					continue;
				}
				if (excludeRange[0] > validRanges[i][0] && excludeRange[1] < validRanges[i][1])
				{
					Vector2 split1 = new Vector2(excludeRange[1], validRanges[i][1]);
					validRanges[i] = new Vector2(validRanges[i][0], excludeRange[0]);
					validRanges.Insert(i + 1, split1);
					return;
				}
			}

			// reparse for instances of overlap
			for (int i = 0; i < validRanges.Count; i++)
			{
				// Partial overlaps are handled by recursion on the first interval ending past the
				// range start: first the intersection is removed, then the rest of the range. For
				// example, (0, 0.4) and (0.6, 1) minus (0.3, 0.7) ends as (0, 0.3) and (0.7, 1).
				if (excludeRange[0] < validRanges[i][1])
				{
					float minIntersect = Mathf.Max(validRanges[i][0], excludeRange[0]);
					float maxIntersect = Mathf.Min(validRanges[i][1], excludeRange[1]);

					// exclude between intersect points
					ExcludeRange(validRanges, new Vector2(minIntersect, maxIntersect));
					// exlude between intersect and remaining excludeRange
					ExcludeRange(validRanges, new Vector2(maxIntersect, excludeRange[1]));
					return;
				}
			}
		}
    }
}
