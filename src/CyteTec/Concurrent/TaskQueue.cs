using System.Collections.Generic;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// Runs one task at a time, in the order they were enqueued. A task runs as soon as the queue
	/// is On and no other task is running; it keeps the queue until someone calls
	/// TaskMessageBroadcast, then the next one runs. Turning the queue off pauses it after the
	/// running task.
	/// </summary>
	public class TaskQueue
	{
		private Queue<Task> tasks;
		private Task current;
		private bool on;
		private bool advancing;

		public TaskQueue(bool on)
		{
			this.tasks = new Queue<Task>();
			this.on = on;
		}

		public bool On
		{
			get { return on; }
			set
			{
				on = value;
				Advance();
			}
		}

		public void EnqueueTask(Task task)
		{
			tasks.Enqueue(task);
			Advance();
		}

		/// <summary>
		/// The running task has finished; the next one starts.
		/// </summary>
		public void TaskMessageBroadcast(object sender, TaskQueueEventArgs args)
		{
			Task finished = current;
			current = null;
			if (finished != null)
			{
				finished.Finished(sender, args);
			}
			Advance();
		}

		/// <summary>
		/// A task that broadcasts while it runs lets the loop go on to the next one, instead of
		/// nesting the calls.
		/// </summary>
		private void Advance()
		{
			if (advancing)
			{
				return;
			}
			advancing = true;
			try
			{
				while (on && null == current && tasks.Count > 0)
				{
					current = tasks.Dequeue();
					current.DoWork();
				}
			}
			finally
			{
				advancing = false;
			}
		}
	}
}
