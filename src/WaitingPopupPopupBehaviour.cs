using UnityEngine;

/// <summary>
/// Turns the popup's icon ("FrontPanel/UnlockedIcon" under this object) while enabled, as a
/// waiting sign; disabling it puts the icon back upright.
/// </summary>
public class WaitingPopupPopupBehaviour : MonoBehaviour {

	public string iconPath = "FrontPanel/UnlockedIcon";
	public float degreesPerSecond = 360f;

	private float angle;

	void Update() {
		Transform icon = transform.Find(iconPath);
		if(null != icon) {
			angle = (angle - degreesPerSecond * Time.deltaTime) % 360f;
			icon.localEulerAngles = new Vector3(0f, 0f, angle);
		}
	}

	void OnDisable() {
		angle = 0f;
		Transform icon = transform.Find(iconPath);
		if(null != icon) {
			icon.localEulerAngles = Vector3.zero;
		}
	}
}
