/// <summary>
/// A skill built from its serializable Param. The range string becomes a Target.Range. An effect
/// with stun set becomes a Stun, any other effect a plain StatusEffect, and no effect leaves
/// statusEffect null. ActiveSkillDatabase builds a new ActiveSkill on each call, so each one holds
/// its own effect object.
/// </summary>
public class ActiveSkill {
	public string Name { get; set; }
	public int ActiveTurn { get; set; }
	public Target.Range Range { get; set; }
	public double DamageMultiplier { get; set; }
	public bool isHeal;
	public StatusEffect statusEffect;

	public ActiveSkill (Param p) {
		this.Name = p.name;
		this.ActiveTurn = p.activeTurn;
		this.Range = Target.RangeFromString(p.range);
		this.DamageMultiplier = p.damageMultiplier;
		this.isHeal = p.isHeal;
		if (p.effect != null) {
			this.statusEffect = p.effect.stun ? new Stun(p.effect) : new StatusEffect(p.effect);
		}
	}

	[System.Serializable]
	public class Param {
		public int id;
		public string name;
		public int activeTurn;
		public string range;
		public double damageMultiplier;
		public bool isHeal;
		public StatusEffect.Param effect;
	}
}
