/*
 * Drives forward movement and the treasure chest sequence. CreateTreasureBox stops movement,
 * spawns a chest below and ahead of the mover, and raises it over 3 s. ToggleTreasureBox then
 * plays a sound and fires the Open animation. DeleteTreasureBox sinks and destroys the chest and
 * restores walking speed, and SetMoveSpeed sets the mover's forward speed.
 */
using UnityEngine;
using DG.Tweening;
using UnityStandardAssets.Utility;

public class ExploreCtrl : MonoBehaviour {
	const int MOVE_SPEED = 3;
	const float DISTANCE_TREASUREBOX = 3;
	const float TreasureMoveY = 5f;
	const float TreasureEndY = -1.7f;

	//
	// public変数
	//
	public AutoMoveAndRotate autoMove;
	public GameObject treasureBoxPrefab;
	public GameObject treasureBoxRarePrefab;
	public GameObject treasureBoxUltraRarePrefab;
	[HideInInspector]
	public GameObject treasureBox;


	public void CreateTreasureBox(int treasureType = 0) {
		GameObject prefab = treasureBoxPrefab;
		// Type 1 picks the rare chest and 2 the ultra rare one; any other value keeps the normal
		// chest.
		if (treasureType == 1) {
			prefab = treasureBoxRarePrefab;
		} else if (treasureType == 2) {
			prefab = treasureBoxUltraRarePrefab;
		}

		SetMoveSpeed(0);

		treasureBox = Instantiate(prefab);
		float playerY = autoMove.gameObject.transform.localPosition.y;
		Vector3 newPos = autoMove.gameObject.transform.forward;
		newPos *= 10f;
		newPos += autoMove.gameObject.transform.position;
		// The y offset is the tween's end height minus TreasureMoveY, so the chest starts below
		// and rises. With playerY 0 the offset is -6.7 and the tween ends at -1.7.
		newPos += new Vector3(-0.8f, playerY + TreasureEndY - TreasureMoveY, DISTANCE_TREASUREBOX);
		treasureBox.transform.localPosition = newPos;

		treasureBox.transform
			.DOLocalMoveY(playerY + TreasureEndY, 3f)
			.OnComplete(ToggleTreasureBox);
	}

	public void DeleteTreasureBox() {
		treasureBox.transform
			.DOLocalMoveY(TreasureEndY - TreasureMoveY, 1.5f)
			.OnComplete(() => Destroy(treasureBox));
		// Walking resumes at once, without waiting for the sink tween to finish.
		SetMoveSpeed(MOVE_SPEED);
	}

	public void ToggleTreasureBox() {
		SoundManager.instance.PlaySE("microwave", 0f);
		treasureBox.GetComponent<Animator>().SetTrigger("Open");
	}

	public void SetMoveSpeed(int speed = 0) {
		// Writes a fresh value whose only motion is forward z at the given speed.
		AutoMoveAndRotate.Vector3andSpace moveSpeed = new AutoMoveAndRotate.Vector3andSpace();
		moveSpeed.value = new Vector3(0, 0, speed);
		autoMove.moveUnitsPerSecond = moveSpeed;
	}
}
