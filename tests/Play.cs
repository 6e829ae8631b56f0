using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the Explore scene through the start's own scene building, with a seeded Random and the
/// save in a folder of the test's own, and drives it with frames and clicks.
/// </summary>
public abstract class Play : IDisposable {
	protected const float FRAME = 0.05f;
	protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
	protected ExploreManager manager;
	protected BattleCtrl battle;

	/// <summary>
	/// A new start of the program; the save stays.
	/// </summary>
	protected void Start (int place = 0, int seed = 1) {
		EngineLoop.Quit();
		Application.persistentDataPath = saveFolder;
		UnityEngine.Random.InitState(seed);
		ExploreScene.Load();
		if (place != 0) {
			GameManager.instance.CurrentPlaceId = place;
		}
		EngineLoop.Frame(FRAME);
		manager = ExploreManager.instance;
		battle = manager.battleCtrl;
	}

	protected static void Click (GameObject go) {
		go.GetComponentInChildren<Button>().onClick.Invoke();
	}

	protected static void Click (string name) {
		Click(EngineLoop.objects.First(g => g.name == name));
	}

	protected static bool RunUntil (Func<bool> done, float seconds = 400f) {
		for (float t = 0; t < seconds && !done(); t += FRAME) {
			EngineLoop.Frame(FRAME);
		}
		return done();
	}

	protected static List<Player> Party { get { return GameManager.instance.playerManager.Party(); } }

	protected string Log { get { return battle.GetComponent<BattleLogManager>().log.text; } }

	protected bool InBattle () {
		return battle.currentState != BattleCtrl.BattleStates.END;
	}

	/// <summary>
	/// The characters on the enemy side that are shown.
	/// </summary>
	protected List<Character> Foes () {
		return battle.enemyGOs.Where(g => g.activeSelf).Select(g => g.GetComponent<CharacterPersona>().character).ToList();
	}

	/// <summary>
	/// Walks straight to the boss; the boss appears and the battle waits before its first turn.
	/// </summary>
	protected Character MeetBoss (int place = 0) {
		Start(place);
		manager.currentPos = manager.bossPlace;
		Assert.True(RunUntil(InBattle));
		return Foes().Single();
	}

	public void Dispose () {
		EngineLoop.Quit();
		if (Directory.Exists(saveFolder)) {
			Directory.Delete(saveFolder, true);
		}
	}
}
