/*
 * Enemy rows as serializable records. MapDatabase finds a row by id to build an Enemy, and
 * activeSkill holds a skill id.
 */
using System.Collections.Generic;

/// <summary>
/// The enemy table.
/// </summary>
public class Entity_Enemy {
	public List<Param> param = new List<Param>();

	[System.Serializable]
	public class Param {
		public int id;
		public string name;
		public string image;
		public int experience;
		public int money;
		public int hp;
		public int atk;
		public int def;
		public int activeSkill;
	}
}
