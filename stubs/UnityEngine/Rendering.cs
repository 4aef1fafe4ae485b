// Stand-in for the Unity engine: the camera, textures, materials, meshes and the screen. They keep the
// values they are given and draw nothing.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad,
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public bool orthographic;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Mathf.Clamp(value, 0, 1) * 255);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Texture : Object
    {
        private static int _lastId;
        private readonly IntPtr _id = new IntPtr(++_lastId);

        public int width { get; protected set; }
        public int height { get; protected set; }

        /// <summary>Each texture has its own small id.</summary>
        public IntPtr GetNativeTexturePtr()
        {
            // Returns a counter value starting at 1, not the graphics API handle that Unity
            // returns. No texture exists on any graphics device here.
            return _id;
        }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors)
        {
            _pixels = (Color32[])colors.Clone();
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])_pixels.Clone();
        }

        /// <summary>
        /// An empty body: in Unity, Apply uploads the pixels to the GPU. Here the pixels live only
        /// in the managed array.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public sealed class Material : Object
    {
        public Material(Shader shader)
        {
        }

        public Texture mainTexture { get; set; }

        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 and writable. In Unity these are read-only and report the actual
        /// window or display size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public static class GL
    {
        public static void Viewport(Rect pixelRect) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void InvalidateState() { }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }
}
