// Stand-in for the Unity engine (UnityEngine): Time, real time counted from EngineLoop.Reset and advanced once per frame.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch sinceStartup = Stopwatch.StartNew();
		internal static float m_Time;
		internal static float m_DeltaTime;
		internal static int m_FrameCount;

		public static float time
		{
			get { return m_Time; }
		}

		public static float deltaTime
		{
			get { return m_DeltaTime; }
		}

		public static int frameCount
		{
			get { return m_FrameCount; }
		}

		internal static double RealSeconds()
		{
			return sinceStartup.Elapsed.TotalSeconds;
		}

		internal static void Reset()
		{
			m_Time = 0f;
			m_DeltaTime = 0f;
			m_FrameCount = 0;
		}
	}
}
