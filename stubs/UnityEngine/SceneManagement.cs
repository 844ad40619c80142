// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are builders registered by the host through EngineLoop.RegisterScene.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_BuildIndex;
        readonly string m_Name;
        internal Scene(int buildIndex, string name) { m_BuildIndex = buildIndex; m_Name = name ?? ""; }
        public int buildIndex => m_BuildIndex;
        public string name => m_Name ?? "";
        public bool Equals(Scene o) => m_BuildIndex == o.m_BuildIndex && name == o.name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_BuildIndex;
        public static bool operator ==(Scene a, Scene b) => a.Equals(b);
        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseSceneLoaded(Scene s)
        {
            try { sceneLoaded?.Invoke(s, LoadSceneMode.Single); } catch (Exception ex) { Debug.LogException(ex); }
        }
        public static Scene GetActiveScene() => EngineLoop.s_ActiveScene;
        public static void LoadScene(int sceneBuildIndex) => EngineLoop.RequestSceneLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName) => EngineLoop.RequestSceneLoad(sceneName);
        /// <summary>
        /// The mode is dropped, and sceneLoaded always reports Single; Unity keeps the open scenes
        /// on an Additive load and passes the actual mode to sceneLoaded.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => EngineLoop.RequestSceneLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineLoop.RequestSceneLoad(sceneName);
    }
}
