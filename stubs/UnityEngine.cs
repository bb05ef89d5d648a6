/*
 * Stand-in for the Unity engine (namespace UnityEngine): only the members that the scripts and the
 * example call. Unity itself is not rebuilt; the host's part of it, its player loop, is StandIn.Host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Destroys a component, or a GameObject with all its components, calling OnDestroy.
        /// </summary>
        public static void Destroy(Object obj) { StandIn.Host.Destroy(obj); }

        /// <summary>
        /// The stand-in has one scene that is never unloaded, so every object already stays.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o && this == o; }

        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Adds the component and, for a MonoBehaviour, calls its Awake at once, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            StandIn.Host.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public static class Time
    {
        /// <summary>
        /// Seconds from the first frame to the start of this one.
        /// </summary>
        public static float time { get; internal set; }

        /// <summary>
        /// Seconds that the last frame took.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// The folder named by the environment variable PERSISTENT_DATA_PATH, else data/ under the
        /// working folder; made when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Environment.CurrentDirectory, "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>
    /// Hands on to Newtonsoft.Json; the settings classes hold public fields only, as Unity's
    /// serializer wants. Empty text gives null.
    /// </summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Mathf
    {
        public static int Abs(int value) { return Math.Abs(value); }
    }

    public enum KeyCode { LeftShift }

    public static class Input
    {
        /// <summary>
        /// True while the host holds the key (StandIn.Host.heldKeys).
        /// </summary>
        public static bool GetKey(KeyCode key) { return StandIn.Host.heldKeys.Contains(key); }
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
    }

    /// <summary>
    /// Art is not part of the scripts: a sprite here is a blank placeholder.
    /// </summary>
    public class Sprite : Object { }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color;
    }
}

namespace UnityEngine.Video
{
    /// <summary>
    /// A blank placeholder: nothing is decoded or played.
    /// </summary>
    public class VideoClip : Object { }

    public class VideoPlayer : Component
    {
        public VideoClip clip;
    }
}
