// Stand-in for the Unity engine (plain, not the engine): just the members the plug-in and the host in
// example/ call, so that the plug-in's code runs outside the game. Nothing is rendered or heard.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject go = original as GameObject;
            // Unity's Instantiate adds "(Clone)" to the name, deep-copies serialized fields and
            // points references into the copied hierarchy at the copies. Here the name stays the
            // same and component fields are copied shallowly, so a reference to another part of
            // the source tree still points into the source.
            return go != null ? (T)(Object)go.CloneTree(null) : (T)original.Copy();
        }

        // Field by field.
        internal Object Copy()
        {
            return (Object)MemberwiseClone();
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.pending.Add(new KeyValuePair<Object, float>(obj, Engine.now + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            obj.destroyed = true;
            if (obj is Component c)
                c.gameObject.components.Remove(c);
            if (!(obj is GameObject go))
                return;
            Engine.objects.Remove(go);
            go.transform.SetParent(null, false);
            foreach (Component part in go.components)
                part.destroyed = true;
            foreach (Transform child in go.transform.children.ToArray())
                DestroyImmediate(child.gameObject);
        }

        /// <summary>
        /// Unity keeps the target alive across scene loads; this stub has no scenes and does
        /// nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // As in the engine, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// The engine's frame, driven by the host: Start once, then Update on every enabled behaviour
    /// whose object is active, then the Destroy calls that are due.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> pending = new List<KeyValuePair<Object, float>>();
        internal static float now;
        private static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            now += deltaTime;
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null || !b.enabled || !go.activeInHierarchy)
                        continue;
                    if (started.Add(b))
                        Call(b, "Start");
                    Call(b, "Update");
                }
            foreach (KeyValuePair<Object, float> due in pending.FindAll(d => d.Value <= now))
            {
                pending.Remove(due);
                Object.DestroyImmediate(due.Key);
            }
        }

        internal static void Call(object target, string method)
        {
            MethodInfo m = Method(target, method);
            if (m != null)
                m.Invoke(target, null);
        }

        // Found by name whether public or private, as the engine does.
        internal static MethodInfo Method(object target, string method)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public enum PrimitiveType
    {
        Cylinder
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        private bool activeSelf = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Unity also runs OnEnable or OnDisable on the object's behaviours; this stub only sets
        /// the flag, which Engine.Frame and the child searches read.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.name = name;
            c.gameObject = this;
            components.Add(c);
            if (c is ParticleSystem)
                AddComponent<ParticleSystemRenderer>();
            // Awake runs at once even on an inactive object, whereas Unity waits until the object
            // becomes active.
            Engine.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T)
                    return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in components)
                if (c is T)
                    found.Add((T)(object)c);
            foreach (Transform child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        // Copies the object, its components field by field and its children.
        internal GameObject CloneTree(Transform parent)
        {
            GameObject copy = (GameObject)Copy();
            copy.components = new List<Component>();
            foreach (Component c in components)
            {
                Component cc = (Component)c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.children = new List<Transform>();
            copy.transform.parent = null;
            copy.transform.SetParent(parent, false);
            // The copied components get no Awake call, unlike what Unity's Instantiate does for an
            // active object.
            Engine.objects.Add(copy);
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(copy.transform);
            return copy;
        }
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        // Rotation and scale of the parents are left out.
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        /// <summary>
        /// worldPositionStays is ignored: localPosition is kept, so the world position moves with
        /// the new parent, whereas Unity given true changes the local values to keep the world
        /// position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (parent != null)
                parent.children.Remove(this);
            parent = p;
            if (p != null)
                p.children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            get { return magnitude > 0f ? this / magnitude : this; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
        public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            // Half-way quaternion: axis from the cross product, w from the dot product.
            Quaternion q = new Quaternion
            {
                x = from.y * to.z - from.z * to.y,
                y = from.z * to.x - from.x * to.z,
                z = from.x * to.y - from.y * to.x,
                w = from.magnitude * to.magnitude + from.x * to.x + from.y * to.y + from.z * to.z
            };
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n > 0f ? new Quaternion { x = q.x / n, y = q.y / n, z = q.z / n, w = q.w / n } : new Quaternion { x = 1f };
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static readonly Color white = new Color(1f, 1f, 1f);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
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

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static float value
        {
            get { return (float)rng.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;

        public void SetVertices(List<Vector3> vertices) { this.vertices = vertices.ToArray(); }
        public void SetTriangles(List<int> triangles, int submesh) { this.triangles = triangles.ToArray(); }
        /// <summary>
        /// SetUVs, RecalculateNormals and RecalculateBounds do nothing here, and SetTriangles
        /// ignores its submesh; Unity stores the UVs and computes normals and bounds.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;

        /// <summary>
        /// Unity's material getter gives the renderer its own copy of the shared material; this
        /// stub hands back the shared one, so a change reaches every renderer using it.
        /// </summary>
        public Material material
        {
            get { return sharedMaterial; }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shipped = new Dictionary<string, Shader>();
        internal readonly string[] properties;

        // A shader the host (the game) ships, found by name afterwards.
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = properties;
            shipped[name] = this;
        }

        public static Shader Find(string name)
        {
            Shader s;
            return shipped.TryGetValue(name, out s) ? s : null;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            values = new Dictionary<string, object>(source.values);
        }

        public Texture2D mainTexture
        {
            get { return values.TryGetValue("_MainTex", out object t) ? (Texture2D)t : null; }
            set { values["_MainTex"] = value; }
        }

        public bool HasProperty(string property)
        {
            return Array.IndexOf(shader.properties, property) >= 0;
        }

        public void SetTexture(string property, Texture2D value) { values[property] = value; }
        public void SetColor(string property, Color value) { values[property] = value; }
        public void SetFloat(string property, float value) { values[property] = value; }
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        // Reads a PNG's size from its header; the pixels are not decoded.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only PNG data is accepted here; Unity also loads JPG.
            if (data.Length < 24 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // rect, pivot and pixelsPerUnit are ignored.
            return new Sprite { name = texture.name };
        }
    }

    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
        public float mass = 1f, angularDrag;
    }

    public enum LightType
    {
        Point
    }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
    }

    public class AudioClip : Object
    {
        private int lengthSamples, frequency;

        public float length
        {
            get { return lengthSamples / (float)frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, lengthSamples = lengthSamples, frequency = frequency };
        }

        /// <summary>
        /// The samples are dropped and true is always returned; Unity stores them in the clip.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            return true;
        }
    }

    public enum AudioRolloffMode
    {
        Linear
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake;
        public float spatialBlend, minDistance, maxDistance, volume;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public AudioRolloffMode rolloffMode;

        public void Play()
        {
            // Instead of playing, this writes a line to the console, which the tests read; Stop
            // does nothing.
            Console.WriteLine("Sound: " + clip.name + " plays on " + gameObject.name);
        }

        public void Stop()
        {
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        World
    }

    public enum ParticleSystemShapeType
    {
        Sphere
    }

    public class ParticleSystem : Component
    {
        public readonly MainModule main = new MainModule();
        public readonly EmissionModule emission = new EmissionModule();
        public readonly ShapeModule shape = new ShapeModule();

        /// <summary>
        /// Play and Stop do nothing, and no particles are simulated.
        /// </summary>
        public void Play() { }
        public void Stop() { }

        public class MainModule
        {
            public MinMaxCurve startLifetime, startSpeed, startSize, gravityModifier;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public bool playOnAwake;
        }

        public class EmissionModule
        {
            public MinMaxCurve rateOverTime;
        }

        public class ShapeModule
        {
            public ParticleSystemShapeType shapeType;
            public float radius;
        }

        public struct MinMaxCurve
        {
            public float min, max;

            public MinMaxCurve(float min, float max)
            {
                this.min = min;
                this.max = max;
            }

            public static implicit operator MinMaxCurve(float value)
            {
                return new MinMaxCurve(value, value);
            }
        }

        public struct MinMaxGradient
        {
            public Color min, max;

            public MinMaxGradient(Color min, Color max)
            {
                this.min = min;
                this.max = max;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
