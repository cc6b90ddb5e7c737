// Stand-in for NGUI's ActiveAnimation: plays a clip of an Animation forward or in reverse, enabling
// the object first if asked, and deactivates it when the clip has ended in the matching direction.
using AnimationOrTween;
using UnityEngine;

public class ActiveAnimation : MonoBehaviour
{
	Animation anim;
	string clip;
	Direction dir;
	DisableCondition disable;

	/// <summary>Null when there is no animation, or when its object is inactive and not to be enabled.</summary>
	public static ActiveAnimation Play(Animation anim, string clipName, Direction playDirection,
		EnableCondition enableBeforePlay, DisableCondition disableCondition)
	{
		if (anim == null) return null;
		GameObject go = anim.gameObject;
		if (!go.activeInHierarchy)
		{
			if (enableBeforePlay != EnableCondition.EnableThenPlay) return null;
			NGUITools.SetActive(go, true);
		}
		ActiveAnimation aa = go.GetComponent<ActiveAnimation>() ?? go.AddComponent<ActiveAnimation>();
		aa.anim = anim;
		aa.clip = string.IsNullOrEmpty(clipName) ? anim.clip.name : clipName;
		aa.disable = disableCondition;
		AnimationState state = anim[aa.clip];
		if (playDirection == Direction.Toggle) playDirection = state.speed > 0f ? Direction.Reverse : Direction.Forward;
		aa.dir = playDirection;
		state.speed = Mathf.Abs(state.speed) * (int)playDirection;
		if (playDirection == Direction.Forward && state.time >= state.length) state.time = 0f;
		if (playDirection == Direction.Reverse && state.time <= 0f) state.time = state.length;
		anim.Play(aa.clip);
		aa.enabled = true;
		return aa;
	}

	public bool isPlaying { get { return enabled && anim != null && anim.IsPlaying(clip); } }

	void LateUpdate()
	{
		if (anim != null && anim.IsPlaying(clip)) return;
		enabled = false;
		if (disable != DisableCondition.DoNotDisable && (int)disable == (int)dir) NGUITools.SetActive(gameObject, false);
	}
}
