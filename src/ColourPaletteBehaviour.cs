/*
 * Shows a colour picker panel beside an owner object, filled from the palette mapped to a slot
 * name, and reports picked colours through a callback. Show rebuilds the grid and asks it to
 * reposition. The grid's reposition event moves the inner container to the bubble offset and asks
 * the bubble stretcher to reposition. The stretcher's event then runs Orientation, which flips and
 * clamps the panel inside PaletteBounds. Items reach this behaviour through the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

[Serializable]
public class ColourPalette
{
	/// <summary>
	/// Comma-separated slot names, with whitespace around commas allowed; Awake maps each name to
	/// this palette.
	/// </summary>
	public string Slots;
	public int Colums = 1;
	/// <summary>
	/// Cast to int and used as the panel's Z rotation in degrees.
	/// </summary>
	public ColourPaleteOrientation Orientation = ColourPaleteOrientation.Up;
	public float PaletteOffsetX;
	public float PaletteOffsetY;
	public float BubbleOffsetX;
	public float BubbleOffsetY;
	public List<Color> Colours;
	public GameObject PaletteBounds;
}

public class ColourPaletteBehaviour : MonoBehaviour {
	public delegate void DealWithColour(Color colour);
	public static ColourPaletteBehaviour Instance;
	public List<ColourPalette> Palettes;
	
	private GameObject colourPanel;
	private GameObject bubble;
	private UIGameObjectStrech strecher;
	private UITable colourGrid;
	private DealWithColour colourDealer;
	
	private Dictionary<string, ColourPalette> slotToPalette;
	private Transform gridContainer;
	private ColourPalette palette;
	private GameObject owner;
	private bool shouldShow;

	void Awake() {
		colourPanel = transform.FindChild ("ColourPalettePanel").gameObject;		
		gridContainer = colourPanel.transform.FindChild ("ColourPaletteInner");
		bubble = gridContainer.FindChild ("Bubble").gameObject;
		strecher = bubble.GetComponent<UIGameObjectStrech>();
		strecher.onReposition += OnBubbleReposition;
		colourGrid = gridContainer.FindChild ("ColourGrid").gameObject.GetComponent<UITable> ();
		colourGrid.onReposition += OnGridReposition;

		slotToPalette = new Dictionary<string, ColourPalette> ();
		foreach (ColourPalette p in Palettes) {
			// Splitting "hat , shirt" gives "hat" and "shirt"; a slot named by two palettes keeps
			// the later palette.
			string[] slotNames = Regex.Split (p.Slots, "\\s*,\\s*");
			foreach (string slotName in slotNames) {
				slotToPalette [slotName] = p;
			}
		}

		Instance = this;
	}

	/// <summary>
	/// Tries the palette's own orientation first, then its opposite (Down if it is Up, otherwise
	/// Up), and places the panel at the owner each time. The loop stops at the first orientation
	/// whose inside test is false; if both tests are true, the second orientation stays in effect.
	/// The container is then shifted sideways back within the bounds.
	/// </summary>
	void Orientation() {
		if (palette != null && palette.PaletteBounds != null && owner != null) {
			var boundsTopLeft = palette.PaletteBounds.transform.TransformPoint (new Vector3 (-0.5f, 0.5f, 0f));
			var boundsBottomRight = palette.PaletteBounds.transform.TransformPoint (new Vector3 (0.5f, -0.5f, 0f));
			var bubbleTopLeft = Vector3.zero;
			var bubbleBottomRight = Vector3.zero;
			var inside = false;
			float factor = 0f;

			foreach (ColourPaleteOrientation orientation in new ColourPaleteOrientation[] { palette.Orientation, palette.Orientation == ColourPaleteOrientation.Up ? ColourPaleteOrientation.Down : ColourPaleteOrientation.Up }) {
				Logging.Log (orientation.ToString());

				// Up gives -1 and every other orientation gives 1; the factor mirrors both the
				// offsets and the bubble corners.
				factor = (orientation == ColourPaleteOrientation.Up ? -1 : 1);
				transform.position = new Vector3(owner.transform.position.x, owner.transform.position.y, colourPanel.transform.position.z);
				transform.localPosition = new Vector3 (transform.localPosition.x + palette.PaletteOffsetX * factor, transform.localPosition.y + palette.PaletteOffsetY * factor, transform.localPosition.z);
				transform.localEulerAngles = new Vector3 (0, 0, (int)orientation);

				bubbleTopLeft = bubble.transform.TransformPoint (new Vector3 (-0.5f * factor, 0.5f * factor, 0f));
				bubbleBottomRight = bubble.transform.TransformPoint (new Vector3 (0.5f * factor, -0.5f * factor, 0f));
				// Only Up and Down are tested here.
				inside = orientation == ColourPaleteOrientation.Up && bubbleTopLeft.y > boundsTopLeft.y ||
						orientation == ColourPaleteOrientation.Down && bubbleBottomRight.y < boundsBottomRight.y;

				if (!inside) {
					break;
				}
			}

			// left is how far the bubble sticks out past the bounds' left edge, and right is how
			// far past the right edge. For example, bounds left 0 and bubble left -2 give left 2
			// and right 0, so the container moves by +2.
			float left = Mathf.Max (0f, boundsTopLeft.x - bubbleTopLeft.x);
			float right = Mathf.Max (0f, bubbleBottomRight.x - boundsBottomRight.x);
			float xDelta = left - right;

			Logging.Log (string.Format("boundsTopLeft.x = {0} - bubbleTopLeft.x = {1}  ;; boundsBottomRight.x = {2} - bubbleBottomRight.x = {3}", boundsTopLeft.x, bubbleTopLeft.x, boundsBottomRight.x, bubbleBottomRight.x));
			
			gridContainer.position = new Vector3 (gridContainer.position.x + xDelta, gridContainer.position.y, gridContainer.position.z);
		}
	}

	/// <summary>
	/// Returns whether paletteId matched a palette, and that alone decides panel visibility; the
	/// grid is rebuilt only when owner is also non-null. Orientation refines the position set here
	/// once the grid and bubble have repositioned.
	/// </summary>
	public bool Show(string paletteId, GameObject owner, DealWithColour colourDealer = null) {
		palette = LookForPallete (paletteId);
		this.owner = owner;
		if (palette != null && owner != null) {
			this.colourDealer = colourDealer;
			
			foreach(Transform t in colourGrid.transform)
				Destroy(t.gameObject);
			
			colourGrid.columns = palette.Colums;
			foreach(Color c in palette.Colours)
			{
				ColourPaletteItemBehaviour.InstanceNew(colourGrid.transform, c);
			}
			colourGrid.repositionNow = true;

			transform.position = new Vector3(owner.transform.position.x, owner.transform.position.y, colourPanel.transform.position.z);
			transform.localPosition = new Vector3 (transform.localPosition.x + palette.PaletteOffsetX, transform.localPosition.y + palette.PaletteOffsetY, transform.localPosition.z);
			transform.localEulerAngles = new Vector3 (0, 0, (int)palette.Orientation);
		}

		shouldShow = palette != null;
		colourPanel.SetActive (shouldShow);
		return shouldShow;
	}

	void OnGridReposition() {
		gridContainer.localPosition = new Vector3 (palette.BubbleOffsetX, palette.BubbleOffsetY, gridContainer.localPosition.z);
		strecher.repositionNow = true;
	}

	void OnBubbleReposition () {
		Orientation();
	}
	
	public void Hide() {
		colourPanel.SetActive (false);
	}

	public bool IsShown() {
		return colourPanel.activeSelf;
	}

	/// <summary>
	/// Forwards the colour to the callback from the last Show; does nothing when none was given.
	/// </summary>
	public void SetColour(Color colour) {
		if (colourDealer != null) colourDealer(colour);
	}

	private ColourPalette LookForPallete(string paletteId) {
		return slotToPalette.ContainsKey (paletteId) ? slotToPalette [paletteId] : null;
	}
}
