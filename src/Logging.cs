using System;
using UnityEngine;

/// <summary>
/// Log entry point of the game. Every message has a Severity; only messages at or above
/// LogSeverity are written, through UnityEngine.Debug at the given Level.
/// </summary>
public static class Logging
{
	public enum Severity
	{
		All,
		Verbose,
		Info,
		Warning,
		Severe
	}

	public enum Level
	{
		Log,
		Warning,
		Error
	}

	public static Severity LogSeverity = Severity.All;

	// Set while a message is being written; a message logged from a log callback (ErrorHandler)
	// is written as a plain Log, so it does not call the callback again.
	[ThreadStatic]
	private static bool writing;

	public static void LogVerbose(string format, params object[] args)
	{
		DoLogSeverity(Severity.Verbose, Level.Log, format, args);
	}

	public static void LogDebug(string format, params object[] args)
	{
		DoLogSeverity(Severity.Info, Level.Log, format, args);
	}

	public static void Log(string format, params object[] args)
	{
		DoLogSeverity(Severity.Info, Level.Log, format, args);
	}

	public static void Log(string message, Level level, Severity severity = Severity.Info, object context = null)
	{
		DoLogSeverity(severity, level, message);
	}

	public static void LogWarning(string format, params object[] args)
	{
		DoLogSeverity(Severity.Warning, Level.Warning, format, args);
	}

	public static void LogError(string format, params object[] args)
	{
		DoLogSeverity(Severity.Severe, Level.Error, format, args);
	}

	public static void DoLogSeverity(Severity severity, Level level, string format, params object[] args)
	{
		if (severity < LogSeverity)
		{
			return;
		}
		string message = Format(format, args);
		bool wasWriting = writing;
		if (wasWriting)
		{
			level = Level.Log;
		}
		writing = true;
		try
		{
			switch (level)
			{
			case Level.Error:
				Debug.LogError(message);
				break;
			case Level.Warning:
				Debug.LogWarning(message);
				break;
			default:
				Debug.Log(message);
				break;
			}
		}
		finally
		{
			writing = wasWriting;
		}
	}

	/// <summary>
	/// Without arguments the text is written as it is; a text that is not a valid format (an
	/// exception text with braces) is written followed by its arguments.
	/// </summary>
	private static string Format(string format, object[] args)
	{
		if (format == null)
		{
			format = string.Empty;
		}
		if (args == null || args.Length == 0)
		{
			return format;
		}
		try
		{
			return string.Format(format, args);
		}
		catch (FormatException)
		{
			return format + " " + string.Join(" ", Array.ConvertAll(args, a => a == null ? "null" : a.ToString()));
		}
	}
}
