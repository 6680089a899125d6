using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RoadTrip.Core;
using JalteTra;

namespace RoadTrip.Packing
{
    /// <summary>
    /// A clothes line that constructs its mesh automatically at runtime.
    /// </summary>
    public class Clothesline : MonoBehaviour
    {
        #region Serialized Fields
        /// <summary>
        /// The material to use when rendering the line.
        /// </summary>
        [Header("Line")]
        [SerializeField]
        protected Material m_material;

        /// <summary>
        /// The thickness of the line.
        /// </summary>
        [SerializeField]
        protected float m_thickness;

        /// <summary>
        /// The location of the left endpoint.
        /// </summary>
        [SerializeField]
        protected GameObject m_endLeft;

        /// <summary>
        /// The base clothing slots.
        /// </summary>
        [SerializeField]
        protected GameObject[] m_baseClothingLocations;

        /// <summary>
        /// The location of the right endpoint.
        /// </summary>
        [SerializeField]
        protected GameObject m_endRight;

        /// <summary>
        /// The point mass to use when sampling points along the base line.
        /// </summary>
        [SerializeField]
        protected GameObject m_samplePointMass;

        /// <summary>
        /// The number of point masses to insert along the base line.
        /// </summary>
        [SerializeField]
        protected int m_baseMassCount;


        /// <summary>
        /// The list of clothing available to attach to the line.
        /// </summary>
        [Header("Clothing")]
        [SerializeField]
        protected List<Clothing> m_allClothing;

        /// <summary>
        /// The distance needed to drag a clothing item for it to get detached.
        /// </summary>
        [SerializeField]
        protected float m_detachDistance;

        /// <summary>
        /// The clothing spawn object.
        /// </summary>
        [SerializeField]
        protected GameObject m_sampleClothespin;

        /// <summary>
        /// Delay after a clothing item is detached before its slot is refilled.
        /// </summary>
        [SerializeField]
        protected float m_clothingRespawnDelay;

        /// <summary>
        /// The list of accessories available to place on top of the clothing.
        /// </summary>
        [Header("Accessories")]
        [SerializeField]
        protected List<PackableObject> m_allAccessories;

        /// <summary>
        /// The accessory spawn object.
        /// </summary>
        [SerializeField]
        protected GameObject m_accessoryPosition;

        /// <summary>
        /// The delay after an accessory is packed before getting a new one.
        /// </summary>
        [SerializeField]
        protected float m_accessoryRespawnDelay;
        #endregion // Serialized Fields


        #region Non-Serialized Fields

        private Transform m_transform;
        private Transform m_transformEndLeft;
        private Transform m_transformEndRight;
        private Transform m_transformAccessorySpawn;
        private Suitcase m_suitcase;
        private AudioSet m_AudioSet;
        #endregion // Non-Serialized Fields


        #region Properties

        /// <summary>
        /// Gets the material to use when rendering the line.
        /// </summary>
        protected Material Material
        {
            get { return m_material; }
        }

        /// <summary>
        /// Gets the thickness of the line.
        /// </summary>
        protected float Thickness
        {
            get { return m_thickness; }
        }

        /// <summary>
        /// Gets the location of the left endpoint.
        /// </summary>
        protected Transform EndLeft
        {
            get
            {
                // Unity's bool conversion treats a destroyed Transform as false, so the lookup
                // repeats after destruction.
                if (!m_transformEndLeft)
                {
                    m_transformEndLeft = m_endLeft.GetComponent<Transform>();
                }

                return m_transformEndLeft;
            }
        }

        /// <summary>
        /// Gets the location of the right endpoint.
        /// </summary>
        protected Transform EndRight
        {
            get
            {
                if (!m_transformEndRight)
                {
                    m_transformEndRight = m_endRight.GetComponent<Transform>();
                }

                return m_transformEndRight;
            }
        }

