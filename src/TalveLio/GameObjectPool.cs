using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
    /// <summary>
    /// Copies of a prefab kept for reuse: Spawn hands out a resting copy, making another when none is left,
    /// and Destroy puts it back to rest, inactive under the pool's parent, for the next Spawn.
    /// </summary>
    public class GameObjectPool
    {
        #region Properties
        /// <summary>
        /// The smallest and largest uniform scale given to a spawned copy; copies keep their scale when both are zero.
        /// </summary>
        public Vector2 ScaleRange { get; set; }
        #endregion

        #region Member Variables
        private readonly GameObject[] m_Prefabs;
        private readonly Transform m_Parent;
        private readonly List<GameObject> m_Active = new List<GameObject>();
        private readonly Stack<GameObject> m_Resting = new Stack<GameObject>();
        #endregion

        #region Class Methods
        public static GameObjectPool Create(GameObject prefab, int count, Transform parent)
        {
            return Create(new[] { prefab }, count, parent);
        }

        /// <summary>
        /// Makes a pool of count resting copies, each of a prefab picked at random.
        /// </summary>
        public static GameObjectPool Create(GameObject[] prefabs, int count, Transform parent)
        {
            GameObjectPool pool = new GameObjectPool(prefabs, parent);
            for (int i = 0; i < count; i++)
            {
                pool.m_Resting.Push(pool.MakeCopy());
            }
            return pool;
        }

        private GameObjectPool(GameObject[] prefabs, Transform parent)
        {
            m_Prefabs = prefabs;
            m_Parent = parent;
        }

        public GameObject Spawn(Vector3 position)
        {
            GameObject instance = Take();
            instance.transform.position = position;
            return Activate(instance);
        }

        public GameObject Spawn(Vector3 position, Vector3 eulerRotation)
        {
            GameObject instance = Take();
            instance.transform.position = position;
            instance.transform.rotation = Quaternion.Euler(eulerRotation);
            return Activate(instance);
        }

        /// <summary>
        /// Puts a spawned copy back to rest; copies that are resting already, or not of this pool, are left alone.
        /// </summary>
        public void Destroy(GameObject instance)
        {
            if (!m_Active.Remove(instance) || instance == null)
            {
                return;
            }
            instance.SetActive(false);
            instance.transform.SetParent(m_Parent, false);
            m_Resting.Push(instance);
        }

        public void DestroyAll()
        {
            foreach (GameObject instance in m_Active.ToArray())
            {
                Destroy(instance);
            }
        }

        /// <summary>
        /// Spawns or puts back copies, the last spawned first, until exactly count are out.
        /// </summary>
        public void SetActiveCount(int count)
        {
            m_Active.RemoveAll(instance => instance == null);
            while (m_Active.Count < count)
            {
                Activate(Take());
            }
            while (m_Active.Count > count)
            {
                Destroy(m_Active[m_Active.Count - 1]);
            }
        }

        public Transform GetActiveAt(int index)
        {
            return m_Active[index].transform;
        }

        private GameObject MakeCopy()
        {
            GameObject prefab = m_Prefabs[Random.Range(0, m_Prefabs.Length)];
            GameObject instance = Object.Instantiate(prefab, m_Parent);
            instance.SetActive(false);
            return instance;
        }

        private GameObject Take()
        {
            while (m_Resting.Count > 0)
            {
                GameObject instance = m_Resting.Pop();
                if (instance != null)
                {
                    return instance;
                }
            }
            return MakeCopy();
        }

        private GameObject Activate(GameObject instance)
        {
            if (ScaleRange != Vector2.zero)
            {
                instance.transform.localScale = Vector3.one * Random.Range(ScaleRange.x, ScaleRange.y);
            }
            foreach (IPooledObject pooled in instance.GetComponents<IPooledObject>())
            {
                pooled.GameObjectPool = this;
            }
            m_Active.Add(instance);
            instance.SetActive(true);
            return instance;
        }
        #endregion
    }
}
