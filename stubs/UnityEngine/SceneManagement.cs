// Stand-in for UnityEngine.SceneManagement: LoadScene hands the load to the engine stand-in, which
// destroys the current scene's objects and runs the builder the host registered under that name, at the
// start of the next frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }
    }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene("");

        public static Scene GetActiveScene() => activeScene;

        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
    }
}
