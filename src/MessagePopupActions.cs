/// <summary>
/// How a message popup was closed. None closes it without calling back.
/// </summary>
public enum MessagePopupActions {
	None,
	Accept,
	Cancel,
	Close
}
