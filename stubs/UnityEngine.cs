// Stand-in for the parts of the Unity engine that the plug-in touches: objects that can be destroyed
// and found again, components on game objects, and textures whose pixels are held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Unity compares by liveness, not by value
    public class Object : Il2CppObjectBase
    {
        private static readonly List<Object> Live = new();
        private bool _destroyed;

        public Object() => Live.Add(this);

        /// <summary>
        /// Takes effect at once in this stub, whereas Unity destroys the object only after the
        /// current frame's update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null) return;
            o._destroyed = true;
            Live.Remove(o);
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
            => (a is null || a._destroyed) ? (b is null || b._destroyed) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        internal static IEnumerable<Object> All => Live;
    }
#pragma warning restore CS0660, CS0661

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name) => this.name = name;

        public string name { get; }

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault(c => c != null);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            return c;
        }
    }

    public static class Resources
    {
        // Inactive objects are found too; destroyed ones are not.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.All.Where(type.IsInstanceOfType).ToArray();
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

        public override string ToString() => $"({r},{g},{b},{a})";
    }

    public struct Rect
    {
        /// <summary>
        /// The position and size are dropped in this stub; Unity's Rect keeps them.
        /// </summary>
        public Rect(float x, float y, float width, float height) { }
    }

    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGBHalf }
    public enum RenderTextureReadWrite { sRGB }

    public class Texture : Object
    {
        // Row by row from the bottom left, as Unity orders them.
        internal Color32[] Pixels;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            Pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : base(width, height) { }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        public void SetPixels32(Color32[] colors) => colors.CopyTo(Pixels, 0);

        // Copies the whole of RenderTexture.active, the only read that the plug-in makes.
        public void ReadPixels(Rect source, int destX, int destY) => RenderTexture.active.Pixels.CopyTo(Pixels, 0);

        // Nothing is uploaded here: the pixels stay in memory.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always a new texture here, with depth, format and colour space ignored; Unity may reuse
        /// a pooled one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => Object.Destroy(temp);
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies pixels one to one without scaling or a shader, unlike Unity's Blit, which draws
        /// the source scaled to the target.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => source.Pixels.CopyTo(dest.Pixels, 0);
    }
}
