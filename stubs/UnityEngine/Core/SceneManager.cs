// Stands in for UnityEngine.SceneManagement (SceneManager, Scene). Plain stand-in: a scene is the
// loader the host registered with Engine.RegisterScene; the load happens at the end of the frame.

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene: its name and build index.</summary>
    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex { get; internal set; }
    }

    /// <summary>Loads scenes by name or build index (at the end of the frame).</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine._sceneName, buildIndex = Engine._sceneIndex };
        }

        public static void LoadScene(string sceneName)
        {
            Engine.RequestScene(Engine.SceneIndex(sceneName), null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestScene(sceneBuildIndex, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.RequestScene(Engine.SceneIndex(sceneName), op);
            return op;
        }
    }
}
