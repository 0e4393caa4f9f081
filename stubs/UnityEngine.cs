// Stand-in for Unity's object model: objects, game objects, components, transforms, behaviours and their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        internal bool destroyed;
        internal bool destroyQueued;

        /// <summary>
        /// RuntimeHelpers.GetHashCode can give two live objects the same value, whereas Unity's
        /// instance IDs differ for every object.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && o.IsAlive();
        internal virtual bool IsAlive() => !destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB) return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !Alive(this);
        public override int GetHashCode() => GetInstanceID();
        public override string ToString() => name;

        /// <summary>Copies an asset such as a material or a ScriptableObject; game objects copy their whole hierarchy.</summary>
        internal virtual Object CloneObject() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        public static Object Instantiate(Object original) => Copy(original, null, null, null);
        public static Object Instantiate(Object original, Transform parent) => Copy(original, parent, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Copy(original, null, position, rotation);

        static Object Copy(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                Object asset = original.CloneObject();
                asset.name = original.name + "(Clone)";
                asset.destroyed = asset.destroyQueued = false;
                return asset;
            }
            GameObject go = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Engine.Clone(go, parent, position, rotation);
            return original is GameObject ? copy : (Object)copy.GetComponent(original.GetType());
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj && !obj.destroyQueued)
            {
                obj.destroyQueued = true;
                Engine.destroyQueue.Add(obj);
            }
        }

        /// <summary>
        /// The delay t is ignored, so the object goes with the other queued destroys at the end of
        /// this frame, where Unity waits t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t) => Destroy(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj) Engine.DestroyNow(obj);
        }

        /// <summary>Keeps a root object when the host clears the scene.</summary>
        public static void DontDestroyOnLoad(Object target) => Engine.persistent.Add((GameObject)target);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Transform t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            Engine.roots.Add(this);
            foreach (Type type in components.Where(c => !typeof(Transform).IsAssignableFrom(c)))
                AddComponent(type);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            transform.gameObject = this;
            components.Add(transform);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Refresh(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Default-Material" };
            // Only Sphere and Capsule get their matching collider here, and Cylinder, Plane and
            // Quad get a BoxCollider. Unity gives Cylinder a CapsuleCollider and Plane and Quad a
            // MeshCollider. The material made here has no shader.
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>().radius = 0.5f;
            else if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Refresh(this);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => Walk(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        /// <summary>This object and its descendants, depth first; children whose activeSelf is false are skipped unless asked for.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                if (!child.destroyed && (includeInactive || child.gameObject.activeSelf))
                    foreach (GameObject g in child.gameObject.Walk(includeInactive))
                        yield return g;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject_;
        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }
        public Transform transform => gameObject.transform;
        internal override bool IsAlive() => !destroyed && gameObject != null && !gameObject.destroyed;
        public new string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public override string ToString() => gameObject != null ? $"{gameObject.name} ({GetType().Name})" : GetType().Name;
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;
        internal bool awoken, running, started;

        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (gameObject != null) Engine.Refresh(gameObject);
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parent_;
            set => SetParent(value, true);
        }

        public Transform root => parent_ == null ? this : parent_.root;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPos = position, worldScale = lossyScale;
            Quaternion worldRot = rotation;
            if (parent_ != null) parent_.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parent_ = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Engine.roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            Engine.Refresh(gameObject);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        public Vector3 lossyScale => parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);

        public Vector3 position
        {
            get => parent_ == null ? localPosition : parent_.TransformPoint(localPosition);
            set => localPosition = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.gameObject.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public Vector2 sizeDelta;

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            sizeDelta = ((RectTransform)other).sizeDelta;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 1f / 60f;
        /// <summary>
        /// This always equals fixedDeltaTime, so every frame lasts exactly one fixed step, while in
        /// Unity deltaTime is the measured frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float time { get; internal set; }
    }

    public class SerializeField : Attribute { }

    /// <summary>The host's frame loop: pending Starts, FixedUpdate, Update, then the queued destroys.</summary>
    public static class Loop
    {
        public static void Frame()
        {
            foreach (Behaviour b in Engine.running.ToArray())
                if (b.running && !b.started)
                {
                    b.started = true;
                    Engine.Call(b, "Start");
                }
            // FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
            // per frame depending on the time elapsed.
            foreach (Behaviour b in Engine.running.ToArray())
                if (b.running) Engine.Call(b, "FixedUpdate");
            foreach (Behaviour b in Engine.running.ToArray())
                if (b.running) Engine.Call(b, "Update");
            foreach (Behaviour b in Engine.running.ToArray())
                if (b.running) Engine.Call(b, "LateUpdate");
            Flush();
            Time.time += Time.fixedDeltaTime;
        }

        /// <summary>Carries out the destroys queued so far.</summary>
        public static void Flush()
        {
            while (Engine.destroyQueue.Count > 0)
            {
                Object[] queue = Engine.destroyQueue.ToArray();
                Engine.destroyQueue.Clear();
                foreach (Object o in queue)
                    if (!o.destroyed) Engine.DestroyNow(o);
            }
        }

        /// <summary>Destroys every object in the scene, leaving prefabs and loaded assets alone.</summary>
        public static void Clear()
        {
            foreach (GameObject root in Engine.roots.ToArray())
                if (!Engine.persistent.Contains(root)) Object.Destroy(root);
            Flush();
        }

        public static IEnumerable<GameObject> SceneObjects => Engine.roots.Where(r => r.selfActive).SelectMany(r => r.Walk(true)).ToArray();
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Behaviour> running = new List<Behaviour>();
        internal static readonly HashSet<GameObject> persistent = new HashSet<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>An inactive parent for prefabs and loaded assets, so that they run nothing.</summary>
        internal static GameObject Holder(string name)
        {
            var holder = new GameObject(name) { selfActive = false };
            persistent.Add(holder);
            return holder;
        }

        internal static void Call(Behaviour b, string method)
        {
            MethodInfo m = Find(b.GetType(), method);
            if (m == null) return;
            // An exception thrown by a message is rethrown with its original stack and ends the
            // frame, while Unity logs it and goes on to the next behaviour.
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        static MethodInfo Find(Type type, string method)
        {
            if (methods.TryGetValue((type, method), out MethodInfo found)) return found;
            // Only parameterless methods are found. A Start that returns IEnumerator is invoked
            // but its result is dropped, so it does not run as a coroutine as it would in Unity.
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, method)] = found;
        }

        /// <summary>Runs Awake, OnEnable and OnDisable for the behaviours under go whose activity changed.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (GameObject g in go.Walk(true).ToArray())
            {
                bool active = g.activeInHierarchy;
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToArray())
                {
                    if (b.destroyed) continue;
                    if (active && !b.awoken)
                    {
                        b.awoken = true;
                        Call(b, "Awake");
                    }
                    bool on = active && b.enabled && !b.destroyed && g.activeInHierarchy;
                    if (on && !b.running)
                    {
                        b.running = true;
                        running.Add(b);
                        Call(b, "OnEnable");
                    }
                    else if (!on && b.running)
                    {
                        b.running = false;
                        running.Remove(b);
                        Call(b, "OnDisable");
                    }
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                Component[] all = go.Walk(true).Reverse().SelectMany(g => g.components).ToArray();
                foreach (Behaviour b in all.OfType<Behaviour>()) Disable(b);
                foreach (Component c in all) Retire(c);
                foreach (GameObject g in go.Walk(true).ToArray()) g.destroyed = true;
                Transform t = go.transform;
                if (t.parent_ != null) t.parent_.children.Remove(t);
                else roots.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                Retire(c);
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        static void Disable(Behaviour b)
        {
            if (!b.running) return;
            b.running = false;
            running.Remove(b);
            Call(b, "OnDisable");
        }

        static void Retire(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b.awoken) Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Copies a hierarchy: each component is made anew and its serialized fields (public or
        /// [SerializeField]) are copied, references into the original hierarchy are pointed at the
        /// copy, references to anything else stay, and serialized list and array fields that were
        /// null get an empty value.
        /// </summary>
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform))
                    CopyFields(pair.Key, c, map);
            copy.name = original.name + "(Clone)";
            copy.transform.parent_ = parent;
            if (parent != null) parent.children.Add(copy.transform);
            else roots.Add(copy);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            Refresh(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var t = (Transform)Activator.CreateInstance(original.transform.GetType(), true);
            t.CopyFrom(original.transform);
            var go = new GameObject(original.name, t) { layer = original.layer, selfActive = original.selfActive, tag = original.tag };
            map[original] = go;
            map[original.transform] = t;
            foreach (Component c in original.components.Skip(1).Where(c => !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform.children.Where(c => !c.gameObject.destroyed))
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parent_ = t;
                t.children.Add(cg.transform);
            }
            return go;
        }

        static void CopyFields(Object from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Readonly public fields and public fields marked NonSerialized are copied
                    // too, although Unity's serialization skips both.
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.Name != "enabled_") continue;
                    object value = f.GetValue(from);
                    if (value == null && f.IsPublic && (f.FieldType.IsArray || IsList(f.FieldType)))
                        value = f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType);
                    f.SetValue(to, Remap(value, map));
                }
            var b = to as Behaviour;
            if (b != null) b.awoken = b.running = b.started = false;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object u: return map.TryGetValue(u, out Object m) ? m : u;
                case string _: return value;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when IsList(value.GetType()):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in l) list.Add(Remap(item, map));
                    return list;
            }
            // Any reference type that is not a Unity object, string, array or List is returned as
            // is, so the copy shares it with the original. For example, a Dictionary or an
            // instance of a Serializable class is shared. Unity's Instantiate gives a field that
            // cannot be serialized its initializer value and deep-copies Serializable class
            // instances.
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(value, Remap(f.GetValue(value), map));
            }
            return value;
        }
    }
}
