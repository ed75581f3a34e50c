// Stand-in for the Unity engine: plain objects with the members that the plugin, Jotunn and Valheim call; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly MethodInfo CloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public virtual string name { get; set; }

        /// <summary>
        /// The copy keeps the original's name, where Unity appends (Clone) to it;
        /// worldPositionStays is ignored.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            GameObject copy = new GameObject(original.name);
            copy.transform.SetParent(parent);
            foreach (Component component in original.components)
            {
                Component clone = (Component)CopyData(component);
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform)
            {
                Instantiate(child.gameObject, copy.transform, false);
            }
            return copy;
        }

        // Copies plain data all the way down, as Unity does; engine objects stay shared.
        private static object CopyData(object original)
        {
            object copy = CloneMethod.Invoke(original, null);
            foreach (FieldInfo field in original.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = field.GetValue(original);
                bool plain = value != null && !(value is string) && !(value is ValueType) && !(value is Object);
                field.SetValue(copy, plain ? CopyData(value) : value);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        /// <summary>
        /// includeInactive is ignored, as nothing in this stub can be inactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = gameObject.components.OfType<T>().ToList();
            foreach (Transform child in transform)
            {
                found.AddRange(child.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 lossyScale
        {
            get
            {
                Vector3 scale = parent == null ? Vector3.one : parent.lossyScale;
                return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z);
            }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Min(1f, Math.Max(0f, value));
    }

    public class AssetBundle : Object
    {
        private string[] assetNames;

        /// <summary>
        /// The file is read as a list of asset names, one per line, instead of as a built Unity
        /// bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) =>
            File.Exists(path) ? new AssetBundle { assetNames = File.ReadAllLines(path) } : null;

        /// <summary>
        /// Each call makes a new object holding one MeshRenderer for a listed name, where Unity
        /// returns the asset stored in the bundle.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assetNames.Contains(name))
            {
                return null;
            }
            GameObject model = new GameObject(name);
            model.AddComponent<MeshRenderer>();
            return model as T;
        }
    }
}
