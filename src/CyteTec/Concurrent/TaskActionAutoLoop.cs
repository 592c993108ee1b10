using System;

namespace CyteTec.Concurrent
{
	/// <summary>
	/// A loop that goes on while loopCondition holds (and up to repetitions rounds; 0 or less: no
	/// limit). Each DoWork runs the action when doCondition holds and the previous round has
	/// called Finished; it returns the milliseconds until the next DoWork.
	/// </summary>
	public class TaskActionAutoLoop
	{
		private TaskQueue taskQueue;
		private TaskAction action;
		private int repetitions;
		private long periodMilliseconds;
		private EventHandler<TaskQueueEventArgs> onFinished;
		private Func<bool> loopCondition;
		private Func<bool> doCondition;
		private int done;
		private bool pending;
		private bool queued;

		public TaskActionAutoLoop(TaskQueue taskQueue, TaskAction action, int repetitions, long periodMilliseconds,
			EventHandler<TaskQueueEventArgs> onFinished, Func<bool> loopCondition, Func<bool> doCondition)
		{
			this.taskQueue = taskQueue;
			this.action = action;
			this.repetitions = repetitions;
			this.periodMilliseconds = periodMilliseconds;
			this.onFinished = onFinished;
			this.loopCondition = loopCondition;
			this.doCondition = doCondition;
		}

		public bool DoLoop
		{
			get
			{
				bool loop = null == loopCondition || loopCondition();
				return loop && (repetitions <= 0 || done < repetitions);
			}
		}

		/// <summary>
		/// With useQueue the action runs as a Task of the queue, which Finished releases;
		/// otherwise it runs at once.
		/// </summary>
		public long DoWork(bool useQueue)
		{
			if (!pending && (null == doCondition || doCondition()))
			{
				pending = true;
				done++;
				queued = useQueue && null != taskQueue;
				if (queued)
				{
					taskQueue.EnqueueTask(new Task(this, action, onFinished));
				}
				else
				{
					action.DoWork();
				}
			}
			return periodMilliseconds;
		}

		/// <summary>
		/// The action's round is over (its answer has arrived).
		/// </summary>
		public void Finished()
		{
			pending = false;
			if (queued)
			{
				queued = false;
				taskQueue.TaskMessageBroadcast(this, TaskQueueEventArgs.Empty);
			}
			else if (null != onFinished)
			{
				onFinished(this, TaskQueueEventArgs.Empty);
			}
		}
	}
}
