using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Which direction to tween toward.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		/// <summary>
		/// Toggle is zero, so it is the default value of an unset Direction.
		/// </summary>
		Toggle = 0,
		Forward = 1,
	}
}
