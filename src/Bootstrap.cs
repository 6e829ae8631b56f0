/*
 * On Awake, spawns the game manager and fade camera prefabs only when their singleton instances
 * are still null, so a scene holding this does not create duplicates.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour {
	public GameObject gameManagerPrefab;
	public GameObject fadeCameraPrefab;
	void Awake () {
		if (GameManager.instance == null) {
			Instantiate(gameManagerPrefab);
		}
		if (SingletonMonoBehaviour<FadeCamera>.Instance == null) {
			Instantiate(fadeCameraPrefab);
		}
	}
}
