/*
 * Plays the Explore scene through Play's frames and clicks and checks whole features end to end:
 * shared managers made once, the walk with its encounters and boss, battle rewards and defeat,
 * skill firing by toggle or by button, treasure, boss clears, saved toggles, exit, pause, the
 * active camera and the capped battle log. Each test begins with Start, which clears the engine,
 * seeds Random with 1 and builds the scene, so a given test sees the same walk and fights on every
 * run. Waits go through RunUntil, so a test fails when the awaited state never arrives within its
 * time limit.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// One short test a job, played as a player plays it.
/// </summary>
public class JobTests : Play {
	[Fact]
	public void BootstrapMakesTheSharedManagersOnce () {
		Start();
		GameManager first = GameManager.instance;
		// Loading the scene again removes every root object not kept by DontDestroyOnLoad, and the
		// scene is then built anew; the kept GameManager must stay the same instance, and no
		// second GameManager or FadeCamera may appear.
		SceneManager.LoadScene("Explore");
		ExploreScene.Load();

		Assert.Same(first, GameManager.instance);
		Assert.Single(EngineLoop.objects, g => g.GetComponent<GameManager>() != null);
		Assert.Single(EngineLoop.objects, g => g.GetComponent<FadeCamera>() != null);
	}

	[Fact]
	public void TheWalkMeetsEnemiesAndThenTheBoss () {
		Start();
		Assert.Equal("キャンプ周辺", manager.placeName.text);
		// The walk does not move before this click on the welcome message's button.
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(() => manager.currentPos > 1));
		// The distance label is expected to read 1/30m once the position first passes 1.
		Assert.Equal("1/30m", manager.currentDistance.text);

		Assert.True(RunUntil(InBattle));
		Assert.False(battle.isBoss);
		// On this seed the first battle is an ordinary one, and the encounter message names every
		// shown foe.
		Assert.All(Foes(), e => Assert.Contains(e.Name, manager.encountMessage.GetComponentInChildren<UnityEngine.UI.Text>().text));

		// Battles are left to play out on their own until the boss place is reached; RunUntil's
		// default 400 seconds bound how long that may take.
		Assert.True(RunUntil(() => battle.isBoss));
		Assert.True(manager.currentPos >= manager.bossPlace);
		Assert.Equal("洞窟の主", battle.enemyGOs[0].GetComponent<CharacterPersona>().character.Name);
	}

	[Fact]
	public void AWonBattleGivesWhatTheLogReportsAndTheWalkGoesOn () {
		Start();
		int exp = Party[0].param.exp;
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(InBattle));
		// Rewards are summed while the foes are still shown, before the battle ends.
		int enemyExp = Foes().Cast<Enemy>().Sum(e => e.EXP);
		int enemyMoney = Foes().Cast<Enemy>().Sum(e => e.Money);

		Assert.True(RunUntil(() => Log.Contains("獲得経験値")));
		Match result = Regex.Match(Log, @"獲得経験値:(\d+) \(\+\d+\) 金:(\d+)");
		int gainedExp = int.Parse(result.Groups[1].Value);
		// The logged figures are the foes' sums raised by 10% for experience and 20% for money,
		// cut to whole numbers: 25 experience gives (int)(25 × 1.1) = 27.
		Assert.Equal((int)(enemyExp * 1.1), gainedExp);
		Assert.Equal((int)(enemyMoney * 1.2), int.Parse(result.Groups[2].Value));
		Assert.All(Party, p => Assert.Equal(exp + gainedExp, p.param.exp));
		// The total money must equal the logged gain, so the fresh save in the test's own folder
		// is expected to start with none.
		Assert.Equal(int.Parse(result.Groups[2].Value), GameManager.instance.Money);

		// After the battle the walk must go on by more than a metre.
		float pos = manager.currentPos;
		Assert.True(RunUntil(() => manager.currentPos > pos + 1));
	}

	[Fact]
	public void ALostBattleAsksForAnAdAndGoesToCamp () {
		Start();
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(InBattle));
		Party.ForEach(p => p.CurrentHP = 1);
		// One HP on every member against 100000 HP foes forces the loss.
		Foes().ForEach(e => e.CurrentHP = e.HP = 100000);
		// The counter is read before the loss so that exactly one interstitial request is counted
		// for it.
		int ads = AdService.interstitialRequests;

		Assert.True(RunUntil(() => battle.popupLose.activeSelf));
		Assert.Equal(ads + 1, AdService.interstitialRequests);
		Click(battle.popupLose);
		Assert.True(RunUntil(() => EngineLoop.scene == "Camp"));
	}

	[Fact]
	public void AutoSkillFiresAfterActiveTurnActions () {
		Start();
		// Setting isOn fires onValueChanged just as a click does.
		manager.autoSkillToggle.isOn = true;
		Click(manager.welcomeMessage);

		Assert.True(RunUntil(() => Log.Contains("挑発を発動")));
		// Only the log before the first taunt is counted: the first member attacks three times,
		// crit or not, before the skill fires by itself, and firing sets that member's ActionNum
		// back to 0.
		string before = Log.Substring(0, Log.IndexOf("挑発を発動"));
		Assert.Equal(3, Regex.Matches(before, "アレン</color>の(<color=red>必殺</color>)?攻撃").Count);
		Assert.Equal(0, Party[0].ActionNum);
	}

	[Fact]
	public void WithoutAutoSkillTheLitButtonFiresTheSkillUnlessStunned () {
		Start();
		Click(manager.welcomeMessage);
		UnityEngine.UI.Button skillBtn = battle.playerGOs[0].GetComponent<CharacterPersona>().skillBtn;
		// The button lights once the member has enough actions; with auto skill off, the skill
		// must not have fired by then.
		Assert.True(RunUntil(() => skillBtn.interactable));
		Assert.DoesNotContain("挑発を発動", Log);

		skillBtn.onClick.Invoke();
		Assert.Contains("挑発を発動", Log);
		Assert.False(skillBtn.interactable);

		// With a full action count but a stun (skill 4's effect), the click is refused with a
		// notification and ActionNum stays at 4.
		Party[0].ActionNum = 4;
		Party[0].statusEffects.Add(GameManager.instance.activeSkillDatabase.GenerateById(4).statusEffect);
		skillBtn.onClick.Invoke();
		Assert.Equal("スタン中にスキルは使用できません", GameManager.instance.nortificationText.text);
		Assert.Equal(4, Party[0].ActionNum);
	}

	[Fact]
	public void AFoundTreasureBoxRisesOpensAndItsEquipIsSaved () {
		Start();
		// The test relies on this drop bonus for a box to turn up during the walk.
		Party[2].param.dropBonus = 1;
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(() => manager.exploreCtrl.treasureBox != null));
		GameObject box = manager.exploreCtrl.treasureBox;
		float y = box.transform.localPosition.y;

		Assert.True(RunUntil(() => box.GetComponent<Animator>().triggers.Contains("Open")));
		// By the time the Open trigger is set the box has risen about 5 units; 4.9 leaves room for
		// float error.
		Assert.True(box.transform.localPosition.y > y + 4.9f);
		Assert.True(RunUntil(() => GameManager.instance.inventoryManager.equips.Count == 1));
		Equip equip = GameManager.instance.inventoryManager.equips[0];
		Assert.Contains("獲得:" + equip.NameWithColor(), Log);
		// The save file is read back from disk to show the new equip was written.
		GameManager.SaveData save = JsonUtility.FromJson<GameManager.SaveData>(File.ReadAllText(Path.Combine(saveFolder, "save.json")));
		Assert.Equal(equip.name, save.equips.Single().name);
	}

	[Fact]
	public void ABossClearIsRecordedOnceWithItsMessages () {
		// Start leaves the save in place, so the second clear of the same boss is a repeat: place
		// id 1 is listed once, the first-clear message shows only the first time, and no Confirm
		// opens either time.
		for (int i = 0; i < 2; i++) {
			Character boss = MeetBoss();
			boss.CurrentHP = 1;
			Assert.True(RunUntil(() => battle.popupBossResult.activeSelf));
			Assert.Equal(new[] { 1 }, GameManager.instance.clearedPlaceId);
			Assert.Equal(i == 0, battle.popupMessage.activeSelf);
			Assert.Equal(i == 0, battle.messageTxt.text.Contains("洞窟"));
			Assert.Null(Object.FindObjectOfType<Confirm>());
		}
		Click(battle.popupBossResult);
		Assert.True(RunUntil(() => EngineLoop.scene == "Camp"));

		// Clearing the boss at place 17 appends its id and opens a Confirm whose message the test
		// checks.
		MeetBoss(17).CurrentHP = 1;
		Assert.True(RunUntil(() => battle.popupBossResult.activeSelf));
		Assert.Contains("レビュー", Object.FindObjectOfType<Confirm>().message.text);
		Assert.Equal(new[] { 1, 17 }, GameManager.instance.clearedPlaceId);
	}

	[Fact]
	public void TheTogglesAreSavedAndANewStartRestoresThem () {
		Start();
		manager.gameSpeedToggle.isOn = true;
		manager.autoSkillToggle.isOn = true;

		// Only the save carries the toggles across the new start; the restored speed toggle gives
		// a game speed of 2 and the battle's auto skill is on.
		Start();
		Assert.True(manager.gameSpeedToggle.isOn && manager.autoSkillToggle.isOn);
		Assert.Equal(2f, manager.gameSpeed);
		Assert.True(battle.enableAutoSkill);
	}

	[Fact]
	public void ExitAsksToConfirmAndOKGoesToCamp () {
		Start();
		// The exit button opens a Confirm rather than leaving at once; its OK button leads to the
		// Camp scene.
		Click(manager.exitButton.gameObject);
		Confirm confirm = Object.FindObjectOfType<Confirm>();
		Click(confirm.OK.gameObject);
		Assert.True(RunUntil(() => EngineLoop.scene == "Camp"));
	}

	[Fact]
	public void PauseStopsTimeAndHidesHelpUntilResumed () {
		Start();
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(() => manager.currentPos > 0.5f));
		// Pause and Resume are found by object name; two seconds of frames must leave the position
		// unchanged.
		Click("Pause");
		float pos = manager.currentPos;
		RunUntil(() => false, 2f);
		Assert.Equal(pos, manager.currentPos);
		Assert.False(GameManager.instance.helpBtn.activeSelf);

		Click("Resume");
		Assert.True(RunUntil(() => manager.currentPos > pos, 1f));
		Assert.True(GameManager.instance.helpBtn.activeSelf);
	}

	[Fact]
	public void OneCameraIsOn () {
		Start();
		// Exactly one of the switcher's cameras is active.
		Assert.Single(CameraSwitcher.instance.cameras, c => c.gameObject.activeSelf);
	}

	[Fact]
	public void TheBattleLogKeepsItsLast50Lines () {
		Start();
		for (int i = 0; i < 60; i++) {
			battle.PrintLog("line" + i);
		}
		// Sixty lines go into a log kept at 50; the first piece of the split, before the first
		// line break, is dropped, and the kept lines run from line10 to line59.
		string[] lines = Log.Split('\n').Skip(1).ToArray();
		Assert.Equal(50, lines.Length);
		Assert.Equal(new[] { "line10", "line59" }, new[] { lines[0], lines[49] });
	}
}
