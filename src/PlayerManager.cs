/*
 * Builds a Player for each saved record. The party is derived on every call: the members for which
 * IsParty is true, sorted by Position. Bonuses and EXP apply only to party members.
 */
using System.Collections.Generic;
using System.Linq;

public class PlayerManager {
	public List<Player> players;

	public PlayerManager (List<Player.Param> data) {
		players = data.Select(p => new Player(p)).ToList();
	}

	/// <summary>
	/// The members in the party, by position.
	/// </summary>
	public List<Player> Party () {
		return players.Where(p => p.IsParty()).OrderBy(p => p.Position).ToList();
	}

	// ボーナスが無ければ1
	public double PartyEXPModifier { get { return 1 + Party().Sum(p => p.param.expBonus); } }
	/// <summary>
	/// Example: money bonuses of 0.1 and 0.2 give 1.3.
	/// </summary>
	public double PartyMoneyModifier { get { return 1 + Party().Sum(p => p.param.moneyBonus); } }
	// 宝箱発見率への加算
	public double PartyDropModifier { get { return Party().Sum(p => p.param.dropBonus); } }

	public void AddEXP (int exp) {
		foreach (Player p in Party()) {
			// Each member gets the full amount, added to its saved record.
			p.param.exp += exp;
		}
	}
}
