// Stand-in for the Unity engine (UnityEngine): Application (a desktop player, not a web player); LoadLevel swaps the scene at the end of the frame, Quit ends EngineLoop.Run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WP8Player = 20
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback logCallback;
		[ThreadStatic]
		static bool inLogCallback;
		static string m_LoadedLevelName = string.Empty;
		static List<string> levelNames = new List<string>();
		internal static string m_PendingLevel;
		internal static bool m_QuitRequested;

		public static bool isWebPlayer
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				if (OperatingSystem.IsMacOS())
					return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static string loadedLevelName
		{
			get { return m_LoadedLevelName; }
		}

		public static bool isLoadingLevel
		{
			get { return m_PendingLevel != null; }
		}

		// The level is loaded at the end of the current frame; there are no scene files, so loading
		// only drops the objects not kept with DontDestroyOnLoad.
		public static void LoadLevel(string name)
		{
			m_PendingLevel = name;
		}

		internal static void FinishLoadLevel()
		{
			string name = m_PendingLevel;
			if (name == null)
				return;
			m_PendingLevel = null;
			EngineScene.DestroySceneObjects();
			m_LoadedLevelName = name;
			if (!levelNames.Contains(name))
				levelNames.Add(name);
			// The number passed is the order in which this name was first loaded here, counting
			// from 0, not the build-settings index Unity passes.
			EngineScene.SendToAll("OnLevelWasLoaded", levelNames.IndexOf(name));
		}

		public static void Quit()
		{
			m_QuitRequested = true;
		}

		public static void OpenURL(string url)
		{
			// Only logged, where Unity hands the URL to the system to open.
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void ExternalCall(string functionName, params object[] args)
		{
			Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")");
		}

		public static void ExternalEval(string script)
		{
			Debug.Log("Application.ExternalEval: " + script);
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			logCallback = handler;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logCallback;
			if (handler == null || inLogCallback)
				return;
			if (!EngineLoop.OnLoopThread())
			{
				EngineLoop.Post(delegate() { RaiseLog(condition, stackTrace, type); });
				return;
			}
			inLogCallback = true;
			try
			{
				handler(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception in log callback: " + e);
			}
			finally
			{
				inLogCallback = false;
			}
		}

		internal static void Reset()
		{
			logCallback = null;
			m_LoadedLevelName = string.Empty;
			m_PendingLevel = null;
			m_QuitRequested = false;
		}
	}
}
