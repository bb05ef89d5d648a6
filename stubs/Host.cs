/*
 * Stand-in for Unity's player loop, the host's part that Unity plays: it keeps the components that
 * GameObjects hold, calls Awake when one is added, Start once and then Update on every frame, and
 * OnDestroy when one is destroyed. Scripts declare these methods private, so they are called by
 * name, as Unity does. A destroyed component gets no more calls.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public static class Host
    {
        /// <summary>
        /// Keys held down, which Input.GetKey answers from.
        /// </summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        internal static void Add(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Add(behaviour);
                Call(behaviour, "Awake");
            }
        }

        /// <summary>
        /// Runs one frame that took the real time since the last one.
        /// </summary>
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Frame((float)(now - lastFrame));
            lastFrame = now;
        }

        /// <summary>
        /// Runs one frame of the given seconds: Start on the components not yet started, in the
        /// order they were added, then Update on all of them.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.destroyed && started.Add(behaviour))
                    Call(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.destroyed)
                    Call(behaviour, "Update");
            }
        }

        /// <summary>
        /// Ends the scene: destroys every component left, calling OnDestroy, and lets no key be held.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
                Destroy(behaviour);
            behaviours.Clear();
            started.Clear();
            heldKeys.Clear();
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components)
                    Destroy(component);
            }
            else if (!obj.destroyed && obj is MonoBehaviour behaviour)
            {
                Call(behaviour, "OnDestroy");
            }

            obj.destroyed = true;
        }

        private static void Call(MonoBehaviour behaviour, string method)
        {
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null)?.Invoke(behaviour, null);
        }
    }
}
