/// <summary>
/// Follows what the user sees, for tracking.
/// </summary>
public static class UserListener
{
	/// <summary>
	/// The screen (menu, scene or popup text) the user has just been shown.
	/// </summary>
	public static void LogScreen(string screen)
	{
		Logging.LogVerbose("Screen: {0}", screen);
	}
}
