// Stand-in for Unity's UI (UnityEngine.UI): texts, images, buttons and toggles hold their state;
// a click is onClick.Invoke().
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
	}

	public class Image : Behaviour {
		public Sprite sprite;
	}

	public class Selectable : Behaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : Selectable {
		bool on;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		/// <summary>
		/// Setting a new value fires onValueChanged, as a click does.
		/// </summary>
		public bool isOn {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
