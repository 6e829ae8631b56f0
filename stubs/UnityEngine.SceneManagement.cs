// Stand-in for Unity's scene loading (UnityEngine.SceneManagement): loading a scene ends the current
// one; objects kept by DontDestroyOnLoad stay. No scene but the one the host builds exists here.
namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
	}
}
