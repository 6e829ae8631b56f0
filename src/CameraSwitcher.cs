/*
 * Keeps one scene-wide instance and, on Start, picks one of the first two listed cameras at even
 * odds. It deactivates every listed camera, reactivates the chosen one and records it in
 * currentCamera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraSwitcher : MonoBehaviour {
	//
	// static変数
	//
	public static CameraSwitcher instance = null;

	//
	// public変数
	//
	public List<Camera> cameras;

	[HideInInspector]
	public Camera currentCamera;


	void Awake () {
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			// A duplicate destroys its whole GameObject, not only this component.
			Destroy(this.gameObject);
		}
	}
	void Start () {
		int index;
		if (ProbabilityCalculator.Judge(0.5)) {
			index = 0;
		} else {
			index = 1;
		}

		DisableCamera();
		// cameras needs at least two entries, because index 1 is picked half the time.
		cameras[index].gameObject.SetActive(true);
		currentCamera = cameras[index];
	}

	void DisableCamera() {
		foreach (Camera c in cameras) {
			c.gameObject.SetActive(false);
		}
	}
}
