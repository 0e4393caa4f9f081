// Stand-in for Unity's assets, renderers, colliders, physics and asset bundles (UnityEngine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader carrying that name, so the result is never null, while Unity
        /// returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Shader shader;
        public string[] shaderKeywords = new string[0];
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            shaderKeywords = source.shaderKeywords?.ToArray();
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        internal override Object CloneObject() => new Material(this);

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.black;
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out float f) ? f : 0f;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
    }

    public class PhysicMaterial : Object { }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public bool enabled = true;

        /// <summary>The renderer's own instance of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && !ownsMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterial = true;
            }
        }
        bool ownsMaterial;
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class ParticleSystemRenderer : Renderer { }

    public class TrailRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public float startWidth, endWidth;
        public Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component { }

    public class Light : Behaviour { }

    public class Animator : Behaviour
    {
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>The "layer/state" of each animation played, in order.</summary>
        public readonly List<string> played = new List<string>();
        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public WrapMode preWrapMode, postWrapMode;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>
        /// The curve is interpolated linearly between neighbouring keys, and values outside the
        /// keys hold at the end values with preWrapMode and postWrapMode ignored. Unity evaluates
        /// curves with each key's tangents and applies the wrap modes outside the keys.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            return keys[keys.Length - 1].value;
        }
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    [Flags] public enum RigidbodyConstraints { None = 0 }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag;
        public bool useGravity = true, isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial material;
        /// <summary>
        /// These are two separate fields here, so reading material makes no instance of
        /// sharedMaterial. In Unity, Collider.material returns a copy owned by the collider.
        /// </summary>
        public PhysicMaterial sharedMaterial;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        public Vector3 center;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        /// <summary>
        /// This is always the collider's transform in this stub, while Unity gives the transform of
        /// the attached Rigidbody when the collider has one.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    /// <summary>
    /// Reads the plain-text placeholder bundle: one asset a line, "Type name", a Material followed
    /// by "property=texture" pairs, a GameObject by ": Component ..." and its children on the lines
    /// below, indented two spaces a level; "name@x,y,z" places an object. Renderers get a blank material and mesh named after their
    /// object, textures and sprites are blank, and a ChildLocator lists every object under its own.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<(Type, string), Object> assets = new Dictionary<(Type, string), Object>();
        static GameObject holder;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle { name = "bundle" };
            holder = holder ?? Engine.Holder("AssetBundleHolder");
            var stack = new List<GameObject>();
            foreach (string raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                if (depth == 0)
                {
                    stack.Clear();
                    string assetName = words[1];
                    switch (words[0])
                    {
                        case "Sprite": bundle.assets[(typeof(Sprite), assetName)] = new Sprite { name = assetName, texture = new Texture2D { name = assetName } }; break;
                        case "Mesh": bundle.assets[(typeof(Mesh), assetName)] = new Mesh { name = assetName }; break;
                        case "Material":
                            var mat = new Material(Shader.Find("Standard")) { name = assetName };
                            foreach (string pair in words.Skip(2))
                                mat.SetTexture(pair.Split('=')[0], new Texture2D { name = pair.Split('=')[1] });
                            bundle.assets[(typeof(Material), assetName)] = mat;
                            break;
                        case "GameObject":
                            GameObject root = Build(words.Skip(1), holder.transform);
                            bundle.assets[(typeof(GameObject), assetName)] = root;
                            stack.Add(root);
                            break;
                    }
                }
                else
                {
                    while (stack.Count > depth) stack.RemoveAt(stack.Count - 1);
                    stack.Add(Build(words, stack[depth - 1].transform));
                }
            }
            foreach (ChildLocator locator in bundle.assets.Values.OfType<GameObject>().SelectMany(g => g.GetComponentsInChildren<ChildLocator>(true)))
                locator.transformPairs = locator.gameObject.Walk(true).Skip(1)
                    .Select(g => new ChildLocator.NameTransformPair { name = g.name, transform = g.transform }).ToArray();
            return bundle;
        }

        static GameObject Build(IEnumerable<string> words, Transform parent)
        {
            string[] w = words.ToArray();
            string[] place = w[0].Split('@');
            var go = new GameObject(place[0]);
            go.transform.SetParent(parent, false);
            if (place.Length > 1)
            {
                float[] xyz = place[1].Split(',').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                go.transform.localPosition = new Vector3(xyz[0], xyz[1], xyz[2]);
            }
            foreach (string typeName in w.Skip(2))
            {
                Type type = Type.GetType("UnityEngine." + typeName) ?? Type.GetType("RoR2." + typeName);
                Component c = go.AddComponent(type);
                if (c is Renderer r) r.sharedMaterial = new Material(Shader.Find("Standard")) { name = "mat" + go.name };
                if (c is SkinnedMeshRenderer s) s.sharedMesh = new Mesh { name = "mesh" + go.name };
            }
            return go;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            assets.TryGetValue((typeof(T), name), out Object o) ? (T)o : null;
    }
}
