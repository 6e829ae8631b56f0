/*
 * A dialog holding its message text and OK button; Close destroys the whole dialog object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Confirm : MonoBehaviour {
	public Button OK;
	public Text message;

	public void Close () {
		Destroy(this.gameObject);
	}
}
