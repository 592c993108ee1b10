// Stand-in for the NGUI UI toolkit (tweens: UITweener, TweenPosition, TweenRotation): a tween reaches its target at once and reports it finished on its next frame; nothing is animated.
using UnityEngine;

/// <summary>
/// Base of the tweens. A tween puts its value at the end at once; on its next Update the finished
/// callbacks run (so that callers can still add them after Begin) and the tween disables itself.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseInOut,
	}

	public delegate void OnFinished (UITweener tween);

	public Method method = Method.Linear;
	public OnFinished onFinished;

	void Update ()
	{
		SetToEnd();
		enabled = false;

		if (onFinished != null) onFinished(this);
	}

	/// <summary>
	/// Puts the tweened value at its end.
	/// </summary>
	abstract protected void SetToEnd ();

	/// <summary>
	/// The tween of type T on go (added when missing), enabled again with no finished callbacks.
	/// </summary>
	static protected T Restart<T> (GameObject go) where T : UITweener
	{
		T tween = go.GetComponent<T>();
		if (tween == null) tween = go.AddComponent<T>();
		tween.onFinished = null;
		tween.enabled = true;
		return tween;
	}
}

/// <summary>
/// Tweens the local position.
/// </summary>
public class TweenPosition : UITweener
{
	public Vector3 to;

	override protected void SetToEnd ()
	{
		transform.localPosition = to;
	}

	static public TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tween = Restart<TweenPosition>(go);
		tween.to = pos;
		tween.SetToEnd();
		return tween;
	}
}

/// <summary>
/// Tweens the local rotation.
/// </summary>
public class TweenRotation : UITweener
{
	public Quaternion to = Quaternion.identity;

	override protected void SetToEnd ()
	{
		transform.localRotation = to;
	}

	static public TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation tween = Restart<TweenRotation>(go);
		tween.to = rot;
		tween.SetToEnd();
		return tween;
	}
}
