/*
 * Checks the battle rules one at a time: damage, targeting and taunt, healing, status effects,
 * encounter odds, range words and strength totals. Hold meets the boss at the default place and
 * sets timeScale to 0, so frames advance no game time; Fire then puts a chosen skill on a party
 * member, fills its ActionNum to the skill's ActiveTurn and clicks its skill button, so the skill
 * acts at once. LastLog reads the newest printed line, letting message checks follow each action.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on, in the boss battle held before its first turn (time stands
/// still) unless a test lets it run; the party acts by its skill buttons.
/// </summary>
public class RuleTests : Play {
	Character Hold () {
		Character boss = MeetBoss();
		// With timeScale 0 deltaTime is 0, so waits on WaitForSeconds never end and tweens do not
		// move until a test sets it back.
		Time.timeScale = 0f;
		return boss;
	}

	void Fire (int member, int skillId) {
		Player p = Party[member];
		p.activeSkill = GameManager.instance.activeSkillDatabase.GenerateById(skillId);
		p.ActionNum = p.activeSkill.ActiveTurn;
		p.go.GetComponent<CharacterPersona>().skillBtn.onClick.Invoke();
	}

	string LastLog () {
		return Log.Split('\n').Last();
	}

	[Fact]
	public void DamageHasAFloorCritsMultiplyEvadeVoidsAndGuardHalves () {
		Character boss = Hold();
		Player knight = Party[0];
		int Strike () {
			// Each strike first resets the boss to 100000 HP, so no strike kills it and the HP
			// drop equals the damage.
			int hp = boss.CurrentHP = boss.HP = 100000;
			Fire(0, 1);
			return hp - boss.CurrentHP;
		}
		knight.param.critPercent = 0;
		boss.DEF = 100000;
		// Against a huge DEF, damage stays at a floor of 0 or 1.
		Assert.InRange(Strike(), 0, 1);

		// (97 + 3 from the sword) x 2 - 40 / 2 = 180, rolled 0.7 to 1.3.
		knight.ATK = 97;
		boss.DEF = 40;
		// The roll spans 180 × 0.7 = 126 to 180 × 1.3 = 234, and the lower bound leaves one point
		// for rounding.
		Assert.InRange(Strike(), 125, 234);
		knight.param.critPercent = 1;
		knight.param.critDmg = 3;
		// A sure crit at 3x triples both bounds: 125 × 3 = 375 and 234 × 3 = 702.
		Assert.InRange(Strike(), 375, 702);
		Assert.Contains("必殺", LastLog());
		boss.Evade = 1;
		Assert.Equal(0, Strike());
		Assert.Contains("回避", LastLog());
		boss.Evade = 0;
		boss.Guard = 1;
		knight.param.critPercent = 0;
		// A sure guard halves a plain hit: 125 / 2 rounds to 62 and 234 / 2 = 117.
		Assert.InRange(Strike(), 62, 117);
		Assert.Contains("ガード", LastLog());
	}

	[Fact]
	public void EnemiesAimByPositionAndTauntDrawsThem () {
		Character boss = Hold();
		boss.activeSkill = GameManager.instance.activeSkillDatabase.GenerateById(1);
		foreach (Player p in Party) {
			p.HP = p.CurrentHP = 1000000;
			p.Evade = p.Guard = 0;
		}
		// Fires the boss's skill the given number of times, refilling its actions before each
		// shot, and counts per slot how many shots lowered that member's HP; a million HP keeps
		// every member standing.
		int[] Aim (int shots = 300) {
			int[] hits = new int[3];
			for (int n = 0; n < shots; n++) {
				int[] hp = Party.Select(p => p.CurrentHP).ToArray();
				boss.ActionNum = 9;
				battle.ActivateSkill(boss);
				for (int i = 0; i < 3; i++) {
					hits[i] += Party[i].CurrentHP < hp[i] ? 1 : 0;
				}
			}
			return hits;
		}
		int[] plain = Aim();
		// Without taunt, the first slot is hit clearly more often than the third.
		Assert.True(plain[0] > plain[2] + 30);
		// The draw runs 0 to 119 over the weights 50, 40, 30: 50 is the second slot's first, 90 the third's.
		foreach ((int draw, int slot) in new[] { (50, 1), (90, 2) }) {
			// Finds the first seed whose first Range(0, 120) draw is the wanted value, then
			// reseeds with it so the boss's single shot repeats that draw.
			int seed = 0;
			do {
				Random.InitState(++seed);
			} while (Random.Range(0, 120) != draw);
			Random.InitState(seed);
			Assert.Equal(1, Aim(1)[slot]);
		}

		// With the first member down and the third taunting, the first is never hit and the third
		// takes more than twice the second's hits.
		Party[0].CurrentHP = 0;
		Party[2].statusEffects.Add(GameManager.instance.activeSkillDatabase.GenerateById(3).statusEffect);
		int[] taunted = Aim();
		Assert.Equal(0, taunted[0]);
		Assert.True(taunted[2] > 2 * taunted[1]);
	}

	[Fact]
	public void AHealMendsTheWeakestAndAnAllHealEveryLivingMember () {
		Hold();
		Player knight = Party[0], mage = Party[1], cleric = Party[2];
		// Skill 5 mends only the weaker member by half its total: with a total of 100 the mage
		// goes from 20 to 70, while the knight at half stays put.
		knight.CurrentHP = knight.TotalHP / 2;
		mage.CurrentHP = mage.TotalHP / 5;
		Fire(2, 5);
		Assert.Equal(mage.TotalHP / 5 + mage.TotalHP / 2, mage.CurrentHP);
		Assert.Equal(knight.TotalHP / 2, knight.CurrentHP);

		knight.CurrentHP = 0;
		mage.CurrentHP = mage.TotalHP - 1;
		cleric.CurrentHP = cleric.TotalHP / 2;
		// Skill 6 heals each living member by 30% of its total, capped at the total: the fallen
		// knight stays at 0 and the mage ends full. With a cleric total of 200, 100 + 60 = 160.
		Fire(2, 6);
		Assert.Equal(0, knight.CurrentHP);
		Assert.Equal(mage.TotalHP, mage.CurrentHP);
		Assert.Equal(cleric.TotalHP / 2 + (int)(cleric.TotalHP * 0.3), cleric.CurrentHP);
	}

	[Fact]
	public void EffectsLandAsTheirRangeSaysCountDownAndClear () {
		Character boss = Hold();
		Player knight = Party[0];
		// Skill 3 taunts only its user; the icon sits in that member's status panel.
		Fire(0, 3);
		StatusEffect taunt = knight.statusEffects.Single();
		Assert.True(taunt.IsTaunt);
		Assert.Same(knight.go.GetComponent<CharacterPersona>().statusEffectsPanel.transform, taunt.icon.transform.parent);
		Assert.All(Party.Skip(1), p => Assert.Empty(p.statusEffects));

		// The boss gets its own Stun, not the skill's effect object, so counting the stun down
		// leaves the skill's RemainTurn at 1.
		Fire(1, 4);
		Stun stun = Assert.IsType<Stun>(boss.statusEffects.Single());
		Assert.NotSame(Party[1].activeSkill.statusEffect, stun);

		// Once time runs, the boss's stunned turn ends the stun and destroys its icon, which then
		// compares equal to null; the taunt has counted down to 2.
		Time.timeScale = 1f;
		Assert.True(RunUntil(() => Log.Contains("洞窟の主</color>はスタンで動けない")));
		Assert.Empty(boss.statusEffects);
		Assert.True(stun.icon == null);
		Assert.Equal(1, Party[1].activeSkill.statusEffect.RemainTurn);
		Assert.Equal(2, taunt.RemainTurn);

		// Ending the battle clears the party's effects along with their icons.
		boss.CurrentHP = 1;
		Assert.True(RunUntil(() => Log.Contains("獲得経験値")));
		Assert.Empty(knight.statusEffects);
		Assert.True(taunt.icon == null);
	}

	[Fact]
	public void EncounterOddsGrowAfterEachMissAndNoRollIsMadeNearTheBoss () {
		// The salt is a private field, so reflection reads it.
		FieldInfo salt = typeof(ExploreManager).GetField("encountSalt", BindingFlags.Instance | BindingFlags.NonPublic);
		Start();
		Click(manager.welcomeMessage);
		double last = 0;
		int grown = 0, reset = 0;
		// Each change of the salt is checked: while judging encounters it must have grown by
		// exactly 0.1, to 9 places, and otherwise it must be back at 0. The callback never ends
		// the run, so all 200 seconds play.
		RunUntil(() => {
			double now = (double)salt.GetValue(manager);
			if (now != last) {
				bool miss = manager.currentState == ExploreManager.ExploreStates.JUDGE_ENCOUNT;
				Assert.Equal(miss ? last + 0.1 : 0, now, 9);
				grown += miss ? 1 : 0;
				reset += miss ? 0 : 1;
				last = now;
			}
			return false;
		}, 200f);
		Assert.True(grown > 0 && reset > 0);

		Start();
		Click(manager.welcomeMessage);
		Assert.True(RunUntil(() => manager.currentState == ExploreManager.ExploreStates.JUDGE_ENCOUNT));
		// The position is held 1.9 short of the boss for one frame of encounter judging, then set
		// back to 0; no battle may begin in the following 20 seconds.
		manager.currentPos = manager.bossPlace - 1.9f;
		EngineLoop.Frame(FRAME);
		manager.currentPos = 0;
		Assert.False(RunUntil(InBattle, 20f));
	}

	[Fact]
	public void AnUnknownRangeWordIsUnknown () {
		// A word that is not a known range maps to Unknown.
		Assert.Equal(Target.Range.Unknown, Target.RangeFromString("Single"));
	}

	[Fact]
	public void TotalStrengthCountsTheEquippedGear () {
		Start();
		// The equip's 10 HP and 5 ATK are expected to count toward the total of 83 along with the
		// base stats.
		Player p = new Player(new Player.Param {
			hp = 90, atk = 15, def = 10, guard = 0.3, evade = 0.2, equips = { new Equip { HP = 10, ATK = 5 } }
		});
		Assert.Equal(83, p.TotalStrength());
	}
}
