/*
 * Maps the lowercase range strings "single", "all", "self" and "allus" to the Range enum. Matching
 * is case sensitive, and any other string logs a message and returns Unknown.
 */
using System.Collections.Generic;
using UnityEngine;

public class Target : MonoBehaviour {
	/// <summary>
	/// ターゲット
	/// </summary>
	public enum Range {
		Single,
		All,
		Self,
		AllUs,
		Unknown
	};

	static Dictionary<string, int> ej;

	public static Range RangeFromString(string s) {
		switch (s) {
			case "single": return Range.Single;
			case "all": return Range.All;
			case "self": return Range.Self;
			case "allus": return Range.AllUs;
			default:
				print("Unexpected: range");
				return Range.Unknown;
		}
	}
}
