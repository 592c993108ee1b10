using UnityEngine;

/// <summary>
/// Whether the session came in from the web player's page, whose login the game cannot end.
/// </summary>
public class WebUserLogin {

	private static WebUserLogin INSTANCE;
	public static WebUserLogin instance {
		get {
			if(null == INSTANCE) {
				INSTANCE = new WebUserLogin();
			}
			return INSTANCE;
		}
	}

	public bool isConnectedFromWebPlayer() {
		return Application.isWebPlayer;
	}
}
