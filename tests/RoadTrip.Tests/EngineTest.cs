using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoadTrip.Tests
{
    /// <summary>Each test starts from an empty engine and ends with no script having thrown.</summary>
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Runs before a derived constructor's body, so every scene is built on an emptied engine.
        /// The engine is shared static state, so test parallelization is off for the assembly.
        /// </summary>
        protected EngineTest()
        {
            EngineLoop.Reset();
        }

        public virtual void Dispose()
        {
            // Fails the test if any script threw, even when every assertion passed.
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Makes an object as a scene file would: fields set before Awake runs.</summary>
        protected static T Make<T>(string name, Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(name);
            // Unity defers Awake on an inactive object until SetActive(true), so setup runs first.
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }
    }
}
