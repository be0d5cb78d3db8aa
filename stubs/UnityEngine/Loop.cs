// Stand-in of the Unity engine: object registry, lifecycle messages, coroutines and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static List<GameObject> s_objects = new List<GameObject>();
        internal static SceneData ActiveScene;
        static int s_batch;
        static readonly List<Component> s_pendingWake = new List<Component>();
        internal static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();

        internal static void BeginBatch() { s_batch++; }
        internal static void EndBatch()
        {
            if (--s_batch > 0) return;
            while (s_pendingWake.Count > 0)
            {
                var list = new List<Component>(s_pendingWake);
                s_pendingWake.Clear();
                foreach (Component c in list) Wake(c);
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            if (!c.m_gameObject.activeInHierarchy) return;
            if (s_batch > 0) s_pendingWake.Add(c); else Wake(c);
        }

        static void Wake(Component c)
        {
            if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                if (c is MonoBehaviour) Messages.Send(c, "Awake");
                if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
            }
            if (!c.m_enableCalled && (!(c is Behaviour b) || b.m_enabled))
            {
                c.m_enableCalled = true;
                c.EngineOnEnable();
                if (c is MonoBehaviour) Messages.Send(c, "OnEnable");
            }
        }

        static void Disable(Component c)
        {
            if (!c.m_enableCalled) return;
            c.m_enableCalled = false;
            c.EngineOnDisable();
            if (c is MonoBehaviour) Messages.Send(c, "OnDisable");
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_destroyed) return;
            if (b.m_enabled) OnComponentAdded(b); else Disable(b);
        }

        internal static void RefreshActive(GameObject go)
        {
            bool now = go.activeInHierarchy;
            if (now != go.m_activeCached)
            {
                go.m_activeCached = now;
                foreach (Component c in go.m_components.ToArray())
                {
                    if (now) OnComponentAdded(c);
                    else
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb) Coroutines.Stop(mb, co => true);
                    }
                }
            }
            foreach (Transform t in go.m_transform.m_children.ToArray()) RefreshActive(t.gameObject);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (IsGone(obj)) return;
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
        static bool IsGone(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

        internal static void ProcessDestroys()
        {
            for (int pass = 0; pass < 8 && s_pendingDestroy.Count > 0; pass++)
            {
                var due = s_pendingDestroy.FindAll(p => p.Value <= Time.time);
                s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
                if (due.Count == 0) break;
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsGone(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.m_transform.m_children.ToArray()) DestroyNow(t.gameObject);
                foreach (Component c in go.m_components.ToArray()) DestroyComponent(c);
                Transform p = go.m_transform.m_parent;
                if (p != null) p.m_children.Remove(go.m_transform);
                s_objects.Remove(go);
                go.m_destroyed = true;
                go.m_transform.m_destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            Disable(c);
            if (c is MonoBehaviour mb)
            {
                if (c.m_awoken) Messages.Send(c, "OnDestroy");
                Coroutines.Stop(mb, co => true);
            }
            c.m_destroyed = true;
        }

        internal static IEnumerable<Component> LiveComponents()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.m_activeCached)
                    foreach (Component c in go.m_components.ToArray())
                        if (c.m_enableCalled && !c.m_destroyed) yield return c;
        }

        internal static void EnsureStarted(Component c)
        {
            if (c.m_started || !c.m_enableCalled || c.m_destroyed) return;
            c.m_started = true;
            if (c is MonoBehaviour mb && Messages.Send(c, "Start") is IEnumerator e) Coroutines.Start(mb, e, "Start");
        }

        internal static void Broadcast(string message, bool started, params object[] args)
        {
            foreach (Component c in LiveComponents())
            {
                if (!(c is MonoBehaviour)) continue;
                if (started) EnsureStarted(c);
                if (c.m_enableCalled && !c.m_destroyed) Messages.Send(c, message, args);
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_objects = new List<GameObject>();
            s_pendingWake.Clear();
            s_pendingDestroy.Clear();
            s_batch = 0;
            ActiveScene = null;
            Coroutines.s_all.Clear();
        }
    }

    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && !m.IsGenericMethodDefinition && (n == argCount || n == 0)) { found = m; break; }
                }
            s_cache[key] = found;
            return found;
        }

        internal static object Send(Component c, string name, params object[] args)
        {
            MethodInfo m = FindMethod(c.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                PlayerLoop.ReportException(e.InnerException ?? e);
                return null;
            }
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_all = new List<Coroutine>();
        internal static bool s_endOfFramePhase;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_routine = routine, m_method = method };
            s_all.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_all)
                if (co.m_owner == (object)owner && match(co)) co.m_done = true;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.m_routine.MoveNext()) { co.m_done = true; return; }
            }
            catch (Exception e)
            {
                co.m_done = true;
                PlayerLoop.ReportException(e);
                return;
            }
            object y = co.m_routine.Current;
            co.m_yieldFrame = Time.frameCount;
            co.m_endFrame = s_endOfFramePhase ? Time.frameCount + 1 : Time.frameCount;
            if (y is WaitForSeconds w) co.m_resumeTime = Time.time + w.m_seconds;
            if (y is IEnumerator e2 && !(y is CustomYieldInstruction)) y = Start(co.m_owner, e2, null);
            co.m_wait = y;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_wait;
            if (w is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= co.m_endFrame;
            if (endOfFrame || Time.frameCount <= co.m_yieldFrame) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_resumeTime;
            if (w is Coroutine c) return c.m_done;
            if (w is AsyncOperation a) return a.isDone;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return true;
        }

        internal static void Run(bool endOfFrame)
        {
            s_endOfFramePhase = endOfFrame;
            foreach (Coroutine co in s_all.ToArray())
            {
                if (co.m_done) continue;
                if (Object.IsNull(co.m_owner) || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
            s_all.RemoveAll(c => c.m_done);
            s_endOfFramePhase = false;
        }
    }

    internal static class Cloner
    {
        static readonly object Skip = new object();
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (original is Material mat) return new Material(mat) { name = mat.name + "(Clone)" };
            if (src == null)
            {
                var copy = (Object)CloneObject(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.BeginBatch();
            try
            {
                GameObject root = CloneTree(src, map);
                root.name = src.name + "(Clone)";
                if (parent != null) root.m_transform.SetParent(parent, false);
                if (place) { root.m_transform.position = pos; root.m_transform.rotation = rot; }
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component c && !(pair.Key is Transform && pair.Key.GetType() == typeof(Transform)))
                        CopyFields(c, pair.Value, c.GetType(), map);
                root.m_activeSelf = src.m_activeSelf;
                Engine.RefreshActive(root);
                foreach (var pair in map)
                    if (pair.Value is Component c) Engine.OnComponentAdded(c);
                return (Object)map[original];
            }
            finally { Engine.EndBatch(); }
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            bool rect = src.m_transform is RectTransform;
            var go = rect ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            Transform t = go.m_transform, st = src.m_transform;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(go);
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                go.m_components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform ch in st.m_children)
            {
                if (ch.m_destroyed) continue;
                GameObject cg = CloneTree(ch.gameObject, map);
                cg.m_activeSelf = ch.gameObject.m_activeSelf;
                cg.m_transform.m_parent = t;
                t.m_children.Add(cg.m_transform);
            }
            return go;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);
        }

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] f)) return f;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsDefined(typeof(NonSerializedAttribute), false) && !fi.IsInitOnly) list.Add(fi);
            return s_fields[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(type))
            {
                object v = CopyValue(f.GetValue(from), map);
                if (v != Skip) f.SetValue(to, v);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object u) return map.TryGetValue(u, out object m) ? m : u;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            // An object reached twice maps to one copy, so shared references stay shared, unlike
            // Unity's Instantiate, which gives each field holding a plain serializable class its
            // own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map);
                    na.SetValue(e == Skip ? a.GetValue(i) : e, i);
                }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in (IList)v)
                {
                    object c = CopyValue(e, map);
                    nl.Add(c == Skip ? e : c);
                }
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
                return CloneObject(v, map, false);
            return Skip;
        }

        static object CloneObject(object v, Dictionary<object, object> map, bool asset)
        {
            Type t = v.GetType();
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = n;
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (asset) { if (f.Name != "m_id") f.SetValue(n, f.GetValue(v) is ICloneable c && !(c is string) ? c.Clone() : f.GetValue(v)); continue; }
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    object nv = CopyValue(f.GetValue(v), map);
                    if (nv != Skip) f.SetValue(n, nv);
                }
            return n;
        }
    }
}
