using System;
using System.Linq;
using MelvoRo;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoadTrip.Tests
{
    /// <summary>Each test starts from an empty engine and ends with no script having thrown.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();
        }

        public virtual void Dispose()
        {
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>Sets a serialized field by name, as a scene file does.</summary>
        protected static void SetField(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>An animation of unit meshes, frame i standing at x = i.</summary>
        protected static MeshAnimation Animation(int frames, int fps, bool loop = false)
        {
            MeshAnimation animation = ScriptableObject.CreateInstance<MeshAnimation>();
            animation.Frames = Enumerable.Range(0, frames)
                .Select(i => new Mesh { name = "frame " + i, vertices = new[] { new Vector3(i, 0, 0), new Vector3(i + 1, 1, 0) } })
                .ToArray();
            animation.FramesPerSecond = fps;
            animation.IsLooping = loop;
            return animation;
        }

        protected static MeshAnimator Animator(string name, MeshAnimation animation, Transform parent = null)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            MeshAnimator animator = go.AddComponent<MeshAnimator>();
            animator.Animation = animation;
            go.SetActive(true);
            return animator;
        }

        /// <summary>Makes an object as a scene file would: fields set before Awake runs.</summary>
        protected static T Make<T>(string name, Action<T> setup = null) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            setup?.Invoke(component);
            go.SetActive(true);
            return component;
        }
    }
}
