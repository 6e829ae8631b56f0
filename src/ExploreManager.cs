/*
 * Runs the exploration scene as a state machine polled in Update. Start loads the place, types a
 * welcome text and wires the exit, speed and auto-skill controls. Closing the welcome calls Walk,
 * which enters JUDGE_ENCOUNT. From there a random delay leads to an encounter roll, and a hit
 * hands control to BattleCtrl. Once currentPos reaches the place's boss distance, a boss battle is
 * forced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class ExploreManager : MonoBehaviour {
	/// <summary>
	/// Bounds in seconds of the wait before each encounter roll; both are divided by gameSpeed.
	/// </summary>
	const int ENCOUNT_MIN = 2;
	const int ENCOUNT_MAX = 3;
	const int MOVE_SPEED = 3;
	const float DEFAULT_GAMESPEED = 1f;
	const float DOUBLE_GAMESPEED = 2f;

	public static ExploreManager instance = null;

	/// <summary>
	/// JUDGE_ENCOUNT schedules a roll and the two encounter states start a battle. WAIT idles until
	/// a coroutine or Walk changes the state, and STOP keeps distance from growing.
	/// </summary>
	public enum ExploreStates {
		JUDGE_ENCOUNT,
		ENCOUNT,
		BOSS_ENCOUNT,
		WAIT,
		STOP
	};


	//
	// public変数
	//
	[HideInInspector]
	public ExploreStates currentState;
	[HideInInspector]
	public ExploreCtrl exploreCtrl;
	[HideInInspector]
	public BattleCtrl battleCtrl;
	public Toggle gameSpeedToggle, autoSkillToggle;
	public Text currentDistance;
	[HideInInspector]
	public bool bossEncount;
	[HideInInspector]
	public float bossPlace;
	[HideInInspector]
	public float currentPos;
	public float gameSpeed = DEFAULT_GAMESPEED;

	public GameObject welcomeMessage;
	public GameObject encountMessage;
	public GameObject resultEXP;
	public GameObject resultEquip;

	public Text placeName;

	public Button exitButton;

	public List<Button> skillBtns;

	public GameObject welcomeWord;

	public bool isDebugMode;

	/// <summary>
	/// Extra chance added after each missed roll, reset to 0 on a hit.
	/// </summary>
	private double encountSalt = 0;

	void Awake () {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(this.gameObject);
		}
	}
	void Start () {
		// ゲームマネージャ経由以外からの直接開始時
		if (GameManager.instance.CurrentPlaceId == 0) {
			GameManager.instance.CurrentPlaceId = 1;
			isDebugMode = true;
		}

		// STOP holds distance still until Walk runs after the welcome closes.
		currentState = ExploreStates.STOP;
		exploreCtrl = GetComponent<ExploreCtrl>();
		battleCtrl = GetComponent<BattleCtrl>();
		GameManager.instance.helpCtrl.SetHelp(8);
		bossEncount = false;
		bossPlace = GameManager.instance.mapDatabase.FindDestinationByPlaceId(GameManager.instance.CurrentPlaceId);
		placeName.text = GameManager.instance.mapDatabase.FindPlaceName(GameManager.instance.CurrentPlaceId);

		// 最初の会話
		welcomeWord.transform.parent.gameObject.SetActive(true);
		welcomeWord.GetComponentInChildren<Text>().text = string.Empty;
		// Types the place name over 7 s while the panel scales up over 5 s.
		welcomeWord.GetComponentInChildren<Text>().DOText(GameManager.instance.mapDatabase.FindPlaceName(GameManager.instance.CurrentPlaceId), 7f);
		welcomeWord.transform.localScale = Vector3.zero;
		welcomeWord.transform.DOScale(1f, 5f);

		exitButton.onClick.AddListener(() => {
			SoundManager.instance.PlayButtonSE();
			Confirm c = GameManager.instance.Confirmation("帰還しますか？");
			// OK stops walking, then loads the Camp scene.
			c.OK.onClick.AddListener(() => {
				Stop();
				GameManager.instance.GoOtherScene("Camp");
			});
		});

		// Saved settings are restored before any listener is added, so setting isOn plays no
		// sound; the toggle method is called directly instead.
		if (GameManager.instance.gameSpeedDouble) {
			gameSpeedToggle.isOn = true;
			GameSpeedToggle();
		}
		gameSpeedToggle.onValueChanged.AddListener((bool isOn) => {
			SoundManager.instance.PlayButtonSE();
			GameSpeedToggle();
		});
		if (GameManager.instance.autoskill) {
			autoSkillToggle.isOn = true;
			AutoSKillToggle();
		}
		autoSkillToggle.onValueChanged.AddListener((bool isOn) => {
			SoundManager.instance.PlayButtonSE();
			AutoSKillToggle();
		});
	}

	public void CloseFirstInformation() {
		if (isDebugMode) {
			battleCtrl.InitPlayerInfo();
		}

		// Blocks further taps while the fade runs.
		welcomeWord.GetComponentInParent<Button>().interactable = false;

		Sequence sequence = DOTween.Sequence();
		// The fade and the shake run together for 3 s; after that the panel is hidden and Walk
		// starts.
		sequence.Append(welcomeWord.GetComponentInParent<CanvasGroup>().DOFade(0, 3f));
		sequence.Join(welcomeWord.transform.DOShakePosition(3f, 10f));
		sequence.AppendCallback(() => {
			welcomeWord.transform.parent.gameObject.SetActive(false);
		});
		sequence.AppendCallback(Walk);
	}

	public void EncountMessage(List<Character> enemies) {
		// A leading newline, then one enemy name per line.
		encountMessage.GetComponentInChildren<Text>().text = "\n";
		foreach (Character enemy in enemies) {
			encountMessage.GetComponentInChildren<Text>().text += enemy.Name + "\n";
		}

		Sequence s = DOTween.Sequence();
		// Slides in to the origin over 1 s, then waits 2 s and slides out to x 105.
		s.Append(encountMessage.GetComponent<RectTransform>().DOAnchorPos(new Vector2(0, 0), 1f));
		s.Append(encountMessage.GetComponent<RectTransform>().DOAnchorPos(new Vector2(105, 0), 1f).SetDelay(2f));
	}

	void Update () {
		// Distance grows at gameSpeed metres per second while no battle runs and the state is not
		// STOP. At double speed, 3 s adds 6 m.
		if (battleCtrl.currentState == BattleCtrl.BattleStates.END&& currentState != ExploreStates.STOP) {
			currentPos += gameSpeed * Time.deltaTime;
		}

		// Shows whole metres against the boss distance.
		currentDistance.text = string.Format("{0:0}", currentPos) + "/" + bossPlace + "m";

		// bossEncount makes this fire only once; it overrides any state, WAIT included.
		if (currentPos >= bossPlace && !bossEncount) {
			bossEncount = true;
			currentState = ExploreStates.BOSS_ENCOUNT;
		}

		switch (currentState) {
			case ExploreStates.JUDGE_ENCOUNT:
				currentState = ExploreStates.WAIT;
				// Within 2 m of the boss no roll is scheduled, so the state stays WAIT while
				// walking until the boss check fires.
				if (currentPos <= bossPlace - 2) {
					StartCoroutine(WaitEncount());
				}
				break;
			case ExploreStates.ENCOUNT:
				currentState = ExploreStates.WAIT;
				Stop();
				// The state stays WAIT until Walk is called again.
				battleCtrl.Encount(false);
				break;
			case ExploreStates.BOSS_ENCOUNT:
				currentState = ExploreStates.WAIT;
				Stop();
				battleCtrl.Encount(true);
				break;
			case ExploreStates.WAIT:
				break;
		}
	}

	// 数秒待ってから遭遇判定
	IEnumerator WaitEncount() {
		// At speed 2 the delay is drawn between 1 and 1.5 s.
		yield return new WaitForSeconds(Random.Range(ENCOUNT_MIN / gameSpeed, ENCOUNT_MAX / gameSpeed));
		JudgeEncount();
	}

	// 遭遇判定
	// 40%で遭遇、外れるごとに10%ずつ上昇
	void JudgeEncount() {
		// A flagged boss battle cancels the roll and leaves the state in WAIT.
		if (battleCtrl.isBoss) {
			return;
		}
		// The chance climbs 0.4, 0.5, 0.6 and so on with each miss.
		if (ProbabilityCalculator.Judge(0.4 + encountSalt)) {
			encountSalt = 0;
			currentState = ExploreStates.ENCOUNT;
		} else {
			encountSalt += 0.1;
			// The next Update schedules another delayed roll.
			currentState = ExploreStates.JUDGE_ENCOUNT;
		}
	}

	public void Walk() {
		currentState = ExploreStates.JUDGE_ENCOUNT;
		SoundManager.instance.PlayWalk();
		// Truncated to int: 3 at normal speed, 6 at double.
		exploreCtrl.SetMoveSpeed((int)(MOVE_SPEED * gameSpeed));
	}

	public void Stop() {
		SoundManager.instance.StopWalk();
		exploreCtrl.SetMoveSpeed(0);
	}

	public void GameSpeedToggle() {
		if (gameSpeedToggle.isOn) {
			gameSpeed = DOUBLE_GAMESPEED;
			GameManager.instance.gameSpeedDouble = true;
		} else {
			gameSpeed = DEFAULT_GAMESPEED;
			GameManager.instance.gameSpeedDouble = false;
		}
		GameManager.instance.Save(false);

		// waitから進んでいない時は、スピードアップで別の演出が始まってしまうので
		if (currentState == ExploreStates.WAIT && battleCtrl.currentState == BattleCtrl.BattleStates.END) {
			// In other states the next Walk applies the new gameSpeed.
			exploreCtrl.SetMoveSpeed((int)(MOVE_SPEED * gameSpeed));
		}
	}

	public void AutoSKillToggle() {
		if (autoSkillToggle.isOn) {
			battleCtrl.enableAutoSkill = true;
			// Stored on GameManager so Start restores it on the next scene load.
			GameManager.instance.autoskill = true;
		} else {
			battleCtrl.enableAutoSkill = false;
			GameManager.instance.autoskill = false;
		}
		GameManager.instance.Save(false);
	}

	public void SlideinBattleResult(Equip equip = null) {
		// Nothing slides in when no equipment was won.
		if (equip == null) {
			return;
		}
		resultEquip.GetComponentInChildren<Text>().text = "獲得:" + equip.NameWithColor();
		Vector2 v = new Vector2(-5f, -30f);
		Sequence seq = DOTween.Sequence();
		// Timings shrink with gameSpeed: at double speed it slides in over 1 s, holds 1.5 s and
		// slides out over 0.5 s.
		seq.Append(resultEquip.GetComponent<RectTransform>().DOAnchorPos(v, 2f / gameSpeed));
		seq.AppendInterval(3f / gameSpeed);
		seq.Append(resultEquip.GetComponent<RectTransform>().DOAnchorPos(new Vector2(-125, v.y), 1f / gameSpeed));
	}

	public void Pause(bool isPause) {
		if (isPause) {
			GameManager.instance.helpBtn.SetActive(false);
			// timeScale 0 freezes the distance counter and the WaitForSeconds delays, which both
			// run on scaled time.
			Time.timeScale = 0f;
		} else {
			GameManager.instance.helpBtn.SetActive(true);
			Time.timeScale = 1f;
		}
	}
}
