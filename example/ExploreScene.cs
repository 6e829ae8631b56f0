/*
 * Builds the Explore scene in code: Load passes Build to EngineLoop.Load, and Build creates every
 * object and prefab the scene's components expect, sets their fields and adds their click
 * listeners. Small helpers compose one another: Node makes a UI object, Add and Btn put a
 * component on a new child, Panel adds a Text child, Popup adds an OK button and starts hidden,
 * and Persona assembles a character slot. Build works through the game-manager and fade prefabs,
 * the ExploreManager object and its controllers, the party and cameras, and then the canvas UI.
 * Within Build, some steps must come before others, because later helpers write into lists that
 * earlier lines create.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

/// <summary>
/// The host's part: builds the Explore scene and the prefabs that its fields name as Unity would
/// load them, sets what the inspector sets and wires the clicks that the scene wires.
/// </summary>
public static class ExploreScene {
	public static void Load () {
		EngineLoop.Load("Explore", Build);
	}

	/// <summary>
	/// Every object gets a RectTransform. With a parent, SetParent(..., false) keeps the new
	/// object's local values; with a null parent the object stays a root, which is how the prefab
	/// roots are made.
	/// </summary>
	static GameObject Node (string name, GameObject parent = null) {
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		if (parent != null) {
			go.transform.SetParent(parent.transform, false);
		}
		return go;
	}

	static T Add<T> (string name, GameObject parent) where T : Component, new() {
		return Node(name, parent).AddComponent<T>();
	}

	static Button Btn (string name, GameObject parent) {
		Button b = Add<Button>(name, parent);
		b.gameObject.AddComponent<CanvasGroup>();
		return b;
	}

	// 文字を子に持つパネル
	static GameObject Panel (string name, GameObject parent) {
		GameObject panel = Node(name, parent);
		Add<Text>("Text", panel);
		return panel;
	}

	/// <summary>
	/// The "Text" child is added before the OK button, so GetComponentInChildren&lt;Text&gt; (used
	/// below for bossResultTxt and messageTxt) and GetComponentInChildren&lt;Button&gt; each get
	/// the one child of that kind.
	/// </summary>
	static GameObject Popup (string name, GameObject parent) {
		GameObject popup = Panel(name, parent);
		popup.AddComponent<CanvasGroup>();
		Btn("OK", popup);
		popup.SetActive(false);
		return popup;
	}

	/// <summary>
	/// A null manager marks an enemy slot, which gets no skill button and no SkillEffect. A player
	/// slot adds its button to manager.skillBtns, so that list must exist before this is called.
	/// </summary>
	static GameObject Persona (string name, GameObject parent, ExploreManager manager) {
		CharacterPersona persona = Add<CharacterPersona>(name, parent);
		persona.gameObject.AddComponent<Animator>();
		persona.image = persona.gameObject.AddComponent<Image>();
		persona.healthbar = Node("Healthbar", persona.gameObject);
		persona.statusEffectsPanel = Node("StatusEffects", persona.gameObject);
		if (manager != null) {
			persona.skillBtn = Btn("Skill", persona.gameObject);
			persona.skillBtn.onClick.AddListener(persona.TapSkillBtn);
			manager.skillBtns.Add(persona.skillBtn);
			Add<ParticleSystem>("SkillEffect", persona.gameObject);
		}
		return persona.gameObject;
	}

	static GameObject AnimatedPrefab (string name) {
		GameObject prefab = Node(name);
		prefab.AddComponent<Animator>();
		return EngineLoop.Prefab(prefab);
	}

	/// <summary>
	/// GameManager and SoundManager share one root. The first AudioSource added becomes the sound
	/// effect source, the second the walk source. The notification text starts fully transparent,
	/// and the help panel starts hidden.
	/// </summary>
	static GameObject GameManagerPrefab () {
		GameObject root = Node("GameManager");
		GameManager gm = root.AddComponent<GameManager>();
		SoundManager sound = root.AddComponent<SoundManager>();
		sound.se = root.AddComponent<AudioSource>();
		sound.walk = root.AddComponent<AudioSource>();
		gm.nortificationText = Add<Text>("Nortification", root);
		gm.nortificationText.gameObject.AddComponent<CanvasGroup>().alpha = 0f;

		HelpCtrl help = gm.helpCtrl = root.AddComponent<HelpCtrl>();
		help.helpPanel = Node("HelpPanel", root);
		help.helpImage = help.helpPanel.AddComponent<Image>();
		Btn("Close", help.helpPanel).onClick.AddListener(help.Close);
		help.helpPanel.SetActive(false);
		Button helpBtn = Btn("Help", root);
		helpBtn.onClick.AddListener(help.Open);
		gm.helpBtn = helpBtn.gameObject;

		// The dialog is a root of its own, apart from the GameManager root, and becomes
		// confirmPrefab. OK and Cancel both call Close.
		Confirm confirm = Node("Confirm").AddComponent<Confirm>();
		confirm.message = Add<Text>("Message", confirm.gameObject);
		confirm.OK = Btn("OK", confirm.gameObject);
		confirm.OK.onClick.AddListener(confirm.Close);
		Btn("Cancel", confirm.gameObject).onClick.AddListener(confirm.Close);
		gm.confirmPrefab = EngineLoop.Prefab(confirm.gameObject);
		return EngineLoop.Prefab(root);
	}

	static void Build () {
		Bootstrap bootstrap = Node("Bootstrap").AddComponent<Bootstrap>();
		bootstrap.gameManagerPrefab = GameManagerPrefab();
		GameObject fade = Node("FadeCamera");
		fade.AddComponent<FadeCamera>();
		// The fade starts at alpha 0, so FadeCamera.LoadLevel fades up from clear to 1.
		fade.AddComponent<CanvasGroup>().alpha = 0f;
		bootstrap.fadeCameraPrefab = EngineLoop.Prefab(fade);

		GameObject explore = Node("ExploreManager");
		ExploreManager manager = explore.AddComponent<ExploreManager>();
		ExploreCtrl exploreCtrl = explore.AddComponent<ExploreCtrl>();
		BattleCtrl battle = explore.AddComponent<BattleCtrl>();
		BattleLogManager log = explore.AddComponent<BattleLogManager>();
		explore.AddComponent<Target>();

		GameObject party = Node("Party");
		exploreCtrl.autoMove = party.AddComponent<AutoMoveAndRotate>();
		exploreCtrl.treasureBoxPrefab = AnimatedPrefab("TreasureBox");
		exploreCtrl.treasureBoxRarePrefab = AnimatedPrefab("TreasureBoxRare");
		exploreCtrl.treasureBoxUltraRarePrefab = AnimatedPrefab("TreasureBoxUltraRare");

		CameraSwitcher switcher = Node("Cameras").AddComponent<CameraSwitcher>();
		Camera orbit = Add<Camera>("OrbitCamera", switcher.gameObject);
		orbit.gameObject.AddComponent<CameraOrbit>().target = party.transform;
		// Index 0 is the orbit camera, which follows the party; index 1 is the fixed camera.
		switcher.cameras = new List<Camera> { orbit, Add<Camera>("FixedCamera", switcher.gameObject) };

		GameObject canvas = Node("Canvas");
		canvas.AddComponent<BattleUICtrl>();
		manager.gameSpeedToggle = Add<Toggle>("GameSpeed", canvas);
		manager.autoSkillToggle = Add<Toggle>("AutoSkill", canvas);
		manager.currentDistance = Add<Text>("Distance", canvas);
		manager.placeName = Add<Text>("PlaceName", canvas);
		manager.exitButton = Btn("Exit", canvas);
		log.log = Add<Text>("BattleLog", canvas);
		manager.welcomeMessage = Btn("Welcome", canvas).gameObject;
		manager.welcomeWord = Panel("WelcomeWord", manager.welcomeMessage);
		// Program clicks this welcome button to begin exploring.
		manager.welcomeMessage.GetComponent<Button>().onClick.AddListener(manager.CloseFirstInformation);
		manager.encountMessage = Panel("EncountMessage", canvas);
		manager.resultEXP = Panel("ResultEXP", canvas);
		manager.resultEquip = Panel("ResultEquip", canvas);
		Btn("Pause", canvas).onClick.AddListener(() => manager.Pause(true));
		Btn("Resume", canvas).onClick.AddListener(() => manager.Pause(false));

		// This list has to exist before the loop below, because Persona adds each player's skill
		// button to it.
		manager.skillBtns = new List<Button>();
		battle.playerGOs = new List<GameObject>();
		battle.enemyGOs = new List<GameObject>();
		// This makes three slots per side. ConnectPlayerAndGO indexes playerGOs by Position, so
		// party positions must lie in 0..2.
		for (int i = 0; i < 3; i++) {
			battle.playerGOs.Add(Persona("Player" + i, canvas, manager));
			battle.enemyGOs.Add(Persona("Enemy" + i, canvas, null));
		}
		battle.popupBossResult = Popup("BossResult", canvas);
		battle.bossResultTxt = battle.popupBossResult.GetComponentInChildren<Text>();
		battle.popupLose = Popup("Lose", canvas);
		battle.popupMessage = Popup("Message", canvas);
		battle.messageTxt = battle.popupMessage.GetComponentInChildren<Text>();
		battle.popupReviewMessage = Popup("ReviewMessage", canvas);

		GameObject icon = Node("StatusEffectIcon");
		icon.AddComponent<StatusEffectIcon>().image = icon.AddComponent<Image>();
		battle.statusEffectPrefab = EngineLoop.Prefab(icon);
		battle.attackedEffectPrefabs = new List<GameObject> { AnimatedPrefab("Slash"), AnimatedPrefab("Impact") };
		// With a null parent, Add makes a root object, which is then turned into a prefab.
		battle.popupDamagePrefab = EngineLoop.Prefab(Add<Text>("Damage", null).gameObject);
		battle.popupCritDamagePrefab = EngineLoop.Prefab(Add<Text>("CritDamage", null).gameObject);
		battle.skillPrefab = EngineLoop.Prefab(Panel("SkillPopup", null));
	}
}
