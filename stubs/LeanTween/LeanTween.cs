// Stand-in for LeanTween: moveLocal, scale, rotateLocal and value tweens with the eases the game uses,
// run by a hidden ticking object over game time (real time with "useEstimatedTime"), calling
// "onComplete" by name on "onCompleteTarget" (or the tweened object) with "onCompleteParam" at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps tweens in one shared list that a hidden "~LeanTween" ticker object advances every frame:
/// moveLocal, scale, rotateLocal and value queue a Tween, and Tick moves each one from its start
/// value toward its target through an easing curve. A tween starts after its delay, on game time or
/// on real time, and once it ends it leaves the list and sends its onComplete message. The ease
/// enum holds only nine curves, while LeanTween's own LeanTweenType also has others such as
/// easeInQuad and easeOutQuad, so code that names one of those does not compile against this stub.
/// </summary>
public enum LeanTweenType { notUsed, linear, easeInCubic, easeOutCubic, easeInOutSine, easeInOutExpo, easeInBack, easeOutBack, easeInOutBack }

public static class LeanTween
{
	internal enum Kind { MoveLocal, Scale, RotateLocal, Value }

	internal class Tween
	{
		public int id;
		public Kind kind;
		public GameObject go;
		public Vector3 from, to;
		public float time, delay, elapsed;
		public bool begun, estimated;
		public LeanTweenType ease = LeanTweenType.linear;
		public string onUpdate, onComplete;
		public GameObject onCompleteTarget;
		public object onCompleteParam;
	}

	internal static readonly List<Tween> tweens = new List<Tween>();
	static int nextId;
	static LeanTweenTicker ticker;

	public static int moveLocal(GameObject go, Vector3 to, float time, object[] optional) { return Add(Kind.MoveLocal, go, to, time, optional); }
	public static int scale(GameObject go, Vector3 to, float time, object[] optional) { return Add(Kind.Scale, go, to, time, optional); }
	public static int rotateLocal(GameObject go, Vector3 to, float time, object[] optional) { return Add(Kind.RotateLocal, go, to, time, optional); }
	/// <summary>Sends callOnUpdate with the current value (from..to) to the object every frame.</summary>
	public static int value(GameObject go, string callOnUpdate, float from, float to, float time, object[] optional)
	{
		int id = Add(Kind.Value, go, new Vector3(to, 0, 0), time, optional);
		Tween t = tweens[tweens.Count - 1];
		t.onUpdate = callOnUpdate; t.from = new Vector3(from, 0, 0); t.begun = true;
		return id;
	}

	public static void cancel(GameObject go) { tweens.RemoveAll(t => t.go == go); }
	public static void cancel(GameObject go, int id) { tweens.RemoveAll(t => t.id == id && t.go == go); }

	static int Add(Kind kind, GameObject go, Vector3 to, float time, object[] optional)
	{
		if (ticker == null || !Engine.AllObjects().Contains(ticker.gameObject))
		{
			tweens.Clear();
			var host = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(host);
			ticker = host.AddComponent<LeanTweenTicker>();
		}
		var t = new Tween { id = ++nextId, kind = kind, go = go, to = to, time = time };
		for (int i = 0; optional != null && i + 1 < optional.Length; i += 2)
		{
			object v = optional[i + 1];
			switch (optional[i] as string)
			{
				case "ease": t.ease = (LeanTweenType)v; break;
				case "delay": t.delay = Convert.ToSingle(v); break;
				case "onComplete": t.onComplete = v as string; break;
				case "onCompleteTarget": t.onCompleteTarget = v as GameObject; break;
				case "onCompleteParam": t.onCompleteParam = v; break;
				case "useEstimatedTime": t.estimated = (bool)v; break;
			}
		}
		tweens.Add(t);
		return t.id;
	}

	static Vector3 Get(Tween t)
	{
		Transform tr = t.go.transform;
		return t.kind == Kind.MoveLocal ? tr.localPosition : t.kind == Kind.Scale ? tr.localScale : tr.localEulerAngles;
	}

	static void Set(Tween t, Vector3 v)
	{
		Transform tr = t.go.transform;
		switch (t.kind)
		{
			case Kind.MoveLocal: tr.localPosition = v; break;
			case Kind.Scale: tr.localScale = v; break;
			case Kind.RotateLocal: tr.localEulerAngles = v; break;
			case Kind.Value: t.go.SendMessage(t.onUpdate, v.x, SendMessageOptions.DontRequireReceiver); break;
		}
	}

	/// <summary>One frame of every tween: dt of game time, real the real seconds of the frame.</summary>
	internal static void Tick(float dt, float real)
	{
		foreach (Tween t in tweens.ToList())
		{
			if (!tweens.Contains(t)) continue;
			if (t.go == null) { tweens.Remove(t); continue; }
			t.elapsed += t.estimated ? real : dt;
			if (t.elapsed < t.delay) continue;
			if (!t.begun) { t.begun = true; t.from = Get(t); }
			float p = t.time > 0f ? Mathf.Clamp01((t.elapsed - t.delay) / t.time) : 1f;
			Set(t, t.from + (t.to - t.from) * Ease(t.ease, p));
			if (p < 1f) continue;
			tweens.Remove(t);
			if (!string.IsNullOrEmpty(t.onComplete))
			{
				GameObject target = t.onCompleteTarget != null ? t.onCompleteTarget : t.go;
				if (target != null) target.SendMessage(t.onComplete, t.onCompleteParam, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	static float Ease(LeanTweenType type, float t)
	{
		const float s = 1.70158f, s2 = s * 1.525f;
		switch (type)
		{
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
			case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
			case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case LeanTweenType.easeInOutBack:
				t *= 2f;
				if (t < 1f) return 0.5f * t * t * ((s2 + 1f) * t - s2);
				t -= 2f; return 0.5f * (t * t * ((s2 + 1f) * t + s2) + 2f);
			default: return t;
		}
	}
}

/// <summary>The hidden object that runs LeanTween's tweens each frame.</summary>
class LeanTweenTicker : MonoBehaviour
{
	float last = -1f;
	void Update()
	{
		float now = Time.realtimeSinceStartup;
		LeanTween.Tick(Time.deltaTime, last < 0f ? Time.deltaTime : now - last);
		last = now;
	}
}
