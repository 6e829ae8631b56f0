/*
 * Each frame, turns to face the target and then drifts along its own right axis at a third of a
 * unit per second, which circles it around the target.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour {
	public Transform target;
	void Update () {
		transform.LookAt(target);
		transform.Translate(Vector3.right / 3 * Time.deltaTime);
	}
}
