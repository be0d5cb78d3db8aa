// Stand-in of the Unity engine: the player loop, driven by the host program and the tests.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Host-facing entry points: scene builders, frame stepping, application messages and reset.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();

        /// <summary>Exceptions thrown by scripts' messages and coroutines (logged, then kept here).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Registers the code that creates the objects of a scene; LoadScene and SceneManager.LoadSceneAsync run it.</summary>
        public static void RegisterScene(string name, Action build) { s_builders[name] = build; }

        /// <summary>Loads registered scenes now (additively) and together, so their objects wake once all are built, as the scenes open in the editor do; the first scene loaded becomes the active one.</summary>
        public static void LoadScene(params string[] names)
        {
            Engine.BeginBatch();
            try { foreach (string name in names) SceneManager.LoadNow(name); }
            finally { Engine.EndBatch(); }
        }

        /// <summary>Runs one frame of 1/60 s of unscaled time.</summary>
        public static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            SceneManager.ProcessPending();
            foreach (Component c in Engine.LiveComponents()) Engine.EnsureStarted(c);
            if (Time.timeScale > 0f)
            {
                Engine.Broadcast("FixedUpdate", true);
                Physics.Simulate(Time.deltaTime);
            }
            Engine.Broadcast("Update", true);
            Coroutines.Run(false);
            Engine.Broadcast("LateUpdate", true);
            foreach (Component c in Engine.LiveComponents()) c.EngineTick();
            GUILayout.BeginPass();
            Engine.Broadcast("OnGUI", true);
            GUILayout.EndPass();
            Coroutines.Run(true);
            Engine.ProcessDestroys();
        }

        public static void Step(int frames) { for (int i = 0; i < frames; i++) Step(); }

        public static void SendApplicationPause(bool paused) { Engine.Broadcast("OnApplicationPause", false, paused); }
        public static void SendApplicationQuit() { Engine.Broadcast("OnApplicationQuit", false); }

        /// <summary>Drops every object and clears the engine's static state; registered scene builders stay.</summary>
        public static void Reset()
        {
            Engine.Reset();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            GUILayout.Reset();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Analytics.Analytics.Events.Clear();
            Application.Reset();
            Resources.s_cache.Clear();
            RenderTexture.active = null;
            Random.InitState(Environment.TickCount);
            Exceptions.Clear();
        }

        internal static void ReportException(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine("Exception: " + e);
        }
    }
}
