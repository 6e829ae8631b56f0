// Stand-in for the Standard Assets' AutoMoveAndRotate (UnityStandardAssets.Utility): moves its
// transform by moveUnitsPerSecond, in its own space, each frame.
using UnityEngine;

namespace UnityStandardAssets.Utility {
	public class AutoMoveAndRotate : MonoBehaviour {
		public Vector3andSpace moveUnitsPerSecond = new Vector3andSpace();

		void Update() {
			transform.Translate(moveUnitsPerSecond.value * Time.deltaTime);
		}

		public class Vector3andSpace {
			public Vector3 value;
		}
	}
}
