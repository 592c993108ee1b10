// Stand-in for the NGUI UI toolkit (layout and scrolling: UIGrid, UITable, their positioned variants, UIGameObjectStrech, UIDraggablePanel, UIDragPanelContents, SpringPanel): they move and scale transforms as the toolkit does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its children in cells of a fixed size, in child order. repositionNow asks for it on the
/// next frame.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;
	public bool sorted = false;
	public bool hideInactive = true;

	protected bool mStarted = false;

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	void Update ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	protected List<Transform> ActiveChildren ()
	{
		List<Transform> list = new List<Transform>();
		Transform myTrans = transform;

		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (t != null && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
		}

		if (sorted) list.Sort(delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });
		return list;
	}

	/// <summary>
	/// Places the children at once (before Start it waits for Start).
	/// </summary>
	public virtual void Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}

		PlaceChildren(0f, 0f);
	}

	protected void PlaceChildren (float startX, float startY)
	{
		int x = 0;
		int y = 0;
		List<Transform> list = ActiveChildren();

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;

			t.localPosition = new Vector3(startX + cellWidth * x, startY - cellHeight * y, depth);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

/// <summary>
/// Grid whose first cell starts margin away from the grid's origin, along the row.
/// </summary>
public class UIGridPositioned : UIGrid
{
	public float margin = 0f;

	public override void Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}

		PlaceChildren(margin, 0f);
	}
}

/// <summary>
/// Places its children in rows of columns cells (one row when columns is 0), each column as wide
/// and each row as tall as its largest child, measured from the children's widgets. repositionNow
/// asks for it on the next frame; onReposition is raised after each placing.
/// </summary>
public class UITable : MonoBehaviour
{
	public delegate void OnReposition ();

	public int columns = 0;
	public Vector2 padding;
	public bool sorted = false;
	public bool hideInactive = true;
	public bool repositionNow = false;
	public OnReposition onReposition;

	protected bool mStarted = false;

	/// <summary>
	/// The children that take part in the layout, in order.
	/// </summary>
	public List<Transform> children
	{
		get
		{
			List<Transform> list = new List<Transform>();
			Transform myTrans = transform;

			for (int i = 0; i < myTrans.childCount; ++i)
			{
				Transform child = myTrans.GetChild(i);
				if (child != null && child.gameObject != null && (!hideInactive || NGUITools.GetActive(child.gameObject)))
					list.Add(child);
			}

			if (sorted) list.Sort(delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });
			return list;
		}
	}

	void Start ()
	{
		mStarted = true;
		Reposition();
	}

	void LateUpdate ()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public virtual void Reposition ()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}

		List<Transform> ch = children;
		if (ch.Count > 0) RepositionVariableSize(ch);
		if (onReposition != null) onReposition();
	}

	void RepositionVariableSize (List<Transform> ch)
	{
		int cols = columns > 0 ? columns : ch.Count;
		int rows = (ch.Count + cols - 1) / cols;

		Vector3[] mins = new Vector3[ch.Count];
		Vector3[] maxs = new Vector3[ch.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];

		for (int i = 0; i < ch.Count; ++i)
		{
			Transform t = ch[i];
			Vector3 min;
			Vector3 max;
			NGUIMath.CalculateRelativeWidgetBounds(t, out min, out max);
			Vector3 scale = t.localScale;
			mins[i] = new Vector3(min.x * scale.x, min.y * scale.y, 0f);
			maxs[i] = new Vector3(max.x * scale.x, max.y * scale.y, 0f);

			int x = i % cols;
			int y = i / cols;
			colWidth[x] = Mathf.Max(colWidth[x], maxs[i].x - mins[i].x);
			rowHeight[y] = Mathf.Max(rowHeight[y], maxs[i].y - mins[i].y);
		}

		float yOffset = 0f;

		for (int y = 0; y < rows; ++y)
		{
			float xOffset = 0f;

			for (int x = 0; x < cols; ++x)
			{
				int i = y * cols + x;
				if (i >= ch.Count) break;

				Transform t = ch[i];
				Vector3 pos = t.localPosition;
				pos.x = xOffset + padding.x - mins[i].x;

				pos.y = -yOffset - padding.y - maxs[i].y;

				t.localPosition = pos;
				xOffset += colWidth[x] + padding.x * 2f;
			}
			yOffset += rowHeight[y] + padding.y * 2f;
		}
	}
}

