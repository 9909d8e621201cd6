// Stand-in for the Unity engine (not rebuilt): its player loop and clock. Unity has no StandIn
// class: the program that plays the engine's part calls StandIn.RunFrame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> s_coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();

        internal static void Add(MonoBehaviour behaviour)
        {
            s_behaviours.Add(behaviour);
        }

        // As in Unity, a coroutine runs at once up to its first yield.
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (Step(routine))
            {
                s_coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
            }
        }

        /// <summary>
        /// One frame: a behaviour added since the last frame gets Awake and Start (its fields are
        /// set by then, as a scene sets them), every live one Update, then each coroutine goes on
        /// to its next yield; a coroutine stops with its behaviour.
        /// </summary>
        public static void RunFrame()
        {
            Time.NextFrame();
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (!behaviour.m_started)
                {
                    behaviour.m_started = true;
                    Call(behaviour, "Awake");
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
            s_behaviours.RemoveAll(behaviour => behaviour.m_destroyed);
            foreach (KeyValuePair<MonoBehaviour, IEnumerator> coroutine in s_coroutines.ToArray())
            {
                if (coroutine.Key.m_destroyed || !Step(coroutine.Value))
                {
                    s_coroutines.Remove(coroutine);
                }
            }
        }

        private static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null && !behaviour.m_destroyed)
            {
                try
                {
                    method.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // Unity logs what a script throws and goes on with the next.
                    Debug.LogError(e.InnerException);
                }
            }
        }

        private static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }

    public static class Time
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();
        private static float s_lastFrame;

        public static float realtimeSinceStartup
        {
            get { return (float)s_clock.Elapsed.TotalSeconds; }
        }

        public static float unscaledDeltaTime { get; private set; }

        internal static void NextFrame()
        {
            float now = realtimeSinceStartup;
            unscaledDeltaTime = now - s_lastFrame;
            s_lastFrame = now;
        }
    }
}
