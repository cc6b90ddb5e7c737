/// <summary>
/// Generic pool contract for objects of type T, with Get, Return, CopyTo and a Count.
/// </summary>
public interface IPool<T>
{
	#region Methods

	T Get();
	void Return(T objectToPool);
	void CopyTo(T[] array);

	#endregion

	#region Properties

	int Count { get; }

	#endregion
}
