using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Places with their enemies and treasures, the enemy table and the equips.
/// </summary>
public class MapDatabase {
	public List<Place> places = new List<Place>();
	public Entity_Enemy enemy = new Entity_Enemy();
	public List<Equip> equips = new List<Equip>();

	public float FindDestinationByPlaceId (int placeId) {
		return FindPlace(placeId).destination;
	}

	public string FindPlaceName (int placeId) {
		return FindPlace(placeId).name;
	}

	/// <summary>
	/// A new Enemy for each of the place's enemy ids; an empty slot (0) gives null.
	/// </summary>
	public List<Enemy> GenerateEnemiesFromPlaceId (int placeId) {
		return FindPlace(placeId).enemies.Select(id => id == 0 ? null : GenerateEnemy(id)).ToList();
	}

	public Enemy GenerateBossFromPlaceId (int placeId) {
		return GenerateEnemy(FindPlace(placeId).boss);
	}

	/// <summary>
	/// A new Equip of the treasure type (its rarity) from the place's treasures.
	/// </summary>
	public Equip TreasureByPlace (int placeId, int treasureType) {
		List<int> treasures = FindPlace(placeId).treasures;
		return (Equip)Enhancer.DeepCopy(Enhancer.Random(equips.FindAll(e => e.rarity == treasureType && treasures.Contains(e.id))));
	}

	Place FindPlace (int placeId) {
		return places.Find(p => p.id == placeId);
	}

	Enemy GenerateEnemy (int id) {
		return new Enemy(enemy.param.Find(p => p.id == id));
	}

	[System.Serializable]
	public class Place {
		public int id;
		public string name;
		public float destination;
		public List<int> enemies;
		public int boss;
		public List<int> treasures;
	}
}