        /// <summary>
        /// Gets the position of the left endpoint.
        /// </summary>
        protected Vector3 EndPositionLeft
        {
            get
            {
                if (!m_transformEndLeft)
                {
                    m_transformEndLeft = m_endLeft.GetComponent<Transform>();
                }

                return m_transformEndLeft.position;
            }
        }

        /// <summary>
        /// Gets the position of the right endpoint.
        /// </summary>
        protected Vector3 EndPositionRight
        {
            get
            {
                if (!m_transformEndRight)
                {
                    m_transformEndRight = m_endRight.GetComponent<Transform>();
                }

                return m_transformEndRight.position;
            }
        }

        /// <summary>
        /// Gets the base clothing locations.
        /// </summary>
        protected GameObject[] BaseClothingLocations
        {
            get { return m_baseClothingLocations; }
        }

        /// <summary>
        /// Gets the maximum number of clothing this clothesline can accommodate.
        /// </summary>
        protected int MaxClothingCount
        {
            get { return BaseClothingLocations.Length; }
        }

        /// <summary>
        /// Gets the point mass sample.
        /// </summary>
        protected GameObject SamplePointMass
        {
            get { return m_samplePointMass; }
        }

        /// <summary>
        /// Gets the base mass count.
        /// </summary>
        protected int BaseMassCount
        {
            get { return m_baseMassCount; }
        }

        /// <summary>
        /// Gets the list of available clothing.
        /// </summary>
        protected List<Clothing> AllClothing
        {
            get { return m_allClothing; }
        }

        /// <summary>
        /// Gets the distance needed to drag a clothing item for it to get
        /// detached.
        /// </summary>
        public float DetachDistance
        {
            get { return m_detachDistance; }
            protected set { m_detachDistance = value; }
        }

        /// <summary>
        /// Gets the sample clothing point.
        /// </summary>
        protected GameObject SampleClothespin
        {
            get { return m_sampleClothespin; }
        }

        /// <summary>
        /// Gets the clothing respawn delay.
        /// </summary>
        protected float ClothingRespawnDelay
        {
            get { return m_clothingRespawnDelay; }
        }


        /// <summary>
        /// Gets the list of available accessories.
        /// </summary>
        protected List<PackableObject> AllAccessories
        {
            get { return m_allAccessories; }
        }

        /// <summary>
        /// Gets the accessory spawn point.
        /// </summary>
        protected Transform AccessorySpawn
        {
            get
            {
                if (!m_transformAccessorySpawn)
                {
                    m_transformAccessorySpawn = m_accessoryPosition.GetComponent<Transform>();
                }

                return m_transformAccessorySpawn;
            }
        }

        /// <summary>
        /// Gets the accessory respawn delay.
        /// </summary>
        protected float AccessoryRespawnDelay
        {
            get { return m_accessoryRespawnDelay; }
        }


        /// <summary>
        /// Gets this clothesline's transform.
        /// </summary>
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
        /// Gets the joints that this clothesline system uses.
        /// </summary>
        private List<DistanceJoint2D> Joints { get; set; }

        /// <summary>
        /// Gets the mesh that has been constructed.
        /// </summary>
        protected Mesh ConstructedMesh { get; set; }

        /// <summary>
        /// Gets or sets the clothing attached to the line.
        /// </summary>
        public Clothing[] ActiveClothing { get; protected set; }

        /// <summary>
        /// Gets the number of active clothing.
        /// </summary>
        protected int ActiveClothingCount
        {
            get
            {
                // Counts filled slots; this is 0 before the first AddClothing creates the array.
                int clothingCount = 0;
                if (ActiveClothing != null)
                {
                    for (int i = 0; i < ActiveClothing.Length; ++i)
                    {
                        if (ActiveClothing[i] != null)
                        {
                            ++clothingCount;
                        }
                    }
                }

                return clothingCount;
            }
        }

        /// <summary>
        /// Gets the active accessory in the game.
        /// </summary>
        protected PackableObject ActiveAccessory { get; set; }


