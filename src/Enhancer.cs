using System.Collections.Generic;
using System.Reflection;

public class Enhancer {
	public static T Random<T> (List<T> list) {
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// A copy with its own fields, so changing one (a status effect's turns) leaves the other.
	/// </summary>
	public static object DeepCopy (object target) {
		return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
	}

	public static string WithColor (string text, string color) {
		return "<color=" + color + ">" + text + "</color>";
	}
}
