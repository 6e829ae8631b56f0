using UnityEngine;

public class ProbabilityCalculator {
	/// <summary>
	/// True with the given probability: never at 0, always at 1 or more.
	/// </summary>
	public static bool Judge (double probability) {
		return probability >= 1 || Random.value < probability;
	}

	// 0:normal 1:rare 2:ultra rare
	public static int NormalTreasureType () {
		return TreasureType(0.15, 0.03);
	}

	public static int BossTreasureType () {
		return TreasureType(0.4, 0.1);
	}

	static int TreasureType (double rare, double ultraRare) {
		float r = Random.value;
		if (r < ultraRare) {
			return 2;
		} else if (r < ultraRare + rare) {
			return 1;
		}
		return 0;
	}
}
