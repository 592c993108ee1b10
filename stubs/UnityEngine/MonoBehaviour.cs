// Stand-in for the Unity engine (UnityEngine): MonoBehaviour with coroutines and Invoke, and the yield instructions; run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_OnEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineScene.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = EngineMessages.Call(this, methodName, value, value != null) as IEnumerator;
			if (routine == null)
				return null;
			return EngineScene.StartCoroutine(this, routine, methodName);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public void StopCoroutine(string methodName)
		{
			EngineScene.StopCoroutines(this, methodName, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineScene.StopCoroutines(this, null, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.m_Done = true;
		}

		public void StopAllCoroutines()
		{
			EngineScene.StopCoroutines(this, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			EngineScene.AddInvoke(this, methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			EngineScene.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			EngineScene.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			EngineScene.CancelInvoke(this, methodName);
		}

		public bool IsInvoking()
		{
			return EngineScene.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return EngineScene.IsInvoking(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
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
		internal string m_MethodName;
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
