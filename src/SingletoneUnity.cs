using UnityEngine;

/// <summary>
/// Helpers for MonoBehaviour singletons that may be in the scene or created on first use.
/// </summary>
public static class SingletoneUnity
{
	/// <summary>
	/// Returns current when it is alive; otherwise the first instance in the scene; otherwise a
	/// new GameObject named gameObjectName holding a new T (its Awake runs inside AddComponent).
	/// </summary>
	public static T Instantiate<T>(T current, string gameObjectName) where T : Component
	{
		if (current != null)
		{
			return current;
		}
		T found = Instantiate<T>(current);
		if (found != null)
		{
			return found;
		}
		GameObject gameObject = new GameObject(gameObjectName);
		return gameObject.AddComponent<T>();
	}

	/// <summary>
	/// The first live instance of T in the scene, or null. Awake passes itself to know whether it
	/// is that instance.
	/// </summary>
	public static T Instantiate<T>(T self) where T : Component
	{
		return Object.FindObjectOfType(typeof(T)) as T;
	}
}