/// <summary>
/// Table used by the game's lists; lays out as UITable.
/// </summary>
public class UITablePositioned : UITable
{
}

/// <summary>
/// Stretches its object around the widgets of target, plus padding on each side, and centres it on
/// them. repositionNow asks for it on the next frame, repositionAuto every frame; onReposition is
/// raised after each stretch.
/// </summary>
public class UIGameObjectStrech : MonoBehaviour
{
	public delegate void OnReposition ();

	public GameObject target;
	public Vector2 padding;
	public bool repositionNow = false;
	public bool repositionAuto = false;
	public OnReposition onReposition;

	void LateUpdate ()
	{
		if (repositionNow || repositionAuto)
		{
			repositionNow = false;
			Reposition();
		}
	}

	public void Reposition ()
	{
		if (target != null)
		{
			Transform tt = target.transform;
			Vector3 min;
			Vector3 max;

			if (NGUIMath.CalculateRelativeWidgetBounds(tt, out min, out max))
			{
				Vector3 ts = tt.localScale;
				Vector3 tp = tt.localPosition;
				Vector3 scale = transform.localScale;
				transform.localScale = new Vector3((max.x - min.x) * ts.x + padding.x * 2f, (max.y - min.y) * ts.y + padding.y * 2f, scale.z);

				if (tt.parent == transform.parent)
				{
					Vector3 pos = transform.localPosition;
					pos.x = tp.x + (min.x + max.x) * 0.5f * ts.x;
					pos.y = tp.y + (min.y + max.y) * 0.5f * ts.y;
					transform.localPosition = pos;
				}
			}
		}

		if (onReposition != null) onReposition();
	}
}

