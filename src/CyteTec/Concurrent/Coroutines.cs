using System;
using System.Collections;
using UnityEngine;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// Coroutine helpers.
	/// </summary>
	public static class Coroutines
	{
		/// <summary>
		/// Waits the given seconds, then runs action.
		/// </summary>
		public static IEnumerator WaitAndRetry(float seconds, Action action)
		{
			yield return new WaitForSeconds(seconds);
			action();
		}
	}
}
