// Stand-in for Unity's SceneManagement; a plain list of named scenes (the game stand-in creates its level scene).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal int m_handle;
        internal string m_name;

        public string name => m_name ?? "";
        public int handle => m_handle;
        public bool IsValid() => m_handle != 0;
    }

    public static partial class SceneManager
    {
        static readonly List<Scene> s_scenes = new List<Scene>();
        static Scene s_active;
        internal static readonly Scene s_dontDestroy = new Scene { m_handle = -1, m_name = "DontDestroyOnLoad" };

        public static int sceneCount => s_scenes.Count;
        public static Scene GetSceneAt(int index) => s_scenes[index];
        public static Scene GetActiveScene() => s_active;

        // New objects go into the active scene; the first scene created becomes active.
        public static Scene CreateScene(string sceneName)
        {
            var s = new Scene { m_handle = s_scenes.Count + 1, m_name = sceneName };
            s_scenes.Add(s);
            if (!s_active.IsValid()) s_active = s;
            return s;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) return false;
            s_active = scene;
            return true;
        }
    }
}
