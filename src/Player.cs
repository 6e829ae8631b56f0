/*
 * A party member built from its save record. Base stats are copied from Param, and current HP
 * starts at base HP. The HP, ATK and DEF totals add the summed stats of param.equips, recomputed
 * on every read. The Param object itself is kept, so EXP and equips changed on it are what gets
 * saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : Character {
	/// <summary>
	/// What the save keeps of this member.
	/// </summary>
	public Param param;

	public Player(Param p) {
		this.param = p;
		this.Name = p.name;
		this.Image = p.image;
		this.Level = p.level;
		this.Position = p.position;
		this.HP = p.hp;
		// Starts at base HP, not TotalHP.
		this.CurrentHP = this.HP;
		this.ATK = p.atk;
		this.DEF = p.def;
		this.Guard = p.guard;
		this.Evade = p.evade;
		// Needs GameManager.instance with its skill table already loaded; a skill id of 0 gives
		// null.
		this.activeSkill = GameManager.instance.activeSkillDatabase.GenerateById(p.activeSkill);
	}

	/// <summary>
	/// Example: equips with HP 10 and 5 make TotalHP equal to HP + 15.
	/// </summary>
	TotalEquipStatus EquipStatus() {
		TotalEquipStatus status = new TotalEquipStatus();
		foreach (Equip e in param.equips) {
			status.HP += e.HP;
			status.ATK += e.ATK;
			status.DEF += e.DEF;
		}
		return status;
	}

	public override int TotalHP { get { return this.HP + EquipStatus().HP; } }
	public override int TotalATK { get { return this.ATK + EquipStatus().ATK; } }
	public override int TotalDEF { get { return this.DEF + EquipStatus().DEF; } }
	/// <summary>
	/// Guard, evade and crit get no equip bonus; crit is read from param on each call.
	/// </summary>
	public override double TotalGuard { get { return this.Guard; } }
	public override double TotalEvade { get { return this.Evade; } }
	public override double TotalCritPercent { get { return param.critPercent; } }
	public override double TotalCritDmg { get { return param.critDmg; } }
	public override Sprite GetSprite { get { return Resources.Load<Sprite>("Player/" + this.Image); } }
	public override bool IsPlayer { get { return true; } }
	public override string NameWithColor { get { return Enhancer.WithColor(this.Name, "lime"); } }

	[System.Serializable]
	public class Param {
		public string name;
		public string image;
		public int level;
		public int position;
		public int exp;
		public int hp;
		public int atk;
		public int def;
		public double guard;
		public double evade;
		public double critPercent;
		public double critDmg;
		public int activeSkill;
		public double expBonus;
		public double moneyBonus;
		public double dropBonus;
		public List<Equip> equips = new List<Equip>();
	}
}
