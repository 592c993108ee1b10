using System;

/// <summary>
/// Counts operations in progress. onChange is raised with the new total after each Add or Remove,
/// so a listener can act when it reaches zero; Reset sets the count to zero silently.
/// </summary>
public class InPorgressObjects
{
	public event Action<InPorgressObjects, int> onChange;

	private int totalCount;

	public int TotalCount
	{
		get { return totalCount; }
	}

	public void Reset()
	{
		totalCount = 0;
	}

	public void AddAnonymous(int count = 1)
	{
		totalCount += count;
		RaiseChange();
	}

	/// <summary>
	/// The count never goes below zero.
	/// </summary>
	public void RemoveAnonymous(int count = 1)
	{
		totalCount -= count;
		if (totalCount < 0)
		{
			totalCount = 0;
		}
		RaiseChange();
	}

	private void RaiseChange()
	{
		if (onChange != null)
		{
			onChange(this, totalCount);
		}
	}
}
