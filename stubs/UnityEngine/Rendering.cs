// Stand-in for the Unity engine (Camera, renderers, textures, materials, particles, Animator, Gizmos): keep their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Unity returns null when no enabled camera is tagged MainCamera, but this stub falls back
        /// to any camera it finds.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? FindObjectOfType<Camera>();
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public bool allowMSAA { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// <summary>
        /// Assigning aspect is ignored here, so the value always follows the screen size, whereas
        /// Unity keeps an assigned aspect until it is reset.
        /// </summary>
        public float aspect { get => (float)Screen.width / Screen.height; set { } }

        // Orthographic projection about the camera's position along its own axes; unrotated, it looks down +z.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The orthographic projection is used even when orthographic is false, unlike Unity,
            // which projects with fieldOfView for perspective cameras.
            float h = orthographicSize, w = h * aspect;
            var t = transform;
            return t.position + t.right * ((p.x / Screen.width * 2f - 1f) * w) + t.up * ((p.y / Screen.height * 2f - 1f) * h) + t.forward * p.z;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            var d = p - transform.position;
            return new Vector3((Vector3.Dot(d, transform.right) / w + 1f) * 0.5f * Screen.width, (Vector3.Dot(d, transform.up) / h + 1f) * 0.5f * Screen.height, Vector3.Dot(d, transform.forward));
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
        /// <summary>
        /// Every ray shares the camera's forward direction, as for an orthographic camera; Unity
        /// casts perspective rays outward from the eye.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 p) { var w = ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)); return new Ray(w, transform.forward); }
        /// <summary>
        /// Does nothing, unlike Unity, which renders the camera into its target.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This checks only the enabled flag and whether the object is active; in Unity isVisible
        /// is true only while some camera actually sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        /// <summary>
        /// Unity hands each renderer its own copy of the material on first access, but here
        /// material and sharedMaterial return the same object.
        /// </summary>
        public Material material { get => mat ?? (mat = new Material((Shader)null)); set => mat = value; }
        public Material sharedMaterial { get => material; set => mat = value; }
        /// <summary>
        /// Only one material is held: the getter returns a one-element array and the setter keeps
        /// just the first entry.
        /// </summary>
        public Material[] materials { get => new[] { material }; set => mat = value.FirstOrDefault(); }
        /// <summary>
        /// The box is centred on the position and sized by the world scale, whereas Unity derives
        /// renderer bounds from the drawn geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class MeshRenderer : Renderer { }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteMaskInteraction maskInteraction { get; set; }
        public override Bounds bounds
        {
            get
            {
                var s = sprite != null ? sprite.bounds.size : (Vector3)size;
                var l = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x * l.x), Mathf.Abs(s.y * l.y), 0.2f));
            }
        }
    }

    public enum LineTextureMode { Stretch, Tile }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] ps) { points = (Vector3[])ps.Clone(); }
        public int GetPositions(Vector3[] ps) { Array.Copy(points, ps, Math.Min(ps.Length, points.Length)); return points.Length; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool generateLightingData { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
    }
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public TextAlignment alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public Font font { get; set; }
    }
    public enum TextAlignment { Left, Center, Right }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; internal set; }
        public float pixelsPerUnit { get; internal set; } = 100f;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        /// <summary>A blank sprite for missing art: a 100x100 white texture.</summary>
        public static Sprite Blank(string name) { var s = Create(new Texture2D(100, 100) { name = name }, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }
    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = Enumerable.Repeat(Color.white, width * height).ToArray(); }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { this.format = format; }
        /// <summary>
        /// Each access creates a new 4x4 texture; Unity returns one shared built-in texture.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4);
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, whereas Unity wraps or clamps
        /// them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color32[] GetPixels32() => pixels.Select(c => (Color32)c).ToArray();
        public void SetPixels32(Color32[] colors) => pixels = colors.Select(c => (Color)c).ToArray();
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture, this stub writes black, while Unity reads from the
            // screen.
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, src != null ? src.GetPixel((int)source.x + x, (int)source.y + y) : Color.black);
        }
        public byte[] EncodeToPNG()
        {
            var raw = new System.IO.MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++) { Color32 c = GetPixel(x, y); raw.Write(new[] { c.r, c.g, c.b, c.a }); }
            }
            var z = new System.IO.MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var head = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head.AsSpan(4), height);
            head[8] = 8; head[9] = 6;
            PngChunk(png, "IHDR", head); PngChunk(png, "IDAT", z.ToArray()); PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void PngChunk(System.IO.Stream s, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var len = new byte[4]; System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(len, data.Length);
            uint crc = 0xffffffff;
            foreach (var b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
            var tail = new byte[4]; System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
            s.Write(len); s.Write(body); s.Write(tail);
        }
        /// <summary>
        /// No upload happens here, because the pixel array is the only copy of the texture.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; return true; }
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public sealed class RenderTexture : Texture
    {
        Color[] pixels;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public int depth { get; set; }
        bool created;
        public bool Create() { created = true; pixels = new Color[width * height]; return true; }
        public bool IsCreated() => created;
        public void Release() { created = false; pixels = null; }
        internal Color GetPixel(int x, int y) => pixels == null || x < 0 || y < 0 || x >= width || y >= height ? Color.black : pixels[y * width + x];
        internal void Fill(Color c) { if (pixels == null) pixels = new Color[width * height]; for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depth) { var r = new RenderTexture(width, height, depth); r.Create(); return r; }
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) { var r = GetTemporary(width, height, depth); r.format = format; return r; }
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name yields a new shader, whereas Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public bool isSupported => true;
    }
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; props = new Dictionary<string, object>(source.props); name = source.name; }
        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => props.TryGetValue("_MainTex_ST", out var v) ? (Vector2)v : Vector2.zero; set => props["_MainTex_ST"] = value; }
        public int renderQueue { get; set; } = 2000;
        public void SetColor(string name, Color value) => props[name] = value;
        public Color GetColor(string name) => props.TryGetValue(name, out var v) ? (Color)v : Color.white;
        public void SetFloat(string name, float value) => props[name] = value;
        public float GetFloat(string name) => props.TryGetValue(name, out var v) ? (float)v : 0f;
        public void SetInt(string name, int value) => props[name] = (float)value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? (Texture)v : null;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public bool HasProperty(string name) => props.ContainsKey(name);
        /// <summary>
        /// Keywords are not recorded, so they have no effect.
        /// </summary>
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// The source and material are ignored and the destination is only filled with black,
        /// unlike Unity, which copies the source through the material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => dest?.Fill(Color.black);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
    }
    public static class GL
    {
        /// <summary>
        /// The whole active texture is filled whatever the two flags are, so even a depth-only
        /// clear wipes the colour.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => RenderTexture.active?.Fill(backgroundColor);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    // ---------- particles ----------
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant, constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { this.constant = constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constant = max; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public Color color, colorMin, colorMax;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { color = max; colorMin = min; colorMax = max; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = colorMin = colorMax = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
        bool playing;
        int count;
        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public bool isEmitting => playing;
        public int particleCount => count;
        public void Play() => Play(true);
        public void Play(bool withChildren) { playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { playing = false; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { playing = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) count = 0; }
        public void Pause() { playing = false; }
        public void Clear() { count = 0; }
        public void Clear(bool withChildren) { count = 0; }
        /// <summary>
        /// Particles are only counted, and the count never falls with time, so IsAlive stays true
        /// until Clear or a clearing Stop.
        /// </summary>
        public void Emit(int n) { count += n; }
        public bool IsAlive() => playing || count > 0;

        readonly MainModule mainModule = new MainModule();
        public MainModule main => mainModule;
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public ForceOverLifetimeModule forceOverLifetime { get; } = new ForceOverLifetimeModule();

        // Unity's modules are structs that write through to the system; classes hold the same state here.
        public class MainModule
        {
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startRotation { get; set; }
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve gravityModifier { get; set; }
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public int maxParticles { get; set; } = 1000;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public float simulationSpeed { get; set; } = 1f;
        }
        public class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public MinMaxCurve rateOverDistance { get; set; }
            /// <summary>
            /// Bursts are discarded, as the Burst constructors below also drop their values.
            /// </summary>
            public void SetBursts(Burst[] bursts) { }
        }
        public struct Burst { public Burst(float time, short count) { } public Burst(float time, short minCount, short maxCount) { } }
        public class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public float radius { get; set; } = 1f;
            public float angle { get; set; } = 25f;
            public ParticleSystemShapeType shapeType { get; set; }
        }
        public class ColorOverLifetimeModule { public bool enabled { get; set; } public MinMaxGradient color { get; set; } }
        public class SizeOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve size { get; set; } }
        public class VelocityOverLifetimeModule { public bool enabled { get; set; } public ParticleSystemSimulationSpace space { get; set; } public MinMaxCurve x { get; set; } public MinMaxCurve y { get; set; } public MinMaxCurve z { get; set; } public MinMaxCurve radial { get; set; } }
        public class ForceOverLifetimeModule { public bool enabled { get; set; } public MinMaxCurve x { get; set; } public MinMaxCurve y { get; set; } public MinMaxCurve z { get; set; } }
    }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }

    // ---------- animation ----------
    public class RuntimeAnimatorController : Object { }
    public class AnimationClip : Object { public float length { get; set; } }
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public string CurrentState { get; private set; }
        /// <summary>
        /// Triggers are stored until they are reset or Rebind runs, because no state machine ever
        /// consumes them as Unity's Animator does.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public bool IsTriggerSet(string name) => triggers.Contains(name);
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) ? (int)v : 0;
        /// <summary>
        /// Only the state name is recorded; no clip is played.
        /// </summary>
        public void Play(string stateName) => CurrentState = stateName;
        public void Play(string stateName, int layer) => CurrentState = stateName;
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
        public void Rebind() { parameters.Clear(); triggers.Clear(); CurrentState = null; }
    }
}
