using System;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// A TaskAction queued in a TaskQueue by owner. The task holds the queue from the moment it
	/// runs until a TaskMessageBroadcast; onFinished is then raised.
	/// </summary>
	public class Task
	{
		public TaskAction action { get; private set; }

		private EventHandler<TaskQueueEventArgs> onFinished;

		public Task(object owner, TaskAction action, EventHandler<TaskQueueEventArgs> onFinished)
		{
			this.action = action;
			this.onFinished = onFinished;
		}

		public void DoWork()
		{
			if (action != null)
			{
				action.DoWork();
			}
		}

		public void Finished(object sender, TaskQueueEventArgs args)
		{
			if (onFinished != null)
			{
				onFinished(sender, args);
			}
		}
	}
}
