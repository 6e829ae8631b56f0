using UnityEngine;
using UnityEngine.UI;

public class HelpCtrl : MonoBehaviour {
	public GameObject helpPanel;
	public Image helpImage;

	int page;

	/// <summary>
	/// Chooses the page that the help button opens.
	/// </summary>
	public void SetHelp (int page) {
		this.page = page;
	}

	public void Open () {
		helpImage.sprite = Resources.Load<Sprite>("Help/" + page);
		helpPanel.SetActive(true);
	}

	public void Close () {
		helpPanel.SetActive(false);
	}
}
