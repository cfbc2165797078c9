// Stand-in for UnityEngine.SceneManagement: LoadScene hands the load to the engine stand-in, which
// destroys the current scene's objects (not those kept with DontDestroyOnLoad) and runs the builder the
// host registered under that name, at the start of the next frame.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static Scene activeScene = new Scene("", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => activeScene;

        public static int sceneCountInBuildSettings => Engine.SceneNames.Count();

        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestScene(sceneName);

        public static void LoadScene(int sceneBuildIndex)
        {
            string name = Engine.SceneNames.ElementAtOrDefault(sceneBuildIndex);
            if (name == null) Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded.");
            else Engine.RequestScene(name);
        }

        internal static int IndexOf(string name) => Engine.SceneNames.ToList().IndexOf(name);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
