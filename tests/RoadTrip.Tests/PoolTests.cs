/*
 * Exercises a game-object pool and a keyed coroutine helper under the EngineTest harness, whose
 * EngineLoop steps frames. The pool tests build a disabled prefab carrying a Bubble component and
 * spawn copies under a parent. A copy handed back through Destroy must end up inactive, under the
 * pool's parent again, and be the one the next Spawn hands out. The coroutine test counts frames
 * into a shared array with Tick, one slot per started routine, so the counts show which routine
 * ran at each step.
 */
using System.Collections;
using TalveLio;
using UnityEngine;
using Xunit;

namespace RoadTrip.Tests
{
    public class PoolTests : EngineTest
    {
        /// <summary>
        /// Hands its own game object back to whichever pool Spawn set on it; the first test checks
        /// that Spawn fills GameObjectPool in.
        /// </summary>
        private class Bubble : MonoBehaviour, RoadTrip.PitStop.Wash.IPooledObject
        {
            public GameObjectPool GameObjectPool { get; set; }

            public void Destroy() { GameObjectPool.Destroy(gameObject); }
        }

        private class Owner : MonoBehaviour { }

        /// <summary>
        /// The template is kept inactive; whether each copy is live is checked by the tests after
        /// Spawn and Destroy.
        /// </summary>
        private static GameObject MakePrefab()
        {
            GameObject prefab = new GameObject("Bubble");
            prefab.SetActive(false);
            prefab.AddComponent<Bubble>();
            return prefab;
        }

        [Fact]
        public void SpawnGrowsWhenNoneRestsAndReusesACopyThatDestroyPutBack()
        {
            Transform parent = new GameObject("Pool").transform;
            Transform mask = new GameObject("Mask").transform;
            // Created with 1 under parent, so the second Spawn finds nothing at rest and grows the
            // pool, leaving two children.
            GameObjectPool pool = GameObjectPool.Create(MakePrefab(), 1, parent);
            pool.ScaleRange = new Vector2(0.5f, 0.8f);

            GameObject first = pool.Spawn(Vector3.one);
            GameObject second = pool.Spawn(Vector3.zero);
            Assert.NotSame(first, second);
            Assert.Equal(2, parent.childCount);
            Assert.Same(pool, second.GetComponent<Bubble>().GameObjectPool);
            Assert.InRange(second.transform.localScale.x, 0.5f, 0.8f);

            // Moving the copy under another parent first proves that Destroy puts it back under
            // the pool's parent rather than leaving it where it was used.
            first.transform.SetParent(mask);
            first.GetComponent<Bubble>().Destroy();
            Assert.False(first.activeSelf);
            Assert.Same(parent, first.transform.parent);

            // Rotation is compared to three places because eulerAngles is read back from a
            // quaternion.
            GameObject again = pool.Spawn(new Vector3(2f, 3f, 0f), new Vector3(0f, 0f, 90f));
            Assert.Same(first, again);
            Assert.True(again.activeInHierarchy);
            Assert.Equal(new Vector3(2f, 3f, 0f), again.transform.position);
            Assert.Equal(90f, again.transform.eulerAngles.z, 3);
        }

        [Fact]
        public void SetActiveCountPutsBackTheLastSpawnedAndDestroyAllPutsBackEvery()
        {
            Transform parent = new GameObject("Hose").transform;
            GameObjectPool pool = GameObjectPool.Create(MakePrefab(), 2, parent);

            // Asking for 3 when 2 were made grows the pool to 3 children; GetActiveAt indexes the
            // active copies in spawn order.
            pool.SetActiveCount(3);
            Transform firstJoint = pool.GetActiveAt(0);
            Transform lastJoint = pool.GetActiveAt(2);
            Assert.Equal(3, parent.childCount);
            Assert.True(lastJoint.gameObject.activeSelf);

            // Shrinking to 1 keeps index 0 and deactivates the last, so the pool trims from the
            // end.
            pool.SetActiveCount(1);
            Assert.Same(firstJoint, pool.GetActiveAt(0));
            Assert.False(lastJoint.gameObject.activeSelf);

            pool.DestroyAll();
            Assert.False(firstJoint.gameObject.activeSelf);
            // After DestroyAll the rested copies are reused, so asking for 3 again leaves the
            // child count at 3.
            pool.SetActiveCount(3);
            Assert.Equal(3, parent.childCount);
        }

        [Fact]
        public void StartingAKeyAgainReplacesItsRoutineAndStopEndsIt()
        {
            Owner owner = Make<Owner>("Scene");
            CoroutineHelper helper = new CoroutineHelper(owner);
            int[] ticks = new int[2];

            // Each routine ticks once when started and once per step: routine 0 reaches 1 + 2 = 3
            // and is stopped there when the same key starts routine 1, which reaches 1 + 3 = 4.
            helper.StartCoroutine("Preload", Tick(ticks, 0));
            EngineLoop.Step(2);
            helper.StartCoroutine("Preload", Tick(ticks, 1));
            EngineLoop.Step(3);
            Assert.Equal(3, ticks[0]);
            Assert.Equal(4, ticks[1]);

            // Three more steps after the stop leave routine 1 at 4.
            helper.StopCoroutine("Preload");
            EngineLoop.Step(3);
            Assert.Equal(4, ticks[1]);
        }

        /// <summary>
        /// Loops forever, so only stopping it through the helper ends it.
        /// </summary>
        private static IEnumerator Tick(int[] ticks, int index)
        {
            while (true)
            {
                ticks[index]++;
                yield return null;
            }
        }
    }
}
