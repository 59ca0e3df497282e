// Stand-in for UnityEngine.GameObject; a plain component list with a Transform first, active state, layer and tag.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's component list with its Transform at index 0, sends Awake, OnEnable,
    /// OnDisable and OnDestroy as activity changes down the hierarchy, and searches components in
    /// self, children and parents. PrimitiveType lacks Unity's Capsule (1) and Cylinder (2).
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true, m_dontDestroy;
        internal Scene m_scene;
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            m_name = name ?? "";
            m_scene = SceneManager.GetActiveScene();
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Component.s_adding = this;
            m_components.Add(rect ? new RectTransform() : new Transform());
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)m_components[0];
        /// <summary>
        /// Takes any int here, where Unity rejects layers outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (transform.m_parent == null || transform.m_parent.m_go.activeInHierarchy);

        public Scene scene
        {
            get { var root = transform.root.gameObject; return root.m_dontDestroy ? SceneManager.s_dontDestroy : root.m_scene; }
        }

        // Stand-in only: swaps this object's Transform for a RectTransform (same local pose, parent, sibling slot and
        // children). UI components (Canvas, Graphic) call it from their constructors; a no-op if already a RectTransform.
        public RectTransform UseRectTransform()
        {
            if (transform is RectTransform rt) return rt;
            var old = transform;
            Component.s_adding = this;
            rt = new RectTransform();
            rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            foreach (var c in old.m_children) { c.m_parent = rt; rt.m_children.Add(c); }
            old.m_children.Clear();
            old.m_parent = null;
            m_components[0] = rt;
            old.MarkDestroyed();
            return rt;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (activeInHierarchy != was) ActivationChanged(value);
        }

        // Sends Awake/OnEnable or OnDisable down the subtree whose hierarchy activity just changed.
        internal void ActivationChanged(bool nowActive)
        {
            foreach (var c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (nowActive)
                {
                    if (!mb.m_awoken) { mb.m_awoken = true; mb.Send(Msg.Awake); }
                    if (mb.m_enabled && !mb.m_destroyed) mb.Send(Msg.OnEnable);
                }
                else if (mb.m_awoken && mb.m_enabled) mb.Send(Msg.OnDisable);
            }
            foreach (var child in transform.m_children.ToArray())
                if (child.m_go.m_activeSelf) child.m_go.ActivationChanged(nowActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform)) return UseRectTransform();
            if (componentType == typeof(Transform)) return transform;
            Component.s_adding = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { Component.s_adding = null; }
            c.m_go = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb)
            {
                MonoBehaviour.s_all.Add(mb);
                if (activeInHierarchy)
                {
                    mb.m_awoken = true;
                    mb.Send(Msg.Awake);
                    if (mb.m_enabled && !mb.m_destroyed) mb.Send(Msg.OnEnable);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result, false);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_parent)
                if (t.m_go.activeInHierarchy) { var c = t.m_go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        // Self first, then children depth-first in sibling order; inactive objects only when asked.
        bool Collect<T>(bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var c in m_components)
                if (c is T t) { into.Add(t); if (firstOnly) return true; }
            foreach (var child in transform.m_children)
                if (child.m_go.Collect(includeInactive, into, firstOnly) && firstOnly) return true;
            return false;
        }

        // Plain primitive: a MeshFilter with a unit mesh (its bounds set through its vertices) and a MeshRenderer.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unlike Unity, no collider is added, and the mesh holds only two corner vertices,
            // enough to give it bounds.
            var go = new GameObject(type.ToString());
            float z = type == PrimitiveType.Quad || type == PrimitiveType.Plane ? 0f : 0.5f;
            float s = type == PrimitiveType.Plane ? 5f : 0.5f;
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = type == PrimitiveType.Plane
                ? new[] { new Vector3(-s, 0, -s), new Vector3(s, 0, s) }
                : new[] { new Vector3(-s, -s, -z), new Vector3(s, s, z) };
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal void DestroyTree()
        {
            bool wasActive = activeInHierarchy;
            var parent = transform.m_parent;
            DestroyRecursive(wasActive);
            parent?.m_children.Remove(transform);
            transform.m_parent = null;
        }

        void DestroyRecursive(bool wasActive)
        {
            foreach (var child in transform.m_children.ToArray())
                child.m_go.DestroyRecursive(wasActive && child.m_go.m_activeSelf);
            foreach (var c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                {
                    if (wasActive && mb.m_awoken && mb.m_enabled) mb.Send(Msg.OnDisable);
                    if (mb.m_awoken) mb.Send(Msg.OnDestroy);
                    MonoBehaviour.s_all.Remove(mb);
                }
                c.MarkDestroyed();
            }
            MarkDestroyed();
        }
    }
}
