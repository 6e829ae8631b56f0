/*
 * A serializable equipment record. Its rarity indexes the colour list for its name (0 white, 1
 * cyan, 2 yellow), and any other rarity throws.
 */
using System.Collections.Generic;

[System.Serializable]
public class Equip {
	static readonly List<string> RARITY_COLORS = new List<string> { "white", "cyan", "yellow" };

	public int id;
	public string name;
	public int rarity;
	public int HP;
	public int ATK;
	public int DEF;

	public string NameWithColor () {
		return Enhancer.WithColor(this.name, RARITY_COLORS[this.rarity]);
	}
}
