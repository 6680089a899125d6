// Stand-in for the Unity engine: immediate-mode drawing calls, which draw nothing here.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        /// <summary>
        /// Stores the parts, unlike Unity's TRS, which builds a 4x4 matrix.
        /// </summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4 { position = pos, rotation = q, scale = s }; }
    }

    public sealed class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
    }

    public sealed class GL
    {
        public const int TRIANGLE_STRIP = 5;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }

    public static class Handheld
    {
        /// <summary>How many times the device has been asked to vibrate.</summary>
        public static int VibrationCount { get; internal set; }

        /// <summary>
        /// Counts calls instead of vibrating the device as Unity does.
        /// </summary>
        public static void Vibrate() { VibrationCount++; }
    }
}

namespace UnityEngine.UI
{
    internal static class Placeholder { }
}

namespace UnityEngine.Audio
{
    internal static class Placeholder { }
}
