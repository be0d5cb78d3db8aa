// Stand-in of the Unity engine: scenes built by registered host builders, loaded and unloaded additively.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        internal Action m_work;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string m_name;
        internal bool m_loaded;
        internal int m_handle;
    }

    public struct Scene
    {
        readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }
        internal SceneData Data { get { return m_data; } }
        public string name { get { return m_data == null ? null : m_data.m_name; } }
        public bool isLoaded { get { return m_data != null && m_data.m_loaded; } }
        public bool IsValid() { return m_data != null && SceneManager.s_scenes.Contains(m_data); }
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            if (m_data != null)
                foreach (GameObject go in Engine.s_objects)
                    if (!go.m_destroyed && go.m_scene == m_data && go.m_transform.m_parent == null) list.Add(go);
            return list.ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_data == b.m_data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_data != b.m_data; }
        public override bool Equals(object o) { return o is Scene s && s.m_data == m_data; }
        public override int GetHashCode() { return m_data == null ? 0 : m_data.m_handle; }
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
        static int s_nextHandle;

        public static int sceneCount { get { return s_scenes.Count; } }
        public static Scene GetSceneAt(int index) { return new Scene(s_scenes[index]); }
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in s_scenes) if (s.m_name == name) return new Scene(s);
            return new Scene(null);
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || !scene.IsValid()) return false;
            Engine.ActiveScene = scene.Data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!PlayerLoop.s_builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            op.m_work = () =>
            {
                if (mode == LoadSceneMode.Single)
                    foreach (SceneData s in s_scenes.ToArray()) Unload(s);
                LoadNow(sceneName);
            };
            s_pending.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Only validity is checked, so the last loaded scene can be unloaded here; Unity
            // refuses to unload a scene when it is the only one loaded.
            if (!scene.IsValid()) return null;
            SceneData data = scene.Data;
            var op = new AsyncOperation { m_work = () => Unload(data) };
            s_pending.Add(op);
            return op;
        }

        internal static void LoadNow(string name)
        {
            Action build;
            if (!PlayerLoop.s_builders.TryGetValue(name, out build)) throw new ArgumentException("No builder registered for scene '" + name + "'.");
            var data = new SceneData { m_name = name, m_handle = ++s_nextHandle };
            s_scenes.Add(data);
            SceneData previous = Engine.ActiveScene;
            Engine.ActiveScene = data;
            Engine.BeginBatch();
            try { build(); }
            finally
            {
                data.m_loaded = true;
                if (previous != null) Engine.ActiveScene = previous;
                Engine.EndBatch();
            }
        }

        static void Unload(SceneData data)
        {
            foreach (GameObject go in new Scene(data).GetRootGameObjects()) Engine.DestroyNow(go);
            data.m_loaded = false;
            s_scenes.Remove(data);
            if (Engine.ActiveScene == data) Engine.ActiveScene = s_scenes.Count > 0 ? s_scenes[0] : null;
        }

        internal static void ProcessPending()
        {
            foreach (AsyncOperation op in s_pending.ToArray())
            {
                s_pending.Remove(op);
                try { op.m_work(); }
                catch (Exception e) { PlayerLoop.ReportException(e); }
                op.isDone = true;
            }
        }

        internal static void Reset()
        {
            s_scenes.Clear();
            s_pending.Clear();
        }
    }
}
