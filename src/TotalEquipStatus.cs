/// <summary>
/// Plain mutable holder for three integer stats: HP, ATK and DEF.
/// </summary>
public class TotalEquipStatus {
	public int HP { get; set; }
	public int ATK { get; set; }
	public int DEF { get; set; }
}
