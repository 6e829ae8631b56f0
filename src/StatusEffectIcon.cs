/*
 * Holds an icon's Image and sets its sprite on Initialize. ExploreScene builds the prefab with the
 * Image on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectIcon : MonoBehaviour {
	public Image image;

	public void Initialize (Sprite sprite) {
		image.sprite = sprite;
	}
}
