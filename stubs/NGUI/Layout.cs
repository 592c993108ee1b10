// Stand-in for the NGUI UI toolkit (layout and scrolling: UIGrid, UITable, their positioned variants, UIGameObjectStrech, UIDraggablePanel, UIDragPanelContents, SpringPanel): they move and scale transforms as the toolkit does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places its active children in one row, cellWidth apart, in child order. repositionNow asks for
/// it on the next frame.
/// </summary>
public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool repositionNow = false;

	bool mStarted = false;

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

	/// <summary>
	/// Places the children at once (before Start, Start does it).
	/// </summary>
	public virtual void Reposition ()
	{
		PlaceChildren(0f);
	}

	protected void PlaceChildren (float firstX)
	{
		if (!mStarted) return;

		float x = firstX;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeInHierarchy) continue;
			child.localPosition = new Vector3(x, 0f, child.localPosition.z);
			x += cellWidth;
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
		PlaceChildren(margin);
	}
}

/// <summary>
/// Places its active children in rows of columns cells (one row when columns is 0), each column as
/// wide and each row as tall as its largest child, measured from the children's widgets; a child's
/// widgets start at the left and top edges of its cell. repositionNow asks for it on the next
/// frame; onReposition is raised after each placing.
/// </summary>
public class UITable : MonoBehaviour
{
	public delegate void OnReposition ();

	public int columns = 0;
	public bool repositionNow = false;
	public OnReposition onReposition;

	bool mStarted = false;

	/// <summary>
	/// The children that take part in the layout (the active ones), in order.
	/// </summary>
	public List<Transform> children
	{
		get
		{
			List<Transform> list = new List<Transform>();
			foreach (Transform child in transform)
			{
				if (child.gameObject.activeInHierarchy) list.Add(child);
			}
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

	/// <summary>
	/// Places the children at once (before Start, Start does it).
	/// </summary>
	public void Reposition ()
	{
		if (!mStarted) return;

		List<Transform> list = children;
		int perRow = columns > 0 ? columns : Mathf.Max(list.Count, 1);
		int rowCount = (list.Count + perRow - 1) / perRow;
		float[] left = new float[list.Count];
		float[] top = new float[list.Count];
		float[] colWidth = new float[perRow];
		float[] rowHeight = new float[rowCount];

		for (int i = 0; i < list.Count; ++i)
		{
			Vector3 min;
			Vector3 max;
			NGUIMath.CalculateRelativeWidgetBounds(list[i], out min, out max);
			Vector3 scale = list[i].localScale;
			left[i] = min.x * scale.x;
			top[i] = max.y * scale.y;
			colWidth[i % perRow] = Mathf.Max(colWidth[i % perRow], (max.x - min.x) * scale.x);
			rowHeight[i / perRow] = Mathf.Max(rowHeight[i / perRow], (max.y - min.y) * scale.y);
		}

		float cellTop = 0f;
		for (int row = 0; row < rowCount; ++row)
		{
			float cellLeft = 0f;
			for (int col = 0; col < perRow && row * perRow + col < list.Count; ++col)
			{
				int i = row * perRow + col;
				float z = list[i].localPosition.z;
				list[i].localPosition = new Vector3(cellLeft - left[i], cellTop - top[i], z);
				cellLeft += colWidth[col];
			}
			cellTop -= rowHeight[row];
		}

		if (onReposition != null) onReposition();
	}
}

/// <summary>
/// Table used by the game's lists; lays out as UITable.
/// </summary>
public class UITablePositioned : UITable
{
}

/// <summary>
/// Stretches its object around the widgets of target and centres it on them. repositionNow asks
/// for it on the next frame, repositionAuto every frame; onReposition is raised after each stretch.
/// </summary>
public class UIGameObjectStrech : MonoBehaviour
{
	public delegate void OnReposition ();

	public GameObject target;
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
				transform.localScale = new Vector3((max.x - min.x) * ts.x, (max.y - min.y) * ts.y, scale.z);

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
/// Scrolls the contents of its UIPanel: the contents and the panel's clip window move opposite
/// ways, so the window stays where it is on screen while the contents slide under it. The
/// drag-finished callbacks belong to the player's drags, which do not happen here.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished ();
	public delegate void OnDragFinishedWithSensitivity (Vector3 move);

	public OnDragFinished onDragFinished;
	public OnDragFinishedWithSensitivity onDragFinishedWithSensitivity;

	/// <summary>
	/// Moves the contents by relative, and the clip window back by as much.
	/// </summary>
	public void MoveRelative (Vector3 relative)
	{
		transform.localPosition = transform.localPosition + relative;

		UIPanel panel = GetComponent<UIPanel>();
		if (panel == null) return;
		Vector4 window = panel.clipRange;
		panel.clipRange = new Vector4(window.x - relative.x, window.y - relative.y, window.z, window.w);
	}

	/// <summary>
	/// Shows a place in the contents: x and y run from 0 (left, top edge in view) to 1 (right,
	/// bottom edge in view), along each axis on which the contents are larger than the window.
	/// With updateScrollbars the call is only for the scrollbars, and there are none here.
	/// </summary>
	public void SetDragAmount (float x, float y, bool updateScrollbars)
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 min;
		Vector3 max;
		if (updateScrollbars || panel == null || !NGUIMath.CalculateRelativeWidgetBounds(transform, out min, out max)) return;

		// Where the window's centre would be with each edge of the contents in view.
		Vector4 window = panel.clipRange;
		float leftmost = min.x + window.z * 0.5f;
		float rightmost = max.x - window.z * 0.5f;
		float topmost = max.y - window.w * 0.5f;
		float bottommost = min.y + window.w * 0.5f;

		float centreX = rightmost > leftmost ? leftmost + (rightmost - leftmost) * x : window.x;
		float centreY = topmost > bottommost ? topmost - (topmost - bottommost) * y : window.y;
		MoveRelative(new Vector3(window.x - centreX, window.y - centreY, 0f));
	}

	/// <summary>
	/// Back to the start of the contents.
	/// </summary>
	public void ResetPosition ()
	{
		SetDragAmount(0f, 0f, false);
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
