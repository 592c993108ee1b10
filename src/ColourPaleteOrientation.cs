/// <summary>
/// Which way a colour palette opens from its slot. The value is the palette's z angle: the bubble
/// opens downwards unturned, and upwards turned half round.
/// </summary>
public enum ColourPaleteOrientation {
	Down = 0,
	Up = 180
}
