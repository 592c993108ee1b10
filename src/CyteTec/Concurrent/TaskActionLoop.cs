using System;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// Runs an action every periodMilliseconds, up to repetitions times (0 or less: no limit). The
	/// caller does the waiting: DoWork runs the action once and returns the milliseconds until the
	/// next run, or -1 when the repetitions are done.
	/// </summary>
	public class TaskActionLoop
	{
		public int repetitions;
		public int periodMilliseconds;

		private TaskQueue taskQueue;
		private TaskAction action;
		private EventHandler<TaskQueueEventArgs> onFinished;
		private int done;
		private bool pending;

		public TaskActionLoop(TaskQueue taskQueue, TaskAction action, int repetitions, int periodMilliseconds, EventHandler<TaskQueueEventArgs> onFinished)
		{
			this.taskQueue = taskQueue;
			this.action = action;
			this.repetitions = repetitions;
			this.periodMilliseconds = periodMilliseconds;
			this.onFinished = onFinished;
		}

		/// <summary>
		/// With useQueue the action is enqueued as a Task in the queue, and holds it until someone
		/// broadcasts to the queue; a run still waiting in the queue is not enqueued again.
		/// Otherwise the action runs at once.
		/// </summary>
		public long DoWork(bool useQueue)
		{
			if (0 < repetitions && repetitions <= done)
			{
				return -1;
			}
			if (useQueue && null != taskQueue)
			{
				if (!pending)
				{
					pending = true;
					taskQueue.EnqueueTask(new Task(this, action, OnTaskFinished));
				}
			}
			else
			{
				action.DoWork();
			}
			done++;
			return periodMilliseconds;
		}

		private void OnTaskFinished(object sender, TaskQueueEventArgs args)
		{
			pending = false;
			if (null != onFinished)
			{
				onFinished(sender, args);
			}
		}
	}
}
