// Part of the plain stand-in for the Unity engine (see Object.cs). Scenes have no content of their own.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        internal static readonly List<string> buildScenes = new List<string>();
        internal static string activeScene = "";

        public static int sceneCountInBuildSettings { get { return buildScenes.Count; } }

        public static Scene GetActiveScene() { return new Scene { name = activeScene }; }

        /// <summary>Destroys the root objects not given to DontDestroyOnLoad and makes the named build
        /// scene the active one.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!buildScenes.Contains(sceneName))
            {
                System.Console.Error.WriteLine("Scene '" + sceneName + "' is not in the build");
                return;
            }
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.keptOnLoad) Object.Destroy(go);
            activeScene = sceneName;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < SceneManager.buildScenes.Count ? "Assets/Scenes/" + SceneManager.buildScenes[buildIndex] + ".unity" : "";
        }
    }
}
