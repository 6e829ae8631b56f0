/*
 * UI view of one Character: it shows the sprite, scales a health bar horizontally by the HP ratio,
 * and routes skill button taps to the explore scene's battle controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterPersona : MonoBehaviour {
	public Image image;
	public GameObject healthbar;
	public Character character;
	public GameObject statusEffectsPanel;
	public Button skillBtn;

	public void Initialize(Character c) {
		this.character = c;
		image.sprite = character.GetSprite;
		// Starts the bar full until real HP values are pushed in.
		SetHealthbarLength(1, 1);
	}

	public void SetHealthbarLength(int currentHealth, int maxHealth) {
		// Float division, so 30 of 120 HP gives 0.25. A maxHealth of 0 with positive HP gives
		// infinity, which is clamped to 1.
		float slength = (float)currentHealth / (float)maxHealth;
		if (slength > 1f) {
			slength = 1f;
		} else  if (slength < 0f) {
			slength = 0f;
		}
		healthbar.transform.localScale = new Vector3(slength, 1f, 1f);
	}

	public void Deactive() {
		gameObject.SetActive(false);
	}

	public void TapSkillBtn() {
		ExploreManager.instance.battleCtrl.ActivateSkill(this.character);
	}
}
