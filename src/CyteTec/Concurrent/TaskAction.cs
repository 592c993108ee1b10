using System;
using System.Collections.Generic;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// An action with its parameters. The action may add entries to the parameters for whoever runs
	/// it (MessagePopupBehaviour reads "popupAction" after DoWork).
	/// </summary>
	public class TaskAction
	{
		private Action<Dictionary<string, object>> action;

		public Dictionary<string, object> parameters { get; private set; }

		public TaskAction(Action<Dictionary<string, object>> action, Dictionary<string, object> parameters = null)
		{
			this.action = action;
			this.parameters = parameters != null ? parameters : new Dictionary<string, object>();
		}

		public void DoWork()
		{
			if (action != null)
			{
				action(parameters);
			}
		}
	}
}