        /// <summary>
        /// Gets the clothesline's parent suitcase.
        /// </summary>
        public Suitcase Suitcase
        {
            get
            {
                if (!m_suitcase)
                {
                    // Looks under the parent, so the Suitcase must share this object's parent, and
                    // a parent must exist.
                    m_suitcase = Transform.parent.GetComponentInChildren<Suitcase>();
                }

                return m_suitcase;
            }
        }


        /// <summary>
        /// Gets the active clothing spawn list.
        /// </summary>
        protected List<Clothing> ClothingSpawnList { get; set; }

        /// <summary>
        /// Gets the active accessory list.
        /// </summary>
        protected List<PackableObject> AccessorySpawnList { get; set; }

        public AudioSet AudioSet
        {
            get
            {
                m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }

        #endregion // Properties


        #region Awake/Start/Destroy

        /// <summary>
        /// Start this instance.
        /// </summary>
        private IEnumerator Start()
        {
            // The joints must exist before the endpoints move and before AddClothing searches
            // Joints for attachment points.
            CreateLine();

            // some slack from the endpoints
            float slack = 0.15f;
            // Joint lengths were set from the original gap. Moving each end 0.075 inward leaves
            // the rope 0.15 longer than the gap, so it sags.
            EndLeft.position += Vector3.right * slack * 0.5f;
            EndRight.position -= Vector3.right * slack * 0.5f;


            // spawn clothing up to the max count
            while (ActiveClothingCount < MaxClothingCount)
            {
                AddClothing();
            }

            ActiveAccessory = SpawnAccessory();
            // spawn new accessory when needed
            while (true)
            {
                yield return null;

                // Waits while the current accessory exists and reports IsOutOfSuitcase. A new one
                // spawns AccessoryRespawnDelay after it is destroyed or that flag clears. The
                // coroutine runs for the object's lifetime.
                while (ActiveAccessory && ActiveAccessory.IsOutOfSuitcase)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(AccessoryRespawnDelay);
                ActiveAccessory = SpawnAccessory();
            }
        } // Start

        /// <summary>
        /// Update is called once per frame.
        /// </summary>
        private void Update()
        {
            UpdateMesh();
        } // method Update

        #endregion // Awake/Start/Destroy


        #region Public Interface

        /// <summary>
        /// Sets the state of and parameters in this object to default.
        /// </summary>
        public void Reset()
        {
            // Unity calls Reset when the component is added or reset in the Inspector, so these
            // are the editor defaults.
            m_baseMassCount = 9;
            m_thickness = 0.1f;
            m_detachDistance = 1.0f;
            m_clothingRespawnDelay = 1.5f;
            m_accessoryRespawnDelay = 1.5f;
        } // method Reset


        /// <summary>
        /// Detaches the clothing.
        /// </summary>
        /// <param name="detachClothing">Detach clothing.</param>
        public void DetachClothing(Clothing detachClothing)
        {
            int slotIndex = -1;
            for (int i = 0; i < ActiveClothing.Length; ++i)
            {
                if (ActiveClothing[i] == detachClothing)
                {
                    slotIndex = i;
                    break;
                }
            }

            if (slotIndex < 0)
            {
                return;
            }

            DistanceJoint2D detachJoint = detachClothing.GetComponent<DistanceJoint2D>();
            // The clothing's joint hangs from the previous body on the line, and that body's joint
            // is the one just before it in Joints.
            DistanceJoint2D preClothingJoint = detachJoint.connectedBody.GetComponent<DistanceJoint2D>();
            int preClothingJointIndex = Joints.FindIndex((DistanceJoint2D other) => { return other == preClothingJoint; });

            float additionalDistance = 0.0f;
            int jointIndex;
            // Walks right from the detached clothing, reactivating the point masses AddClothing
            // hid. It stops at the first joint that was already active and is not the clothing
            // itself; that is the joint that held the clothing's right anchor.
            for (jointIndex = preClothingJointIndex + 1; jointIndex < Joints.Count; ++jointIndex)
            {
                DistanceJoint2D currentJoint = Joints[jointIndex];
                additionalDistance += currentJoint.distance;

                if (currentJoint.gameObject.activeInHierarchy && currentJoint != detachJoint)
                {
                    break;
                }

                currentJoint.gameObject.SetActive(true);
            }


            detachJoint.connectedBody = null;
            // Reconnects that joint to the body just before it, or to the pre-clothing body when
            // the clothing was the only link between them. Its anchor had sat at the clothing's
            // right offset, so it resets to the body's centre. Joints[0] is always the first point
            // mass, so its distance restores the base spacing from CreateLine.
            Joints[jointIndex].connectedBody = (Joints[jointIndex - 1] == detachJoint ? preClothingJoint : Joints[jointIndex - 1]).GetComponent<Rigidbody2D>();
            Joints[jointIndex].connectedAnchor = Vector2.zero;
            Joints[jointIndex].distance = Joints[0].distance;
            detachJoint.enabled = false;
            // AddClothing inserted the clothing's joint directly after the joint it hangs from, so
            // this removes the clothing's joint.
            Joints.RemoveAt(preClothingJointIndex + 1);


            ActiveClothing[slotIndex] = null;
            // The slot is freed first so ReplaceClothing can refill this same index.
            detachClothing.Transform.position += new Vector3(0.0f, 0.0f, -0.001f); // move this clothing item in front of others
            AudioSet.Play("Pluck");
            AudioSet.Play("Pull");

            // Replacing the constraints with FreezeRotation alone lets the detached item move
            // freely in x and y.
            detachClothing.Rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;

            Clothespin[] clothespins = detachClothing.GetComponentsInChildren<Clothespin>();
            foreach (Clothespin clothespin in clothespins)
            {
                clothespin.Detach();
            }

            StartCoroutine(ReplaceClothing(slotIndex));
        } // method DetachClothing

        /// <summary>
        /// Add a clothing to the recycle list.
        /// </summary>
        public void RecycleClothing(Clothing clothing)
        {
            if (ClothingSpawnList == null)
            {
                ClothingSpawnList = new List<Clothing>();
            }

            // The spawn list keeps at most one entry per ObjectType. The prefab from AllClothing
            // is queued, not the instance passed in.
            if (ClothingSpawnList.FindIndex((Clothing other) => { return other.ObjectType == clothing.ObjectType; }) < 0)
            {
                Clothing sampleClothing = AllClothing.Find((Clothing other) => { return other.ObjectType == clothing.ObjectType; });
                if (sampleClothing)
                {
                    ClothingSpawnList.Add(sampleClothing);
                }
                else
                {
                    Debug.LogWarningFormat(this, "Asked to RecycleClothing({0}) {1}, but could not find one in the AllClothing list", 
                        clothing.name, clothing.ObjectType);
                }
            }
        } // method RecycleClothing

        #endregion // Public Interface


        #region Internal Logic

        /// <summary>
        /// Spawns the accessory on the line.
        /// </summary>
        /// <returns>The new accessory.</returns>
        private PackableObject SpawnAccessory()
        {
            GameObject newObject = Instantiate(GetNextAccessory().gameObject);
            Transform accessoryTransform = newObject.GetComponent<Transform>();
            accessoryTransform.parent = AccessorySpawn;
            accessoryTransform.localPosition = Vector3.zero;
            return newObject.GetComponent<PackableObject>();
        } // method SpawnAccessory

        /// <summary>
        /// Gets the next accessory game object to spawn.
        /// </summary>
        /// <returns>The next accessory prefab.</returns>
        private PackableObject GetNextAccessory()
        {
            if (AccessorySpawnList == null || AccessorySpawnList.Count == 0)
            {
                // Generate a new spawn list
                AccessorySpawnList = new List<PackableObject>(AllAccessories);

                // Shuffle
                for (int i = 0; i < AccessorySpawnList.Count; ++i)
                {
                    int index = Random.Range(0, AccessorySpawnList.Count);

                    if (i != index)
                    {
                        PackableObject swap = AccessorySpawnList[i];
                        AccessorySpawnList[i] = AccessorySpawnList[index];
                        AccessorySpawnList[index] = swap;
                    }
                }

                // If the first object is the same type as the current, swap it
                // with the last item
                if (ActiveAccessory && ActiveAccessory.ObjectType == AccessorySpawnList[0].ObjectType)
                {
                    PackableObject swap = AccessorySpawnList[0];
                    AccessorySpawnList[0] = AccessorySpawnList[AccessorySpawnList.Count - 1];
                    AccessorySpawnList[AccessorySpawnList.Count - 1] = swap;
                }
            }

            int itemIndex = 0;
            PackableObject addItem = AccessorySpawnList[itemIndex];
            AccessorySpawnList.RemoveAt(itemIndex);
            return addItem;
        } // method GetNextAccessory

        /// <summary>
        /// Replaces the clothing at the given slot index with a new one.
        /// </summary>
        /// <returns>The coroutine.</returns>
        /// <param name="slot">The index of the slot for the clothing.</param>
        private IEnumerator ReplaceClothing(int slot)
        {
            yield return new WaitForSeconds(ClothingRespawnDelay);
            AddClothing(slot);
        } // method ReplaceClothing

        /// <summary>
        /// Adds a random unique new clothing.
        /// </summary>
        /// <param name="slot">
        /// The index of the slot for the clothing or -1 to find an open slot.
        /// </param>
        /// <returns>The new clothing.</returns>
        private Clothing AddClothing(int slot = -1)
        {
            if (ActiveClothing == null)
            {
                ActiveClothing = new Clothing[MaxClothingCount];
                for (int i = 0; i < MaxClothingCount; ++i)
                {
                    ActiveClothing[i] = null;
                }
            }


            // An out-of-range slot, including the default -1, means use the first empty slot. If
            // every slot is full, nothing spawns.
            if (slot < 0 || slot >= MaxClothingCount)
            {
                slot = -1;
                for (int i = 0; i < MaxClothingCount; ++i)
                {
                    if (ActiveClothing[i] == null)
                    {
                        slot = i;
                        break;
                    }
                }
                // Couldn't find an open clothing slot
                if (slot < 0)
                {
                    return null;
                }
            }

            Clothing sample = GetNextClothingToSpawn();
            GameObject newClothingObject = Instantiate(sample.gameObject);
            newClothingObject.SetActive(true);
            newClothingObject.name = sample.gameObject.name;
            Transform newClothingTransform = newClothingObject.GetComponent<Transform>();
            newClothingTransform.parent = Transform;

            DistanceJoint2D newClothingJoint = newClothingObject.GetComponent<DistanceJoint2D>();
            Clothing newClothing = newClothingObject.GetComponent<Clothing>();

            // Setup this clothing's joint for meshing purposes
            newClothingJoint.anchor = newClothing.AnchorOffsetLeft;

            // Find the segments which this clothing should connect to
            // find the left point and the right point (they should be a little more than the offset points)
            float baseLineClothingX = BaseClothingLocations[slot].GetComponent<Transform>().position.x;
            float clothingLeftX = baseLineClothingX + newClothing.AnchorOffsetLeft.x;
            float clothingRightX = baseLineClothingX + newClothing.AnchorOffsetRight.x;

            // Find which joints we should connect to (slopes of points doesn't change, but their x could change)
            int leftJointIndex = -1, rightJointIndex = -1;
            // leftJointIndex ends as the last active joint left of the clothing's left anchor.
            // rightJointIndex ends as the first active joint right of its right anchor. Hidden
            // masses are skipped, and both must be found or the indexing below throws.
            for (int jointIndex = 0; jointIndex < Joints.Count; ++jointIndex)
            {
                DistanceJoint2D joint = Joints[jointIndex];
                if (!joint.gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 jointLocation = joint.transform.position;
                if (jointLocation.x < clothingLeftX)
                {
                    leftJointIndex = jointIndex;
                }
                else if (rightJointIndex < 0 && jointLocation.x > clothingRightX)
                {
                    rightJointIndex = jointIndex;
                }
            }

            // Calculate the line these joints create
            Rigidbody2D leftJointBody = Joints[leftJointIndex].GetComponent<Rigidbody2D>();
            DistanceJoint2D rightJoint = Joints[rightJointIndex];
            Vector3 lineDirection = rightJoint.transform.position - leftJointBody.transform.position;

            float totalJointDistance = 0.0f;
            // Sums the rest lengths of the active joints spanning the gap, so the clothing takes
            // over exactly that much rope.
            for (int jointIndex = leftJointIndex + 1; jointIndex <= rightJointIndex; ++jointIndex)
            {
                if (Joints[jointIndex].gameObject.activeInHierarchy)
                {
                    totalJointDistance += Joints[jointIndex].distance;
                }
            }

            // t is the fraction of the straight segment at which the slot lies. With the left body
            // at x = 0, the right joint at x = 2 and the slot at x = 0.5, t = 0.25.
            float connectionPointT = (baseLineClothingX - leftJointBody.transform.position.x) / lineDirection.x;
            newClothingTransform.position = leftJointBody.transform.position + (connectionPointT * lineDirection);
            newClothingTransform.right = lineDirection.normalized;

            newClothingJoint.connectedBody = leftJointBody;
            // Rope rest length before the slot, plus the left offset. With a total of 2, t = 0.25
            // and a left offset x of -0.3, the distance is 0.2.
            newClothingJoint.distance = totalJointDistance * connectionPointT + newClothing.AnchorOffsetLeft.x;

            // Connect the right side of the line to this clothing
            rightJoint.connectedAnchor = newClothing.AnchorOffsetRight;
            rightJoint.connectedBody = newClothingJoint.GetComponent<Rigidbody2D>();
            // Rope rest length after the slot, minus the right offset. With a total of 2, t = 0.25
            // and a right offset x of 0.3, the distance is 1.2.
            rightJoint.distance = totalJointDistance * (1.0f - connectionPointT) - newClothing.AnchorOffsetRight.x;

            // Masses under the clothing are deactivated, not destroyed, so DetachClothing can
            // bring them back.
            for (int jointIndex = rightJointIndex - 1; jointIndex > leftJointIndex; --jointIndex)
            {
                Joints[jointIndex].gameObject.SetActive(false);
            }
            // Keeps Joints in left-to-right order, which UpdateMesh and DetachClothing rely on.
            Joints.Insert(leftJointIndex + 1, newClothingJoint);
            
            ActiveClothing[slot] = newClothing;
            AttachClothespin(newClothing.Transform, newClothing.AnchorOffsetLeft);
            AttachClothespin(newClothing.Transform, newClothing.AnchorOffsetRight);

            return newClothing;
        } // method AddClothing

        /// <summary>
        /// Attaches the clothespin.
        /// </summary>
        /// <param name="clothing">Clothing.</param>
        /// <param name="offset">Offset.</param>
        private void AttachClothespin(Transform clothing, Vector2 offset)
        {
            GameObject newClothespin = Instantiate(SampleClothespin);
            newClothespin.name = string.Format("{0} on {1}", SampleClothespin.name, clothing.name);
            Transform clothespinTransform = newClothespin.GetComponent<Transform>();
            clothespinTransform.parent = clothing;
            // The small negative z draws the pin in front of the clothing.
            clothespinTransform.localPosition = new Vector3(offset.x, offset.y, -0.001f);
            clothespinTransform.localRotation = Quaternion.identity;
        } // method AttachClothespin

        /// <summary>
        /// Gets the next clothing prefab to spawn.
        /// </summary>
        /// <returns>The next clothing prefab.</returns>
        private Clothing GetNextClothingToSpawn()
        {
            if (ClothingSpawnList == null || ClothingSpawnList.Count == 0)
            {
                ClothingSpawnList = new List<Clothing>(AllClothing);

                // Shuffle all of the Clothing
                for (int i = 0; i < ClothingSpawnList.Count; ++i)
                {
                    int index = Random.Range(0, ClothingSpawnList.Count);

                    if (i != index)
                    {
                        Clothing swap = ClothingSpawnList[i];
                        ClothingSpawnList[i] = ClothingSpawnList[index];
                        ClothingSpawnList[index] = swap;
                    }
                }

                // Only when there are more clothing types than slots, entries already hanging are
                // dropped from the first MaxClothingCount picks so the next spawns avoid
                // duplicates. Going backward keeps indices valid across RemoveAt. With fewer types
                // than slots, duplicates can appear.
                if (ClothingSpawnList.Count > MaxClothingCount)
                {
                    // Remove clothes that are already on the clothesline
                    for (int i = MaxClothingCount - 1; i >= 0; --i)
                    {
                        foreach (Clothing activeClothing in ActiveClothing)
                        {
                            if (activeClothing && activeClothing.ObjectType == ClothingSpawnList[i].ObjectType)
                            {
                                ClothingSpawnList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }


            int itemIndex = 0;
            Clothing addItem = ClothingSpawnList[itemIndex];
            ClothingSpawnList.RemoveAt(itemIndex);
            return addItem;
        } // method GetNextClothingToSpawn


        /// <summary>
        /// Create the clothesline joint system.
        /// </summary>
        private void CreateLine()
        {
            Joints = new List<DistanceJoint2D>(1 + BaseMassCount);

            Rigidbody2D previousObject = EndLeft.GetComponent<Rigidbody2D>();

            float lineDistance = EndPositionRight.x - EndPositionLeft.x;
            // Point masses split the span evenly. A span of 5 with BaseMassCount 9 gives 0.5
            // spacing and masses at 0.5 through 4.5 from the left end.
            float massDistanceX = lineDistance / (BaseMassCount + 1);

            Vector3 massLocation = EndPositionLeft;
            massLocation.x += massDistanceX;
            for (int i = 0; i < BaseMassCount; ++i)
            {
                GameObject newObject = Instantiate(SamplePointMass);
                newObject.SetActive(true);
                newObject.name = string.Format("{0} {1:D2}", SamplePointMass.name, i);

                Transform massTransform = newObject.GetComponent<Transform>();
                massTransform.parent = Transform;
                massTransform.position = massLocation;

                DistanceJoint2D massJoint = newObject.GetComponent<DistanceJoint2D>();
                // Each mass hangs from the previous body, the first from EndLeft. EndRight's joint
                // is added last, giving BaseMassCount + 1 joints from left to right.
                massJoint.connectedBody = previousObject;
                massJoint.distance = massDistanceX;

                Rigidbody2D rigidbody2D = massJoint.GetComponent<Rigidbody2D>();
                Joints.Add(massJoint);
                previousObject = rigidbody2D;

                massLocation.x += massDistanceX;
            }

            {
                DistanceJoint2D rightJoint = EndRight.GetComponent<DistanceJoint2D>();
                rightJoint.connectedBody = previousObject;
                Joints.Add(rightJoint);
            }
        } // method CreateLine


        /// <summary>
        /// Updates the line mesh.
        /// </summary>
        private void UpdateMesh()
        {
            if (!ConstructedMesh)
            {
                ConstructedMesh = new Mesh();

                GameObject newObject = new GameObject("Clothesline Mesh");
                Transform newObjectTransform = newObject.transform;
                newObjectTransform.parent = Transform;
                // Vertices are computed in world space with TransformPoint, so the mesh object
                // sits at the world origin.
                newObjectTransform.position = Vector3.zero;

                MeshRenderer meshRenderer = newObject.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = Material;
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshRenderer.receiveShadows = false;

                MeshFilter meshFilter = newObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = ConstructedMesh;
            }

            int pointsToGenerate = Joints.Count + 1;
            List<Vector3> vertexList = new List<Vector3>(pointsToGenerate * 2);
            List<int> indexList = new List<int>(3 * (pointsToGenerate * 2 - 2));

            float zValue = Transform.position.z;
            // The strip starts where the first joint attaches, on EndLeft.
            Vector3 currentPoint = Joints[0].connectedBody.transform.TransformPoint(Joints[0].connectedAnchor);
            currentPoint.z = zValue;
            // No direction is known yet, so the first pair is offset straight up and down.
            vertexList.Add(currentPoint + (0.5f * Thickness * Vector3.up));
            vertexList.Add(currentPoint - (0.5f * Thickness * Vector3.up));
            // Each active joint adds up to two pieces: from its attachment point on the previous
            // body to its own anchor. For clothing the second piece ends at the left anchor, and
            // the next joint starts at the right anchor, so the strip runs across the clothing.
            for (int i = 0; i < Joints.Count; ++i)
            {
                if (!Joints[i].gameObject.activeInHierarchy)
                {
                    continue;
                }

                Vector3 nextPoint = Joints[i].connectedBody.transform.TransformPoint(Joints[i].connectedAnchor);
                nextPoint.z = zValue;

                Vector3 midPoint = Joints[i].transform.TransformPoint(Joints[i].anchor);
                midPoint.z = zValue;

                Vector3 towardsNextPoint = nextPoint - currentPoint;
                float lengthToNextPoint = towardsNextPoint.magnitude;
                // For plain masses the anchor and attachment points coincide with body centres, so
                // one piece has zero length. It is skipped to avoid dividing by zero.
                if (lengthToNextPoint > 0.0f)
                {
                    Vector3 forwardDirection = towardsNextPoint / lengthToNextPoint;
                    // The left normal is the direction rotated 90 degrees in the xy plane, so
                    // thickness stays perpendicular to the rope.
                    Vector3 leftDirection = new Vector3(-forwardDirection.y, forwardDirection.x, 0.0f);

                    vertexList.Add(nextPoint + (0.5f * Thickness * leftDirection));
                    vertexList.Add(nextPoint - (0.5f * Thickness * leftDirection));

                    // Two triangles join the previous vertex pair to the new pair, forming one
                    // quad.
                    indexList.Add(vertexList.Count - 4);
                    indexList.Add(vertexList.Count - 3);
                    indexList.Add(vertexList.Count - 2);
                    indexList.Add(vertexList.Count - 2);
                    indexList.Add(vertexList.Count - 3);
                    indexList.Add(vertexList.Count - 1);
                }

                Vector3 towardsMidPoint = midPoint - nextPoint;
                float lengthToMidPoint = towardsMidPoint.magnitude;
                if (lengthToMidPoint > 0.0f)
                {
                    Vector3 forwardDirection = towardsMidPoint / lengthToMidPoint;
                    Vector3 leftDirection = new Vector3(-forwardDirection.y, forwardDirection.x, 0.0f);

                    vertexList.Add(midPoint + (0.5f * Thickness * leftDirection));
                    vertexList.Add(midPoint - (0.5f * Thickness * leftDirection));

                    indexList.Add(vertexList.Count - 4);
                    indexList.Add(vertexList.Count - 3);
                    indexList.Add(vertexList.Count - 2);
                    indexList.Add(vertexList.Count - 2);
                    indexList.Add(vertexList.Count - 3);
                    indexList.Add(vertexList.Count - 1);
                }

                currentPoint = midPoint;
            }

            // Clear comes first so the new vertex array is never checked against the old
            // triangles.
            ConstructedMesh.Clear();
            ConstructedMesh.vertices = vertexList.ToArray();
            ConstructedMesh.triangles = indexList.ToArray();
        } // method UpdateMesh

        #endregion  // Internal Logic
    } // class Clothesline
} // namespace RoadTrip.Packing
