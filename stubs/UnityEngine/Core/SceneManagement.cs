// Stand-in for Unity's SceneManagement; a plain list of named scenes (nothing creates one yet, so it stays empty).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal string m_name;

        public string name => m_name ?? "";
    }

    public static partial class SceneManager
    {
        static readonly List<Scene> s_scenes = new List<Scene>();
        internal static readonly Scene s_dontDestroy = new Scene { m_name = "DontDestroyOnLoad" };

        public static int sceneCount => s_scenes.Count;
        public static Scene GetSceneAt(int index) => s_scenes[index];
        public static Scene GetActiveScene() => default;
    }
}
