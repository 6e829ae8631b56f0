/*
 * Character built from one enemy data row. It copies the name, image, reward values and base
 * stats, starts at full HP, and fetches its active skill by id from the game manager's database.
 * Its totals equal the base stats, crit values are 0, it is never a player, and its name is shown
 * in orange.
 */
using UnityEngine;

public class Enemy : Character {
	public int EXP;
	public int Money;

	public Enemy(Entity_Enemy.Param p) {
		this.Name = p.name;
		this.Image = p.image;
		this.EXP = p.experience;
		this.Money = p.money;
		this.HP = p.hp;
		this.CurrentHP = this.HP;
		this.ATK = p.atk;
		this.DEF = p.def;
		// GameManager.instance must exist before any Enemy is constructed.
		this.activeSkill = GameManager.instance.activeSkillDatabase.GenerateById(p.activeSkill);
	}

	public override int TotalHP { get { return this.HP; } }
	public override int TotalATK { get { return this.ATK; } }
	public override int TotalDEF { get { return this.DEF; } }
	/// <summary>
	/// The constructor never sets Guard or Evade, so they stay 0 unless assigned later.
	/// </summary>
	public override double TotalGuard { get { return this.Guard; } }
	public override double TotalEvade { get { return this.Evade; } }
	public override double TotalCritPercent { get { return 0; } }
	public override double TotalCritDmg { get { return 0; } }
	/// <summary>
	/// Loads the sprite from Resources under Enemy/ on every read; nothing is cached.
	/// </summary>
	public override Sprite GetSprite { get { return Resources.Load<Sprite>("Enemy/" + this.Image); } }
	public override bool IsPlayer { get { return false; } }
	public override string NameWithColor { get { return Enhancer.WithColor(this.Name, "orange"); } }
}
