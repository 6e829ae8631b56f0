/*
 * A status effect copied from its Param: image name, remaining turns and the taunt and aura flags.
 * Stun adds no data; it only gives the type that BattleCtrl checks. The icon field is a slot for a
 * GameObject.
 */
using UnityEngine;

public class StatusEffect {
	public string Image { get; set; }
	public int RemainTurn { get; set; }
	public bool IsTaunt { get; set; }
	public bool IsAura { get; set; }
	public GameObject icon;

	public StatusEffect (Param p) {
		this.Image = p.image;
		this.RemainTurn = p.turn;
		this.IsTaunt = p.taunt;
		this.IsAura = p.aura;
	}

	/// <summary>
	/// Loads StatusEffect/{Image} on each read.
	/// </summary>
	public Sprite GetSprite { get { return Resources.Load<Sprite>("StatusEffect/" + this.Image); } }

	[System.Serializable]
	public class Param {
		public string image;
		public int turn;
		public bool taunt;
		public bool aura;
		/// <summary>
		/// ActiveSkill reads this flag to build a Stun instead of a plain effect.
		/// </summary>
		public bool stun;
	}
}

/// <summary>
/// The stunned one loses its turns while it lasts.
/// </summary>
public class Stun : StatusEffect {
	public Stun (Param p) : base(p) {}
}
