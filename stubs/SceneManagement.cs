// Stand-in for the engine's scene manager (UnityEngine.SceneManagement): a load takes effect at the
// end of the frame, removes the scene's objects and raises sceneLoaded, on which the host builds
// the new scene.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;
        static int? pending;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;

        internal static void FinishLoad()
        {
            if (pending == null) return;
            active = new Scene { buildIndex = pending.Value };
            pending = null;
            Host.UnloadScene();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            active = default;
            pending = null;
            sceneLoaded = null;
        }
    }
}
