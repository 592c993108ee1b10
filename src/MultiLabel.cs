using UnityEngine;

/// <summary>
/// One text shown by several labels at once (the label on this object and those under it, such as
/// an outline or a shadow copy).
/// </summary>
public class MultiLabel : MonoBehaviour {

	private string mText = string.Empty;

	public string text {
		get {
			return mText;
		}
		set {
			mText = null == value ? string.Empty : value;
			foreach(UILabel label in GetComponentsInChildren<UILabel>(true)) {
				label.text = mText;
			}
		}
	}

	/// <summary>
	/// Colours the front label: the one on this object, else the first one under it.
	/// </summary>
	public Color color {
		set {
			UILabel label = GetComponent<UILabel>();
			if(null == label) {
				label = GetComponentInChildren<UILabel>();
			}
			if(null != label) {
				label.color = value;
			}
		}
	}

	/// <summary>
	/// Sets text on the MultiLabel at root, or on root's labels when it has none.
	/// </summary>
	public static void SetText(string text, Transform root) {
		MultiLabel multiLabel = root.GetComponent<MultiLabel>();
		if(null != multiLabel) {
			multiLabel.text = text;
		} else {
			foreach(UILabel label in root.GetComponentsInChildren<UILabel>(true)) {
				label.text = text;
			}
		}
	}
}
