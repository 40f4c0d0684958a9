// Stand-in for UnityEngine's camera, textures, materials, renderers, animator, particles, sprites,
// GUI labels, canvas groups, curves, events, attributes and Random. Rendering is not rebuilt: a
// camera projects points and fills its target with the background colour.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public Color backgroundColor = new Color(0, 0, 0, 1);
        public RenderTexture targetTexture;

        public static Camera main => Engine.cameras.FirstOrDefault(c => !c.destroyed && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");

        float Focal => (Screen.height / 2f) / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = Mathf.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3(Screen.width / 2f + v.x / z * Focal, Screen.height / 2f + v.y / z * Focal, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var dir = new Vector3((position.x - Screen.width / 2f) / Focal, (position.y - Screen.height / 2f) / Focal, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }

        public void Render()
        {
            if (targetTexture == null) return;
            for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        internal Color[] pixels;
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            // With no active render texture, nothing is copied here, whereas Unity reads from the
            // screen in that case.
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.width && sy < src.height && dx < width && dy < height) pixels[dy * width + dx] = src.pixels[sy * src.width + sx];
                }
        }

        /// <summary>A real PNG of the pixels: RGBA, 8 bits, zlib-compressed rows.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    raw.WriteByte(ToByte(c.r)); raw.WriteByte(ToByte(c.g)); raw.WriteByte(ToByte(c.b)); raw.WriteByte(ToByte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width); WriteInt(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f) => (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255), 0, 255);
        static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteInt(len, 0, data.Length); s.Write(len);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; WriteInt(c, 0, (int)~crc); s.Write(c);
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0;
    }

    public class Renderer : Component
    {
        Material _material;
        public Material material { get => _material ??= new Material(); set => _material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Any name is stored in this stub, whereas Unity sets only parameters its controller
        /// defines and warns about the others.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var b) && b;
    }

    public class ParticleSystem : Component
    {
        public bool loop = true;
        public float duration = 1;
        bool playing;
        float startedAt;

        public void Play() { playing = true; startedAt = Time.time; }
        public void Stop() { playing = false; }

        /// <summary>A non-looping system stops by itself after its duration.</summary>
        public bool isPlaying
        {
            get
            {
                if (playing && !loop && Time.time - startedAt >= duration) playing = false;
                return playing;
            }
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public RectOffset margin, padding;
        public bool stretchWidth;
    }

    public static class GUILayout
    {
        internal static readonly List<string> labels = new List<string>();
        /// <summary>
        /// Nothing is drawn and the style is ignored; each call only appends the text to labels.
        /// </summary>
        public static void Label(string text, GUIStyle style) => labels.Add(text);
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Linear between keys, held at the ends, 0 when empty.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            // Unity evaluates a curve from each key's tangents, so this stub matches it only where
            // the curve is linear between keys.
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed 1 gives the same sequence on every run until InitState is called, whereas
        /// Unity seeds its generator from a varying value at startup.
        /// </summary>
        static System.Random rng = new System.Random(1);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        /// <summary>Both bounds inclusive, as in Unity.</summary>
        public static float Range(float min, float max) => min + value * (max - min);
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, MathF.PI * 2), r = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(a) * r, MathF.Sin(a) * r);
            }
        }
    }

    /// <summary>Reads files under the Resources folder shipped beside the build output.</summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        internal static void Clear() => loaded.Clear();

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out var cached)) return (T)cached;
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) : null;
            if (file == null) return null;
            var text = File.ReadAllText(file);
            Object asset;
            if (typeof(T) == typeof(TextAsset)) asset = new TextAsset(text);
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                asset = ScriptableObject.CreateInstance(typeof(T));
                JsonUtility.FromJsonOverwrite(text, asset);
            }
            else return null;
            asset.name = Path.GetFileName(full);
            loaded[(path, typeof(T))] = asset;
            return (T)asset;
        }
    }

    public static class JsonUtility
    {
        /// <summary>Sets the serialized fields named in the JSON, private [SerializeField] ones too.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            Overwrite(doc.RootElement, objectToOverwrite);
        }

        static void Overwrite(System.Text.Json.JsonElement e, object target)
        {
            foreach (var f in Serializer.Fields(target.GetType()))
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(target, Convert(v, f.FieldType));
        }

        static object Convert(System.Text.Json.JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.GetString();
            if (t.IsEnum) return e.ValueKind == System.Text.Json.JsonValueKind.String ? Enum.Parse(t, e.GetString()) : Enum.ToObject(t, e.GetInt32());
            if (t == typeof(bool)) return e.ValueKind == System.Text.Json.JsonValueKind.Number ? e.GetInt32() != 0 : e.GetBoolean();
            if (t.IsPrimitive) return System.Convert.ChangeType(e.GetDouble(), t);
            if (t.IsArray)
            {
                var items = e.EnumerateArray().Select(x => Convert(x, t.GetElementType())).ToArray();
                var arr = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var x in e.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0]));
                return list;
            }
            var o = Activator.CreateInstance(t, true);
            Overwrite(e, o);
            return o;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attributes drop their constructor arguments, whereas Unity's Header, Space and Range
    /// attributes keep them in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}
