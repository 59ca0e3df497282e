// Stand-in for Unity's SceneManagement; plain: one loaded scene, the launcher's level, beside DontDestroyOnLoad.
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal string m_name;

        public string name => m_name ?? "";
    }

    public static partial class SceneManager
    {
        static readonly Scene s_level = new Scene { m_name = "Level" };
        internal static readonly Scene s_dontDestroy = new Scene { m_name = "DontDestroyOnLoad" };

        public static int sceneCount => 1;
        public static Scene GetSceneAt(int index) => s_level;
        public static Scene GetActiveScene() => s_level;
    }
}
