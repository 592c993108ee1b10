// Stand-in for the NGUI UI toolkit (tweens: UITweener, TweenPosition, TweenRotation): a tween reaches its target at once and reports it finished on its next frame; nothing is animated.
using UnityEngine;

/// <summary>
/// Base of the tweens. The value is set to its end at once; on the tween's next Update the finished
/// callbacks run (so that callers can still add them after Begin) and the tween disables itself.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseInOut,
	}

	public enum Style
	{
		Once,
	}

	public delegate void OnFinished (UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float duration = 1f;
	public OnFinished onFinished;

	void Update ()
	{
		Sample(1f, true);
		enabled = false;

		if (onFinished != null) onFinished(this);
	}

	/// <summary>
	/// Sets the value at factor (0 start, 1 end).
	/// </summary>
	public void Sample (float factor, bool isFinished)
	{
		OnUpdate(factor, isFinished);
	}

	abstract protected void OnUpdate (float factor, bool isFinished);

	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.style = Style.Once;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}

/// <summary>
/// Tweens the local position.
/// </summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 position
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	override protected void OnUpdate (float factor, bool isFinished)
	{
		position = new Vector3(
			from.x + (to.x - from.x) * factor,
			from.y + (to.y - from.y) * factor,
			from.z + (to.z - from.z) * factor);
	}

	static public TweenPosition Begin (GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = comp.position;
		comp.to = pos;
		comp.Sample(1f, true);
		return comp;
	}
}

/// <summary>
/// Tweens the local rotation.
/// </summary>
public class TweenRotation : UITweener
{
	public Quaternion to = Quaternion.identity;

	override protected void OnUpdate (float factor, bool isFinished)
	{
		if (factor >= 1f) transform.localRotation = to;
	}

	static public TweenRotation Begin (GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
		comp.to = rot;
		comp.Sample(1f, true);
		return comp;
	}
}
