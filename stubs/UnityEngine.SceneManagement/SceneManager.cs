// Stand-in for Unity's SceneManager: loading a scene by index runs the builder the host
// registered for it at the end of the frame, then raises sceneLoaded.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined here; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int _index)
        {
            Engine.RequestScene(_index);
        }

        public static AsyncOperation LoadSceneAsync(int _index)
        {
            return Engine.RequestScene(_index);
        }

        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.ActiveSceneIndex, name = Engine.SceneName(Engine.ActiveSceneIndex) };
        }

        internal static void RaiseSceneLoaded(int _index)
        {
            if (sceneLoaded != null)
            {
                sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
            }
        }

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
        }
    }
}
