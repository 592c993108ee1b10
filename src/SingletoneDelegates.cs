/// <summary>
/// Delegates shared by singletons.
/// </summary>
public class SingletoneDelegates
{
	/// <summary>
	/// Raised by a singleton when its instance is set, for listeners that woke up before it.
	/// </summary>
	public delegate void OnSingletoneInstance<T>(T instance);
}
