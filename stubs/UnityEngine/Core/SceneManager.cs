// Stand-in for UnityEngine.SceneManagement: the host registers a loader per scene; LoadScene clears the scene and runs it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }

        public int buildIndex { get; }

        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        private static readonly List<(string name, Action loader)> scenes = new List<(string, Action)>();
        private static Scene active = new Scene("Main", 0);

        static SceneManager()
        {
            EngineLoop.Resetting += () =>
            {
                scenes.Clear();
                active = new Scene("Main", 0);
            };
        }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Host side: registers a scene by name; its build index is its place in the list.
        public static void AddScene(string name, Action loader)
        {
            scenes.Add((name, loader));
            if (scenes.Count == 1)
            {
                active = new Scene(name, 0);
            }
        }

        public static Scene GetActiveScene() => active;

        public static void LoadScene(int sceneBuildIndex) => Load(sceneBuildIndex < scenes.Count ? scenes[sceneBuildIndex].name : "Scene " + sceneBuildIndex, sceneBuildIndex);

        public static void LoadScene(string sceneName) => Load(sceneName, scenes.FindIndex(s => s.name == sceneName));

        // Replaces the scene at the end of the frame, keeping only what was marked DontDestroyOnLoad.
        private static void Load(string name, int index)
        {
            EngineLoop.pendingSceneLoad = () =>
            {
                foreach (GameObject go in EngineLoop.SceneObjects().Where(g => g.transform.parent == null && !g.keepOnLoad))
                {
                    EngineLoop.DestroyNow(go);
                }

                active = new Scene(name, index);
                EngineLoop.levelLoadTime = Time.time;
                if (index >= 0 && index < scenes.Count)
                {
                    scenes[index].loader?.Invoke();
                }

                sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            };
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }
}
