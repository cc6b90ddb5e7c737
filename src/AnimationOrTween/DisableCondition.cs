using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// If and when the object should be disabled after the tween finishes.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// The signs match Direction: -1 for reverse, 0 for neither, 1 for forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
