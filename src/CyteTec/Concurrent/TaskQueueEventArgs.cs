using System;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// Arguments of the messages sent to a TaskQueue (TaskMessageBroadcast).
	/// </summary>
	public class TaskQueueEventArgs : EventArgs
	{
		public static new readonly TaskQueueEventArgs Empty = new TaskQueueEventArgs();
	}
}
