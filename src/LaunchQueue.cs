using System.Collections.Generic;

/// <summary>
/// Launches its entries one after another: each DoWork launches the next entry when none is
/// running, and ends the running one once its observer reports Finished.
/// </summary>
public class LaunchQueue
{
	private class Entry
	{
		public ILaunchable launchable;
		public IEnumerable<object> parameters;
	}

	private Queue<Entry> entries = new Queue<Entry>();
	private Entry current;

	public void Add(ILaunchable launchable, IEnumerable<object> parameters)
	{
		Entry entry = new Entry();
		entry.launchable = launchable;
		entry.parameters = parameters != null ? parameters : new object[0];
		entries.Enqueue(entry);
	}

	public void DoWork()
	{
		if (current != null)
		{
			ILaunchObserver observer = current.launchable as ILaunchObserver;
			if (observer != null && observer.GetState() != LaunchState.Finished)
			{
				return;
			}
			if (observer != null)
			{
				observer.Reset();
			}
			current = null;
		}
		if (entries.Count > 0)
		{
			current = entries.Dequeue();
			current.launchable.Launch(current.parameters);
		}
	}
}
