// Stand-in for UnityEngine.Object; plain managed objects with an instance id, a name and a registry of live objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0 }

    public partial class Object
    {
        static int s_nextId;
        // Every object not yet destroyed, in creation order (the "scene" the Find* calls search).
        internal static readonly List<Object> s_live = new List<Object>();

        readonly int m_id;
        internal string m_name = "";
        internal bool m_destroyed;

        public Object()
        {
            m_id = ++s_nextId;
            s_live.Add(this);
        }

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component c && c.m_go != null ? c.m_go.m_name : m_name;
            set { if (this is Component c && c.m_go != null) c.m_go.m_name = value ?? ""; else m_name = value ?? ""; }
        }

        public int GetInstanceID() => m_id;

        static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_id;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        // Destruction is applied at once (Unity defers it to the end of the frame; callers here only need == null).
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            if (m_destroyed) return;
            m_destroyed = true;
            s_live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_go;
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_dontDestroy = true;
        }

        // Live objects of type T; components and GameObjects on inactive objects only when asked.
        internal static T[] Collect<T>(bool includeInactive, bool firstOnly = false) where T : Object
        {
            var list = new List<T>();
            foreach (var o in s_live)
            {
                if (!(o is T t) || o.m_destroyed) continue;
                if (o is Component c)
                {
                    if (c.m_go == null || (!includeInactive && !c.m_go.activeInHierarchy)) continue;
                }
                else if (o is GameObject g && !includeInactive && !g.activeInHierarchy) continue;
                list.Add(t);
                if (firstOnly) break;
            }
            return list.ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Collect<T>(findObjectsInactive == FindObjectsInactive.Include);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Collect<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var a = Collect<T>(includeInactive, true);
            return a.Length > 0 ? a[0] : null;
        }
    }

    public partial class ScriptableObject : Object
    {
    }

    public static partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Collect<T>(true);
    }
}
