// Stand-in for the Unity engine: not the engine, only the members that the plug-in and its host
// call, enough for the plug-in's code to run outside the game. Nothing is rendered.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject { name = original.name };
            foreach (var component in original.components)
            {
                copy.AddComponent(component.GetType());
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            (obj as GameObject)?.components.ForEach(c => c.destroyed = true);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; } = new();

        /// <summary>Adds the component and runs its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the coroutine to its end at once, nested coroutines included; waits are skipped.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested)
                {
                    StartCoroutine(nested);
                }
            }
        }
    }

    public class Transform
    {
        public Vector3 localPosition, localScale;
        public Quaternion localRotation;
    }

    public record struct Vector3(float x, float y, float z);

    /// <summary>Keeps the Euler angles it was made from; nothing here rotates.</summary>
    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion Euler(float x, float y, float z) => new(new Vector3(x, y, z));
    }

    public static class Mathf
    {
        public static int Abs(int value) => Math.Abs(value);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public enum FilterMode { Point, Bilinear }

    public class Texture2D : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG's header; there is no renderer, so pixels are not decoded.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }))
            {
                return false;
            }
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }
}
