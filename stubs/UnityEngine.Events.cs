// Stand-in for Unity's events (UnityEngine.Events): listeners added and invoked in order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		internal List<Delegate> calls = new List<Delegate>();

		/// <summary>
		/// For Instantiate: a listener set on an object inside the copied one is set on its copy;
		/// listeners added at run time stay behind.
		/// </summary>
		internal UnityEventBase Copy(Dictionary<object, object> map) {
			var copy = (UnityEventBase)MemberwiseClone();
			copy.calls = calls.Where(d => d.Target != null && map.ContainsKey(d.Target))
				.Select(d => Delegate.CreateDelegate(d.GetType(), map[d.Target], d.Method)).ToList();
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() {
			foreach (UnityAction call in calls.ToList()) call();
		}
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in calls.ToList()) call(arg0);
		}
	}
}
