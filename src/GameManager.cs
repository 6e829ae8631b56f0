/*
 * Keeps one manager across scenes. The first instance to wake becomes the static instance,
 * survives scene loads and loads the map and skill tables, then the save file or, when there is
 * none, the NewGame asset. Save writes money, cleared places, inventory, party records and both
 * settings back as JSON. GoOtherScene saves silently before the fade. The manager also spawns
 * confirmation dialogs and shows a notification that fades out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Shared across scenes: the databases, the party, the inventory and what the save holds.
/// </summary>
public class GameManager : MonoBehaviour {
	const string SAVE_FILE = "save.json";

	public static GameManager instance = null;

	//
	// public変数
	//
	public GameObject confirmPrefab;
	public Text nortificationText;
	public HelpCtrl helpCtrl;
	public GameObject helpBtn;
	[HideInInspector]
	public PlayerManager playerManager;
	[HideInInspector]
	public MapDatabase mapDatabase;
	[HideInInspector]
	public ActiveSkillDatabase activeSkillDatabase;
	[HideInInspector]
	public InventoryManager inventoryManager;
	[HideInInspector]
	public int Money;
	[HideInInspector]
	public List<int> clearedPlaceId;
	[HideInInspector]
	public bool gameSpeedDouble, autoskill;

	/// <summary>
	/// Handed on by the camp; 0 when the scene was started directly.
	/// </summary>
	public int CurrentPlaceId { get; set; }

	/// <summary>
	/// A later copy destroys its whole object, so the first instance's loaded state is the one that
	/// stays.
	/// </summary>
	void Awake () {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this.gameObject);
			Load();
		} else if (instance != this) {
			Destroy(this.gameObject);
		}
	}

	// セーブが無ければ初期データから
	void Load () {
		mapDatabase = JsonUtility.FromJson<MapDatabase>(Resources.Load<TextAsset>("Map").text);
		activeSkillDatabase = JsonUtility.FromJson<ActiveSkillDatabase>(Resources.Load<TextAsset>("ActiveSkill").text);
		string path = Path.Combine(Application.persistentDataPath, SAVE_FILE);
		// A save under persistentDataPath takes precedence over NewGame; both are parsed as
		// SaveData.
		SaveData data = JsonUtility.FromJson<SaveData>(File.Exists(path) ? File.ReadAllText(path) : Resources.Load<TextAsset>("NewGame").text);
		Money = data.money;
		clearedPlaceId = data.clearedPlaceId;
		gameSpeedDouble = data.gameSpeedDouble;
		autoskill = data.autoskill;
		inventoryManager = new InventoryManager(data.equips);
		// The Player constructor reads GameManager.instance.activeSkillDatabase, so this line must
		// come after instance is set and the skill table is loaded.
		playerManager = new PlayerManager(data.players);
	}

	public void Save (bool notify) {
		SaveData data = new SaveData {
			money = Money,
			clearedPlaceId = clearedPlaceId,
			equips = inventoryManager.equips,
			players = playerManager.players.Select(p => p.param).ToList(),
			gameSpeedDouble = gameSpeedDouble,
			autoskill = autoskill
		};
		// Creates the folder if it is missing, before writing.
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SAVE_FILE), JsonUtility.ToJson(data));
		if (notify) {
			Nortification("セーブしました");
		}
	}

	/// <summary>
	/// OK and cancel close the dialog; callers add their own OK listener.
	/// </summary>
	public Confirm Confirmation (string message) {
		// Each call makes a new dialog from confirmPrefab.
		Confirm confirm = Instantiate(confirmPrefab).GetComponent<Confirm>();
		confirm.message.text = message;
		return confirm;
	}

	public void Nortification (string message) {
		nortificationText.text = message;
		CanvasGroup group = nortificationText.GetComponent<CanvasGroup>();
		group.alpha = 1f;
		// The notification shows fully at once, waits 2 seconds, then fades to transparent over 1
		// second.
		group.DOFade(0f, 1f).SetDelay(2f);
	}

	public void GoOtherScene (string scene) {
		// Saves first, with no notification.
		Save(false);
		SingletonMonoBehaviour<FadeCamera>.Instance.LoadLevel(scene, 1f);
	}

	public void ShowInterstitial () {
		AdService.ShowInterstitial();
	}

	[System.Serializable]
	public class SaveData {
		public int money;
		public List<int> clearedPlaceId = new List<int>();
		public List<Equip> equips = new List<Equip>();
		public List<Player.Param> players;
		public bool gameSpeedDouble, autoskill;
	}
}
