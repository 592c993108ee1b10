/// <summary>
/// The HUD's navigation buttons.
/// </summary>
public enum BackButtonType {
	Back,
	Home
}
