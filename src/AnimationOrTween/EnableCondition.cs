using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// How to handle the enable/disable setup for widgets.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// DoNothing is 0, so it is the value of any unset field.
		/// </summary>
		DoNothing,
		EnableThenPlay,
	}
}