/// <summary>
/// Scrolls the contents of its UIPanel: moving the panel's transform moves the clip window the
/// other way, so the contents scroll under it. Drags come from UIDragPanelContents (Press and
/// Drag); on release the contents spring back within the panel and the drag-finished callbacks run.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished ();
	public delegate void OnDragFinishedWithSensitivity (Vector3 move);

	public bool restrictWithinPanel = true;
	public Vector3 scale = new Vector3(0f, 1f, 0f);
	public OnDragFinished onDragFinished;
	public OnDragFinishedWithSensitivity onDragFinishedWithSensitivity;

	UIPanel mPanel;
	bool mPressed = false;
	Vector3 mDragMove;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	/// <summary>
	/// Bounds of the contents, in the panel's space.
	/// </summary>
	bool GetBounds (out Vector3 min, out Vector3 max)
	{
		return NGUIMath.CalculateRelativeWidgetBounds(transform, out min, out max);
	}

	/// <summary>
	/// Moves the contents by relative, keeping the clip window where it is on screen.
	/// </summary>
	public void MoveRelative (Vector3 relative)
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(pos.x + relative.x, pos.y + relative.y, pos.z + relative.z);

		if (panel != null)
		{
			Vector4 cr = panel.clipRange;
			cr.x -= relative.x;
			cr.y -= relative.y;
			panel.clipRange = cr;
		}
	}

	/// <summary>
	/// Scrolls to a relative place in the contents: 0 shows the left/top edge, 1 the right/bottom.
	/// </summary>
	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		if (panel == null) return;

		Vector3 min;
		Vector3 max;
		if (!GetBounds(out min, out max)) return;
		if (min.x == max.x || min.y == max.y) return;

		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		float left = min.x + hx;
		float right = max.x - hx;
		float bottom = min.y + hy;
		float top = max.y - hy;

		float ox = left + (right - left) * x;
		float oy = top + (bottom - top) * y;

		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			transform.localPosition = pos;
		}

		cr.x = ox;
		cr.y = oy;
		panel.clipRange = cr;
	}

	/// <summary>
	/// Back to the start of the contents.
	/// </summary>
	public void ResetPosition ()
	{
		SetDragAmount(0f, 0f, false);
		SetDragAmount(0f, 0f, true);
	}

	/// <summary>
	/// Brings the contents back within the clip window, at once or with a SpringPanel.
	/// </summary>
	public bool RestrictWithinBounds (bool instant)
	{
		if (panel == null) return false;

		Vector3 min;
		Vector3 max;
		if (!GetBounds(out min, out max)) return false;

		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		Vector2 constraint = NGUIMath.ConstrainRect(
			new Vector2(min.x, min.y), new Vector2(max.x, max.y),
			new Vector2(cr.x - hx, cr.y - hy), new Vector2(cr.x + hx, cr.y + hy));

		if (scale.x == 0f) constraint.x = 0f;
		if (scale.y == 0f) constraint.y = 0f;

		if (Mathf.Abs(constraint.x) > 0.001f || Mathf.Abs(constraint.y) > 0.001f)
		{
			Vector3 move = new Vector3(-constraint.x, -constraint.y, 0f);

			if (instant)
			{
				MoveRelative(move);
			}
			else
			{
				Vector3 pos = transform.localPosition;
				SpringPanel.Begin(gameObject, new Vector3(pos.x + move.x, pos.y + move.y, pos.z), 13f);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Start (true) or end (false) of a drag.
	/// </summary>
	public void Press (bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;

		if (pressed)
		{
			mPressed = true;
			mDragMove = new Vector3(0f, 0f, 0f);
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null) sp.enabled = false;
		}
		else if (mPressed)
		{
			mPressed = false;

			if (restrictWithinPanel)
				RestrictWithinBounds(false);

			if (onDragFinished != null) onDragFinished();
			if (onDragFinishedWithSensitivity != null) onDragFinishedWithSensitivity(mDragMove);
		}
	}

	/// <summary>
	/// Drag by delta, in UI units, along the axes that scale lets move.
	/// </summary>
	public void Drag (Vector2 delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || !mPressed) return;

		Vector3 offset = new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
		mDragMove = new Vector3(mDragMove.x + offset.x, mDragMove.y + offset.y, 0f);
		MoveRelative(offset);
	}
}

/// <summary>
/// Passes the presses and drags on its object to draggablePanel (found in the parents when not
/// set).
/// </summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start ()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	void OnPress (bool pressed)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null)
			draggablePanel.Press(pressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled && gameObject.activeInHierarchy && draggablePanel != null)
			draggablePanel.Drag(delta);
	}
}

/// <summary>
/// Moves a panel towards target over the next frames, keeping its clip window in place on
/// screen; it disables itself on arrival.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished ();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update ()
	{
		float delta = Time.deltaTime;
		Vector3 before = transform.localPosition;
		float factor = 1f - (float)System.Math.Exp(-strength * delta);

		Vector3 after = new Vector3(
			before.x + (target.x - before.x) * factor,
			before.y + (target.y - before.y) * factor,
			before.z + (target.z - before.z) * factor);

		bool arrived = Mathf.Abs(target.x - after.x) < 0.5f && Mathf.Abs(target.y - after.y) < 0.5f && Mathf.Abs(target.z - after.z) < 0.5f;
		if (arrived) after = target;

		transform.localPosition = after;

		UIPanel panel = GetComponent<UIPanel>();

		if (panel != null)
		{
			Vector4 cr = panel.clipRange;
			cr.x -= after.x - before.x;
			cr.y -= after.y - before.y;
			panel.clipRange = cr;
		}

		if (arrived)
		{
			enabled = false;
			if (onFinished != null) onFinished();
		}
	}

	static public SpringPanel Begin (GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
