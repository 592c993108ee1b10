// Stand-in for the Unity engine (UnityEngine): Debug writes to stdout and feeds Application's log callback.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Debug
	{
		static readonly object consoleLock = new object();

		public static bool isDebugBuild
		{
			// Fixed at false; Unity gives true in the editor and in development builds.
			get { return false; }
		}

		public static void Log(object message)
		{
			Write(message, string.Empty, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, string.Empty, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, Environment.StackTrace, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
		}

		static void Write(object message, string stackTrace, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (consoleLock)
			{
				if (type == LogType.Log)
					Console.WriteLine(text);
				else
					Console.WriteLine(type.ToString() + ": " + text);
				if (type == LogType.Exception)
					Console.WriteLine(stackTrace);
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}
