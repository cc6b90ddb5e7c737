// Stand-in for NGUI's UITweener and its TweenAlpha, TweenColor and TweenScale: an enabled tween moves
// its value from `from` to `to` over `duration` (after `delay`), then sends callWhenFinished to
// eventReceiver. As in NGUI, it runs on real time unless ignoreTimeScale is off, so it still plays
// while Time.timeScale is 0 (the game's pause fades rely on that).
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public bool ignoreTimeScale = true;
	public GameObject eventReceiver;
	public string callWhenFinished;

	float factor, startTime, last;
	int sign = 1;
	bool started;

	public float tweenFactor { get { return factor; } }
	public Direction direction { get { return sign < 0 ? Direction.Reverse : Direction.Forward; } }

	float Now() { return ignoreTimeScale ? Time.realtimeSinceStartup : Time.time; }

	void OnEnable() { last = Now(); }

	void Update()
	{
		float now = Now();
		if (!started) { started = true; startTime = now + delay; }
		if (now < startTime) { last = now; return; }
		float dt = now - Mathf.Max(last, startTime);
		last = now;
		factor += duration > 0f ? sign * dt / duration : sign;
		if (style == Style.Loop && (factor > 1f || factor < 0f)) factor -= Mathf.Floor(factor);
		else if (style == Style.PingPong && factor > 1f) { factor = 2f - factor; sign = -1; }
		else if (style == Style.PingPong && factor < 0f) { factor = -factor; sign = 1; }
		bool done = style == Style.Once && (factor >= 1f && sign > 0 || factor <= 0f && sign < 0);
		factor = Mathf.Clamp01(factor);
		Sample(factor);
		if (!done) return;
		enabled = false;
		if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>Runs the tween toward `to` (forward) or back toward `from`.</summary>
	public void Play(bool forward)
	{
		sign = forward ? 1 : -1;
		enabled = true;
	}

	public void Toggle() { Play(sign < 0); }

	/// <summary>Back to the start of the current direction; it starts again after its delay.</summary>
	public void Reset()
	{
		started = false;
		factor = sign < 0 ? 1f : 0f;
		Sample(factor);
	}

	public void Sample(float f) { OnUpdate(f); }
	protected abstract void OnUpdate(float factor);
}

public class TweenAlpha : UITweener
{
	public float from = 1f, to = 1f;
	float value = 1f;
	/// <summary>The alpha of the widgets and panel on this object.</summary>
	public float alpha
	{
		get { return value; }
		set
		{
			this.value = value;
			foreach (UIWidget w in GetComponents<UIWidget>()) w.alpha = value;
			foreach (UIPanel p in GetComponents<UIPanel>()) p.alpha = value;
		}
	}
	protected override void OnUpdate(float f) { alpha = from + (to - from) * f; }
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	Color value = Color.white;
	/// <summary>The color of the widgets on this object.</summary>
	public Color color
	{
		get { return value; }
		set { this.value = value; foreach (UIWidget w in GetComponents<UIWidget>()) w.color = value; }
	}
	protected override void OnUpdate(float f) { color = Color.Lerp(from, to, f); }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	public Vector3 scale { get { return transform.localScale; } set { transform.localScale = value; } }
	protected override void OnUpdate(float f) { scale = Vector3.Lerp(from, to, f); }
}
