// Stand-in for the Unity engine: UnityEngine.SceneManagement (scenes are builders registered with Engine.RegisterScene).
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_handle;
        internal string m_name;
        internal int m_buildIndex;

        public string name
        {
            get { return m_name; }
        }

        public int buildIndex
        {
            get { return m_buildIndex; }
        }

        public bool IsValid()
        {
            return m_handle != 0;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.m_handle == m_handle;
        }

        public override int GetHashCode()
        {
            return m_handle;
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_handle == b.m_handle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_handle != b.m_handle;
        }
    }

    public static class SceneManager
    {
        public static event System.Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            System.Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(scene, mode);
            }
        }

        internal static void ClearHandlers()
        {
            sceneLoaded = null;
        }

        public static Scene GetActiveScene()
        {
            return Engine.ActiveScene;
        }

        public static void LoadScene(string sceneName)
        {
            Engine.RequestLoad(sceneName, -1, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Engine.RequestLoad(sceneName, -1, mode);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.RequestLoad(null, sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Engine.RequestLoad(null, sceneBuildIndex, mode);
        }
    }
}
