/*
 * Wraps the equip list it is given without copying it, so AddEquip also grows the list that
 * GameManager.Save writes.
 */
using System.Collections.Generic;

public class InventoryManager {
	public List<Equip> equips;

	public InventoryManager (List<Equip> equips) {
		this.equips = equips;
	}

	public void AddEquip (Equip e) {
		equips.Add(e);
	}
}
