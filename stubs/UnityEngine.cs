// Stand-in for the Unity engine (UnityEngine): objects and components, the frame loop with Awake,
// Start, Update and coroutines, scaled time, random numbers, Resources and JsonUtility, as far as
// the game calls them. Nothing renders and nothing plays sound: a Sprite or AudioClip is a blank
// placeholder named after its path. EngineLoop is the host's side: it loads a scene, runs frames
// and ends a run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;
		internal virtual bool Gone { get { return destroyed; } }

		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			return a is null || a.Gone ? b is null || b.Gone : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		internal Object Clone() { return (Object)MemberwiseClone(); }

		public static T Instantiate<T>(T original) where T : Object {
			return (T)(Object)EngineLoop.Copy((GameObject)(Object)original);
		}
		public static void Destroy(Object o) {
			if (o is GameObject g) EngineLoop.Remove(g);
		}
		public static void DontDestroyOnLoad(Object o) { ((GameObject)o).kept = true; }
		public static T FindObjectOfType<T>() where T : Object {
			return EngineLoop.objects.SelectMany(g => g.components).OfType<T>().FirstOrDefault();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true, live, kept;
		public Transform transform;

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
			EngineLoop.Add(this);
		}
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
		}
		public void SetActive(bool value) { active = value; }
		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() {
			return components.OfType<T>()
				.Concat(transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()))
				.FirstOrDefault(c => c != null);
		}
		public T GetComponentInParent<T>() {
			var c = GetComponent<T>();
			return c != null || transform.parent is null ? c : transform.parent.gameObject.GetComponentInParent<T>();
		}
		/// <summary>
		/// A Transform kind (RectTransform) takes the place of the object's transform.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() {
			var c = new T { gameObject = this };
			if (c is Transform t) {
				components.Remove(transform);
				transform = t;
			}
			components.Add(c);
			EngineLoop.Awake(c as MonoBehaviour);
			return c;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		internal override bool Gone { get { return gameObject.Gone; } }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		public static void print(object message) { Console.Error.WriteLine(message); }
		public void StartCoroutine(IEnumerator routine) { EngineLoop.StartCoroutine(this, routine); }
	}

	public class Transform : Component {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		Vector3 facing = Vector3.forward;

		public Transform parent { get { return parentTransform; } }
		public Vector3 position {
			get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
		}
		public Vector3 forward { get { return facing; } }
		public void SetParent(Transform newParent, bool worldPositionStays = true) {
			var world = position;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays) position = world;
		}
		public void LookAt(Transform target) { facing = (target.position - position).normalized; }
		/// <summary>
		/// Moves in the transform's own space: x to its right, y up, z along forward.
		/// </summary>
		public void Translate(Vector3 v) {
			position += new Vector3(facing.z, 0, -facing.x).normalized * v.x + Vector3.up * v.y + facing * v.z;
		}
	}

	public class RectTransform : Transform {
		public Vector2 anchoredPosition;
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { return magnitude > 0 ? this / magnitude : zero; } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public static class Mathf {
		public static int Clamp(int value, int min, int max) { return Math.Max(min, Math.Min(max, value)); }
	}

	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public static class Random {
		static System.Random generator = new System.Random();
		public static void InitState(int seed) { generator = new System.Random(seed); }
		public static int Range(int min, int max) { return max > min ? generator.Next(min, max) : min; }
		public static float Range(float min, float max) { return min + value * (max - min); }
		// 0 to 1, both included.
		public static float value { get { return generator.Next(16777217) / 16777216f; } }
	}

	public class HideInInspector : Attribute {}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Sprite : Object {}
	public class AudioClip : Object {}
	public class TextAsset : Object {
		public string text;
	}

	public static class Resources {
		/// <summary>
		/// Text is read from the Resources folder beside the program; other kinds are blank
		/// placeholders named after their path.
		/// </summary>
		public static T Load<T>(string path) where T : Object, new() {
			if (typeof(T) != typeof(TextAsset)) return new T { name = path };
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			return File.Exists(file) ? (T)(Object)new TextAsset { name = path, text = File.ReadAllText(file) } : null;
		}
	}

	public static class JsonUtility {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
		public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application {
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>
		/// Where the save goes; the host may point it elsewhere.
		/// </summary>
		public static string persistentDataPath { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "explore");
		public static void OpenURL(string url) {}
	}

	public class Camera : Behaviour {}
	public class CanvasGroup : Behaviour {
		public float alpha = 1f;
	}

	public class Animator : Behaviour {
		public List<string> triggers = new List<string>();
		public void SetTrigger(string name) { triggers.Add(name); }
	}

	public class ParticleSystem : Component {
		public bool isPlaying;
		public void Play() { isPlaying = true; }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop, isPlaying;
		public void Play() { isPlaying = true; }
		public void PlayDelayed(float delay) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	/// <summary>
	/// The host's side of the engine: scene loading, the frame loop and a new start.
	/// </summary>
	public static class EngineLoop {
		public static string scene = "";
		public static readonly List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> pendingAwake;
		static readonly List<Routine> routines = new List<Routine>();
		static int frame;

		class Routine {
			public MonoBehaviour owner;
			public IEnumerator body;
			public float wait;
			public int frame;
		}

		/// <summary>
		/// Builds a scene as Unity loads one: every object built by then wakes once all are set.
		/// </summary>
		public static void Load(string name, Action build) {
			scene = name;
			pendingAwake = new List<MonoBehaviour>();
			build();
			var waking = pendingAwake;
			pendingAwake = null;
			foreach (var b in waking.Where(b => b.gameObject.live)) Call(b, "Awake");
		}

		/// <summary>
		/// Takes an object and its children out of the scene: a prefab does not run.
		/// </summary>
		public static GameObject Prefab(GameObject go) {
			foreach (var g in Tree(go)) {
				g.live = false;
				objects.Remove(g);
			}
			return go;
		}

		/// <summary>
		/// One frame of the given length: pending Starts, then Updates, coroutines and tweens.
		/// </summary>
		public static void Frame(float seconds) {
			frame++;
			Time.deltaTime = seconds * Time.timeScale;
			var running = objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
			foreach (var b in running.Where(b => !b.started)) {
				if (Runs(b)) {
					b.started = true;
					Call(b, "Start");
				}
			}
			foreach (var b in running.Where(b => b.started && Runs(b))) Call(b, "Update");
			foreach (var r in routines.ToList()) {
				if (r.owner.Gone) {
					routines.Remove(r);
				} else if (r.frame != frame && (r.wait -= Time.deltaTime) <= 0) {
					Resume(r);
				}
			}
			DG.Tweening.DOTween.Step(Time.deltaTime);
		}

		/// <summary>
		/// Ends the run: every object goes, those kept across scenes too, as at a new start.
		/// </summary>
		public static void Quit() {
			foreach (var g in objects.ToList()) Remove(g);
			routines.Clear();
			DG.Tweening.DOTween.tweens.Clear();
			Time.timeScale = 1f;
		}

		internal static void LoadScene(string name) {
			foreach (var g in objects.Where(g => g.transform.parent is null && !g.kept).ToList()) Remove(g);
			scene = name;
		}

		internal static void Add(GameObject g) {
			g.live = true;
			objects.Add(g);
		}

		internal static void Remove(GameObject g) {
			foreach (var o in Tree(g)) {
				o.destroyed = true;
				objects.Remove(o);
			}
			g.transform.parentTransform?.children.Remove(g.transform);
		}

		internal static void Awake(MonoBehaviour b) {
			if (b is null || !b.gameObject.live) return;
			if (pendingAwake != null) pendingAwake.Add(b);
			else Call(b, "Awake");
		}

		internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) {
			var r = new Routine { owner = owner, body = body, frame = frame };
			routines.Add(r);
			Resume(r);
		}

		static void Resume(Routine r) {
			if (!r.body.MoveNext()) {
				routines.Remove(r);
				return;
			}
			r.wait = r.body.Current is WaitForSeconds w ? w.seconds : 0;
		}

		/// <summary>
		/// Instantiate: an independent copy of the object, its children and components. References
		/// into the original point into the copy; lists are copied; of the listeners on its events
		/// only those set on objects inside it (as the inspector sets them) come along.
		/// </summary>
		internal static GameObject Copy(GameObject original) {
			var map = new Dictionary<object, object>();
			foreach (var g in Tree(original)) {
				map[g] = g.Clone();
				foreach (var c in g.components) map[c] = c.Clone();
			}
			foreach (var o in map.Values) {
				for (var t = o.GetType(); t != null; t = t.BaseType) {
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						f.SetValue(o, Mapped(f.GetValue(o), map));
					}
				}
			}
			var root = (GameObject)map[original];
			root.transform.parentTransform = null;
			foreach (var g in Tree(root)) Add(g);
			foreach (var b in Tree(root).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList()) Awake(b);
			return root;
		}

		static object Mapped(object value, Dictionary<object, object> map) {
			if (value is Events.UnityEventBase e) return e.Copy(map);
			if (value is IList list && !(value is Array)) {
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list) copy.Add(Mapped(item, map));
				return copy;
			}
			return value != null && map.TryGetValue(value, out var mapped) ? mapped : value;
		}

		static List<GameObject> Tree(GameObject g) {
			return new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject))).ToList();
		}

		static bool Runs(MonoBehaviour b) {
			return !b.Gone && b.enabled && b.gameObject.activeInHierarchy;
		}

		static void Call(MonoBehaviour b, string method) {
			b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
				?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}
}
