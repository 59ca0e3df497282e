// Stand-in for Unity's Component, Behaviour and MonoBehaviour; plain classes whose messages the EngineLoop sends by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        // GameObject.AddComponent sets this before constructing, so gameObject is already valid inside a component's
        // constructor (unity-render's UI components call gameObject.UseRectTransform() there).
        [ThreadStatic] internal static GameObject s_adding;
        /// <summary>
        /// Links components to their object, calls behaviour messages found by reflection, and
        /// steps coroutines for the EngineLoop.
        /// </summary>
        internal GameObject m_go;

        public Component()
        {
            m_go = s_adding;
            s_adding = null;
        }

        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) => m_go.GetComponentsInChildren(includeInactive, result);
        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();

        internal void DestroyComponent()
        {
            if (this is Transform) return; // Unity refuses to destroy a Transform on its own
            if (this is MonoBehaviour mb)
            {
                if (m_go != null && m_go.activeInHierarchy && mb.m_awoken && mb.m_enabled) mb.Send(Msg.OnDisable);
                if (mb.m_awoken) mb.Send(Msg.OnDestroy);
                MonoBehaviour.s_all.Remove(mb);
            }
            m_go?.m_components.Remove(this);
            MarkDestroyed();
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && m_go != null && m_go.activeInHierarchy && mb.m_awoken)
                    mb.Send(value ? Msg.OnEnable : Msg.OnDisable);
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_go != null && !m_destroyed && m_go.activeInHierarchy;
    }

    internal enum Msg { Awake, Start, Update, LateUpdate, OnGUI, OnEnable, OnDisable, OnDestroy, OnApplicationQuit, Count }

    public partial class MonoBehaviour : Behaviour
    {
        // Behaviours alive, in creation order: the order the EngineLoop calls them in.
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        static readonly Dictionary<Type, MethodInfo[]> s_messages = new Dictionary<Type, MethodInfo[]>();

        internal bool m_awoken, m_started;

        static MethodInfo[] MessagesOf(Type type)
        {
            if (s_messages.TryGetValue(type, out var found)) return found;
            var ms = new MethodInfo[(int)Msg.Count];
            for (int i = 0; i < ms.Length; i++)
                for (var t = type; t != null && t != typeof(MonoBehaviour) && ms[i] == null; t = t.BaseType)
                    ms[i] = t.GetMethod(((Msg)i).ToString(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_messages[type] = ms;
            return ms;
        }

        internal bool Has(Msg m) => MessagesOf(GetType())[(int)m] != null;

        // Calls the message if the behaviour declares it; an exception is printed and swallowed, as Unity logs it.
        internal void Send(Msg m)
        {
            var mi = MessagesOf(GetType())[(int)m];
            if (mi == null) return;
            // Unlike Unity, a message returning IEnumerator, such as a coroutine Start, is not run
            // as a coroutine; the enumerator is dropped, so its body never runs.
            try { mi.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { m_owner = this, m_routine = routine };
            // Unity logs an error and returns null when the object is inactive; here a Coroutine
            // that never runs is returned.
            if (routine == null || m_go == null || !m_go.activeInHierarchy) return co;
            co.Step(); // Unity runs a coroutine up to its first yield at once
            return co;
        }
    }

    public partial class YieldInstruction { }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal bool m_endOfFrame, m_done;
        int m_frame;

        internal void Step()
        {
            bool more;
            try { more = m_routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            s_running.Remove(this);
            if (!more) { m_done = true; return; }
            // Any yield value other than WaitForEndOfFrame, such as WaitForSeconds or another
            // Coroutine, resumes on the next frame here, where Unity would wait for it.
            m_endOfFrame = m_routine.Current is WaitForEndOfFrame;
            m_frame = Time.frameCount;
            s_running.Add(this);
        }

        // Resumes the coroutines waiting for this point of the frame (null-yield after Update, or end of frame).
        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in s_running.ToArray())
            {
                if (co.m_endOfFrame != endOfFrame || (!endOfFrame && co.m_frame == Time.frameCount)) continue;
                if (co.m_done || co.m_owner == null || !co.m_owner.m_go.activeInHierarchy) { s_running.Remove(co); continue; }
                co.Step();
            }
        }
    }
}
