/*
 * Subscribes to the shared error handler's error and exception events. For each one it builds a
 * message, shows it in a popup on debug builds, reports it to the backend cut to MAX_CHARACTERS,
 * and logs it as severe. On debug builds the message is first parsed as a JSON error and, if that
 * decodes, shown as name, code and message.
 */
using UnityEngine;

public class ErrorHandlerBingo : MonoBehaviour {

	public const int MAX_CHARACTERS = 1024;

	// Use this for initialization
	void Start () {
		ErrorHandler.Instance.onError += OnError;
		ErrorHandler.Instance.onException += OnException;
	}

	private void OnException(string message, string stacktrace)
	{
		// Starts as null so that outside debug builds, or when decoding fails, the raw message is
		// used below.
		string finalMessage = null;
		string stackShort;
		string deviceId;
		if (Debug.isDebugBuild)
		{
			CyteTec.Error.Error error = new CyteTec.Error.Error(-1, string.Empty, string.Empty, string.Empty);
			if (error.jsonDerialize(message).LastDecodeOk())
			{
				// In local at least, it's interesting to show a popup with stacktrace
				finalMessage = string.Format(
					"{0}[{1}]: {2}"
					, error.Name
					, error.Code
					, error.Message);
			}
			if (finalMessage == null)
				finalMessage = message;
			MessagePopupPredefined.ShowError(finalMessage, stacktrace);
		}
		if (finalMessage == null)
			finalMessage = message;
		finalMessage = finalMessage + "\n" + stacktrace;
		// Message and stack trace together are cut to their first 1024 characters, so a
		// 1500-character text sends only 1024.
		stackShort = finalMessage.Length > MAX_CHARACTERS ? finalMessage.Substring(0, MAX_CHARACTERS) : finalMessage;
		// The device id joins model, name and type with '#'.
		deviceId = SystemInfo.deviceModel + "#" + SystemInfo.deviceName + "#" + SystemInfo.deviceType.ToString();
		// Use -1 as user id when there is none
		BackendMethods.Report(Config.instance.CONCRETE_GAME_NAME, Account.instance.userid == null ? "-1" : Account.instance.userid, deviceId, stackShort, ConfigAsset.Instance.VersionNameDetailed);
		// The local log gets the full untruncated text rather than the shortened report.
		Logging.DoLogSeverity(Logging.Severity.Severe, Logging.Level.Error, "{0}\n{1}", finalMessage, stacktrace);
	}

	private void OnError(string message)
	{
		string finalMessage = message;
		string stackShort;
		string deviceId;

		if (Debug.isDebugBuild)
		{
			CyteTec.Error.Error error = new CyteTec.Error.Error(-1, string.Empty, string.Empty, string.Empty);
			if (error.jsonDerialize(message).LastDecodeOk())
			{
				// In local at least, it's interesting to show a popup with stacktrace
				finalMessage = string.Format(
					"{0}[{1}]: {2}"
					, error.Name
					, error.Code
					, error.Message);
				MessagePopupPredefined.ShowError(finalMessage);
			}
			else
				MessagePopupPredefined.ShowError(message);
		}
		// Unlike exceptions, no stack trace is added here, so only the message counts toward the
		// limit.
		stackShort = finalMessage.Length > MAX_CHARACTERS ? finalMessage.Substring(0, MAX_CHARACTERS) : finalMessage;
		deviceId = SystemInfo.deviceModel + "#" + SystemInfo.deviceName + "#" + SystemInfo.deviceType.ToString();
		// Use -1 as user id when there is none
		BackendMethods.Report(Config.instance.CONCRETE_GAME_NAME, Account.instance.userid == null ? "-1" : Account.instance.userid, deviceId, stackShort, ConfigAsset.Instance.VersionNameDetailed);
		// The log keeps the raw message, not the formatted one.
		Logging.DoLogSeverity(Logging.Severity.Severe, Logging.Level.Error, message);
	}
}
