using System.Collections.Generic;

public class ActiveSkillDatabase {
	public List<ActiveSkill.Param> skills = new List<ActiveSkill.Param>();

	/// <summary>
	/// A new skill each time; null for 0 (no skill).
	/// </summary>
	public ActiveSkill GenerateById (int id) {
		ActiveSkill.Param p = skills.Find(s => s.id == id);
		if (p == null) {
			return null;
		}
		return new ActiveSkill(p);
	}
}
