// Stand-in for DOTween (DG.Tweening): a tween moves its value over its duration in scaled time,
// after its delay, and then calls OnComplete; a Sequence plays its parts at their place in time.
// A tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public delegate void TweenCallback();

	public class Tween {
		internal float delay, duration, elapsed;
		internal UnityEngine.Object target;
		internal TweenCallback onComplete;
		internal bool done;
		// Reads the start value when the tween begins and gives the setter for 0..1.
		internal Func<Action<float>> begin;
		Action<float> set;

		internal float Span { get { return delay + duration; } }

		internal virtual void Goto(float time) {
			// Progress here is linear in time, whereas DOTween's default ease is OutQuad.
			if (begin != null && time >= delay) {
				set ??= begin();
				set(duration > 0 ? Math.Min(1f, (time - delay) / duration) : 1f);
			}
			if (time >= Span && !done) {
				done = true;
				onComplete?.Invoke();
			}
		}
	}

	public class Tweener : Tween {}

	public class Sequence : Tween {
		readonly List<KeyValuePair<float, Tween>> parts = new List<KeyValuePair<float, Tween>>();
		float lastStart;

		public Sequence Append(Tween t) {
			lastStart = duration;
			return Insert(lastStart, t);
		}
		public Sequence Join(Tween t) { return Insert(lastStart, t); }
		public Sequence AppendInterval(float interval) {
			duration += interval;
			return this;
		}
		public Sequence AppendCallback(TweenCallback callback) {
			return Insert(duration, new Tween { onComplete = callback });
		}

		Sequence Insert(float at, Tween t) {
			DOTween.tweens.Remove(t);
			parts.Add(new KeyValuePair<float, Tween>(at, t));
			duration = Math.Max(duration, at + t.Span);
			return this;
		}

		internal override void Goto(float time) {
			foreach (var part in parts) {
				if (time - delay >= part.Key) part.Value.Goto(time - delay - part.Key);
			}
			base.Goto(time);
		}
	}

	public static class DOTween {
		internal static readonly List<Tween> tweens = new List<Tween>();

		public static Sequence Sequence() {
			var s = new Sequence();
			tweens.Add(s);
			return s;
		}

		internal static Tweener To(UnityEngine.Object target, float duration, Func<Action<float>> begin) {
			var t = new Tweener { target = target, duration = duration, begin = begin };
			tweens.Add(t);
			return t;
		}

		internal static void Step(float deltaTime) {
			foreach (var t in tweens.ToArray()) {
				if (t.target is not null && t.target.Gone) {
					tweens.Remove(t);
					continue;
				}
				t.elapsed += deltaTime;
				t.Goto(t.elapsed);
				if (t.done) tweens.Remove(t);
			}
		}
	}

	public static class TweenSettingsExtensions {
		public static T SetDelay<T>(this T t, float delay) where T : Tween {
			t.delay = delay;
			return t;
		}
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
			t.onComplete = action;
			return t;
		}
	}

	public static class ShortcutExtensions {
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) {
			return DOTween.To(target, duration, () => {
				var start = target.localPosition.y;
				return t => target.localPosition.y = start + (endValue - start) * t;
			});
		}
		public static Tweener DOScale(this Transform target, float endValue, float duration) {
			return DOTween.To(target, duration, () => {
				var start = target.localScale;
				return t => target.localScale = start + (new Vector3(endValue, endValue, endValue) - start) * t;
			});
		}
		/// <summary>
		/// Shakes around the start position, less as it ends, and leaves it there.
		/// </summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength) {
			return DOTween.To(target, duration, () => {
				var start = target.localPosition;
				return t => target.localPosition = start + new Vector3(
					UnityEngine.Random.Range(-strength, strength), UnityEngine.Random.Range(-strength, strength), 0) * (1 - t);
			});
		}
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
			return DOTween.To(target, duration, () => {
				var start = target.alpha;
				return t => target.alpha = start + (endValue - start) * t;
			});
		}
		public static Tweener DOText(this Text target, string endValue, float duration) {
			return DOTween.To(target, duration, () => t => target.text = endValue.Substring(0, (int)(endValue.Length * t)));
		}
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) {
			return DOTween.To(target, duration, () => {
				var start = target.anchoredPosition;
				return t => target.anchoredPosition = new Vector2(
					start.x + (endValue.x - start.x) * t, start.y + (endValue.y - start.y) * t);
			});
		}
	}
}
