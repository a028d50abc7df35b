// Stand-in for the Unity engine: SceneManager (a scene is a builder registered under its name; loads happen at the end of the frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string name { get; internal set; }
    }

    public partial class SceneManager
    {
        private static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
        private static string s_pending;
        private static Scene s_active = new Scene { name = "" };

        public static void RegisterScene(string name, Action build)
        {
            s_scenes.RemoveAll(s => s.name == name);
            s_scenes.Add((name, build));
        }

        public static Scene GetActiveScene() => s_active;

        public static void LoadScene(string sceneName)
        {
            if (s_scenes.All(s => s.name != sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            s_pending = sceneName;
        }

        internal static void LoadPendingScene()
        {
            if (s_pending == null)
            {
                return;
            }
            string name = s_pending;
            s_pending = null;
            foreach (GameObject go in EngineLoop.SceneObjects().Where(g => g.transform.parent == null && !g._dontDestroyOnLoad))
            {
                EngineLoop.DestroyNow(go);
            }
            s_active = new Scene { name = name };
            // Unlike Unity, which loads a scene's saved contents, the stub runs the builder
            // registered under the name, the last one given for it.
            s_scenes.Find(s => s.name == name).build();
        }

        internal static void ClearPending()
        {
            s_pending = null;
            s_active = new Scene { name = "" };
        }
    }
}
