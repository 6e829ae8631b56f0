/*
 * Plays sound effects from Resources/SE through one AudioSource and the looping walk sound through
 * another. The first instance becomes the static instance, and later ones destroy their whole
 * object.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour {
	public static SoundManager instance = null;

	public AudioSource se;
	public AudioSource walk;

	void Awake () {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(this.gameObject);
		}
	}

	public void PlaySE (string name, float delay) {
		// Because all effects share the one source, a new effect replaces one that is still
		// playing.
		se.clip = Resources.Load<AudioClip>("SE/" + name);
		se.PlayDelayed(delay);
	}

	public void PlayButtonSE () { PlaySE("button", 0f); }
	public void PlaySkillSE () { PlaySE("skill", 0f); }
	public void PlayCliticalAttackSE () { PlaySE("critical", 0f); }
	public void PlayAttackSE () { PlaySE("attack", 0f); }
	public void PlayEvadeSE () { PlaySE("evade", 0f); }
	public void PlayGuardSE () { PlaySE("guard", 0f); }

	// 歩行音はループ
	public void PlayWalk () {
		// Reloads the clip on each call and loops it until StopWalk.
		walk.clip = Resources.Load<AudioClip>("SE/walk");
		walk.loop = true;
		walk.Play();
	}

	public void StopWalk () {
		walk.Stop();
	}
}
