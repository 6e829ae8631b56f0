/*
 * Abstract base for combatants: it holds base stats, current HP, position, an active skill and
 * status effects. Subclasses supply the Total* stats, the sprite, the coloured name and the player
 * flag. The shared helpers derive liveness, one strength score and party membership from those
 * values.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Character {
	// instanaceIDでtargetがmaxHPを持つため必要
	public GameObject go { get; set; }
	public string Name { get; set; }
	public int Level { get; set; }
	public string Image { get; set; }
	public int Position { get; set; }
	public ActiveSkill activeSkill { get; set; }

	public bool skilled;
	public List<StatusEffect> statusEffects = new List<StatusEffect>();

	public int HP { get; set; }
	public int CurrentHP { get; set; }
	public int ATK { get; set; }
	public int DEF { get; set; }
	public double Guard { get; set; }
	public double Evade { get; set; }

	// 以下獲得用
	public int ActionNum;


	public abstract int TotalHP { get; }
	public abstract int TotalATK { get; }
	public abstract int TotalDEF { get; }
	public abstract double TotalGuard { get; }
	public abstract double TotalEvade { get; }
	public abstract double TotalCritPercent { get; }
	public abstract double TotalCritDmg { get; }
	public abstract string NameWithColor { get; }
	public abstract Sprite GetSprite { get; }
	public abstract bool IsPlayer { get; }

	public bool IsAlive() {
		// A CurrentHP of zero or below counts as dead.
		if (CurrentHP > 0) {
			return true;
		}
		return false;
	}

	public int TotalStrength() {
		// Fractions are truncated per term: TotalHP 100, ATK 20, DEF 10, Guard 0.5, Evade 0.5
		// gives 50+20+10+2+5 = 87.
		return (this.TotalHP / 2) + this.TotalATK + this.TotalDEF + (int)(this.TotalGuard * 5) + (int)(this.TotalEvade * 10);
	}

	/// <summary>
	/// 前衛か否か
	/// いずれ0pos固定にして戦闘中入れ替えとか出来たらやりたいので
	/// とりあえずこんな感じに
	/// </summary>
	/// <returns></returns>
	public bool IsParty() {
		// Position 0 or above means in the party; -1 or lower means outside it.
		return this.Position > -1;
	}
}
