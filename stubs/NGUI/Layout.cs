// Stand-in for the NGUI UI toolkit (layout and scrolling: UIGrid, UITable, their positioned variants, UIGameObjectStrech, UIDraggablePanel, UIDragPanelContents, SpringPanel): they move and scale transforms as the toolkit does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its children in one row, cellWidth apart, in child order. repositionNow asks for it on
/// the next frame.
/// </summary>
public class UIGrid : MonoBehaviour
{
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

		PlaceChildren(0f);
	}

	protected void PlaceChildren (float startX)
	{
		List<Transform> list = ActiveChildren();

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			t.localPosition = new Vector3(startX + cellWidth * i, 0f, t.localPosition.z);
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

		PlaceChildren(margin);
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
/// other way, so the contents scroll under it. The drag-finished callbacks belong to the player's
/// drags, which do not happen here.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished ();
	public delegate void OnDragFinishedWithSensitivity (Vector3 move);

	public Vector3 scale = new Vector3(0f, 1f, 0f);
	public OnDragFinished onDragFinished;
	public OnDragFinishedWithSensitivity onDragFinishedWithSensitivity;

	UIPanel mPanel;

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
}

/// <summary>
/// Marks an object whose drags scroll draggablePanel; no drag reaches it here.
/// </summary>
public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;
}

/// <summary>
/// Springs a released panel back within its clip window; target is where it heads, and it is
/// enabled while it moves. Only a released drag starts one, and no drag happens here.
/// </summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
}
