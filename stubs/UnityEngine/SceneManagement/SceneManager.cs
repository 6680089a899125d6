// Stand-in for the Unity engine: SceneManager runs the builder that the host registered under a scene's name.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return EngineLoop.LoadSceneAsync(sceneName); }
    }
}
