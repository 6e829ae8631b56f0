using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays the Explore scene as a player would, from the welcome until the scene changes,
/// and prints each new battle-log line. Arguments: [place] [--double] [--auto].
/// </summary>
public static class Program {
	const float FRAME = 0.05f;

	public static void Main (string[] args) {
		ExploreScene.Load();
		// As the camp hands the place on; none is the direct start.
		int place = args.Where(a => !a.StartsWith("--")).Select(int.Parse).FirstOrDefault();
		if (place != 0) {
			GameManager.instance.CurrentPlaceId = place;
		}
		EngineLoop.Frame(FRAME);

		ExploreManager manager = ExploreManager.instance;
		if (args.Contains("--double")) {
			manager.gameSpeedToggle.isOn = true;
		}
		if (args.Contains("--auto")) {
			manager.autoSkillToggle.isOn = true;
		}
		manager.welcomeMessage.GetComponent<Button>().onClick.Invoke();

		BattleCtrl battle = manager.battleCtrl;
		Text log = battle.GetComponent<BattleLogManager>().log;
		List<string> shown = new List<string>();
		while (EngineLoop.scene == "Explore") {
			EngineLoop.Frame(FRAME);
			foreach (GameObject popup in new[] { battle.popupBossResult, battle.popupLose }) {
				Button ok = popup.GetComponentInChildren<Button>();
				if (popup.activeSelf && ok.interactable) {
					ok.onClick.Invoke();
				}
			}
			// The log keeps its last lines: what it had still stands at its top.
			List<string> lines = log.text.Split('\n').Skip(1).ToList();
			int kept = Enumerable.Range(0, shown.Count + 1).Select(d => shown.Count - d)
				.First(n => shown.Skip(shown.Count - n).SequenceEqual(lines.Take(n)));
			foreach (string line in lines.Skip(kept)) {
				Console.WriteLine(line);
			}
			shown = lines;
		}
		Console.WriteLine("scene: " + EngineLoop.scene);
	}
}
