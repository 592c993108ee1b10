// Stand-in for the Unity engine (UnityEngine): MonoBehaviour with coroutines and Invoke, and the yield instructions; run by EngineLoop.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_OnEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineScene.StartCoroutine(this, routine);
		}

		public void Invoke(string methodName, float time)
		{
			EngineScene.AddInvoke(this, methodName, time);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal bool m_Done;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_ResumeFrame;
		internal bool m_EndOfFrame;
		internal Coroutine m_Child;

		internal Coroutine()
		{
		}
	}
}
