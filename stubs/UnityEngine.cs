// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here: a plain object tree
// with only the members that WolfStars and the other stand-ins use. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) { return o != null; }

        // A copy of the object tree with its own components and children. References inside the copy
        // point into the copy; lists and [Serializable] classes are copied, as Unity copies them.
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<object, object>();
            GameObject copy = CopyTree(original, null, map);
            copy.name = original.name + "(Clone)";
            // Every field of a copied component, private or not, keeps the original's value here;
            // Unity copies only serialized fields, so in a real clone the others start out as the
            // component's fresh defaults.
            foreach (object made in map.Values)
                if (made is Component c && !(c is Transform))
                    for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(c, Copy(f.GetValue(c), map));
            // Only Awake runs in this stub; Unity also calls OnEnable right after Awake and Start
            // later.
            foreach (Component c in copy.GetComponentsInChildren<Component>(true))
                c.RunAwake();
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localScale = source.transform.localScale;
            go.transform.position = source.transform.position;
            go.transform.SetParent(parent);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = go;
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static object Copy(object value, Dictionary<object, object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out object inCopy) ? inCopy : o;
            if (value is IList list && !(value is Array))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Copy(item, map));
                return copy;
            }
            if (value == null || value is string || value.GetType().IsValueType || !value.GetType().IsDefined(typeof(SerializableAttribute), false))
                return value;
            object clone = memberwiseClone.Invoke(value, null);
            foreach (FieldInfo f in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(clone, Copy(f.GetValue(clone), map));
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        // Prefabs are assets: their components are not woken until a copy is made.
        internal bool isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : class
        {
            foreach (T t in GetComponentsInChildren<T>(includeInactive)) return t;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        // Runs the component's Awake, as Unity does, unless this is a prefab.
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (!isPrefab) c.RunAwake();
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        internal void RunAwake()
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake == null) continue;
                awake.Invoke(this, null);
                return;
            }
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// A plain field in this stub: moving a parent does not move its children, while in Unity a
        /// child's world position follows its parent.
        /// </summary>
        public Vector3 position;

        public void SetParent(Transform newParent)
        {
            if (parent != null) parent.children.Remove(this);
            parent = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        // A direct child by name.
        public Transform Find(string childName)
        {
            // Here the whole string must match one direct child's name; Unity's Find also follows
            // a "/"-separated path down through grandchildren.
            foreach (Transform child in children)
                if (child.name == childName) return child;
            return null;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

        public static Color black { get { return new Color(0f, 0f, 0f); } }

        public static Color operator *(Color c, float f) { return new Color(c.r * f, c.g * f, c.b * f) { a = c.a * f }; }

        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b)), min = Math.Min(c.r, Math.Min(c.g, c.b)), d = max - min;
            v = max;
            s = max > 0f ? d / max : 0f;
            if (d <= 0f) h = 0f;
            else if (max == c.r) h = ((c.g - c.b) / d + 6f) % 6f / 6f;
            else if (max == c.g) h = ((c.b - c.r) / d + 2f) / 6f;
            else h = ((c.r - c.g) / d + 4f) / 6f;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        /// <summary>
        /// Values below 1 share a fixed tolerance of 1e-6 in this stub, so 0 and 0.0000005 count as
        /// equal; Unity's tolerance scales with the values' size down to a tiny epsilon, so it
        /// tells those two apart.
        /// </summary>
        public static bool Approximately(float a, float b) { return Math.Abs(a - b) < 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b))); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>
        /// Never 1 in this stub, since NextDouble stays below 1; Unity's Random.value can return
        /// both 0 and 1.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
    }

    public class Mesh : Object
    {
        public int vertexCount;
    }

    // What a level gave the material: the fur's hue, saturation and value shift and the emissive colour.
    public class Material : Object
    {
        public float hue, saturation, value;
        public Color emissionColor = Color.black;

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            hue = source.hue; saturation = source.saturation; value = source.value;
            emissionColor = source.emissionColor;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }
}
