using UnityEngine;

/// <summary>
/// This interface deals with new constraints implemented in Unity 4.4
/// 
/// You should implement this interface instead:
/// 
/// public class MyMonoBehaviour : MonoBehaviour, ISingletonMonoBehaviour
/// {
///		public bool isSingletonObject 
///		{ 
///			get { return true; } 
///		}
///  }
/// 
/// </summary>
interface ISingletonMonoBehaviour
{
	/// <summary>
	/// Implementers return a constant. The example in the summary always returns true to mark the
	/// object as a singleton.
	/// </summary>
	bool isSingletonObject { get; }
}
