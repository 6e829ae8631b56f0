using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

/// <summary>
/// Fades to black, loads the next scene and fades back in; kept across scenes.
/// </summary>
public class FadeCamera : SingletonMonoBehaviour<FadeCamera> {
	void Awake () {
		DontDestroyOnLoad(this.gameObject);
	}

	public void LoadLevel (string scene, float interval) {
		CanvasGroup fade = GetComponent<CanvasGroup>();
		fade.DOFade(1f, interval).OnComplete(() => {
			SceneManager.LoadScene(scene);
			fade.DOFade(0f, interval);
		});
	}
}
