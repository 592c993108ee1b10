using System.Collections.Generic;

/// <summary>
/// The player's stats (games played, logins, friends...) by name. A stat never set reads 0. The
/// achievement listeners hear every change of a stat.
/// </summary>
public class GameStats
{
	private static GameStats instance;
	public static GameStats Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GameStats();
			}
			return instance;
		}
	}

	private Dictionary<string, float> stats;
	private List<Achievement> listeners;

	private GameStats()
	{
		stats = new Dictionary<string, float>();
		listeners = new List<Achievement>();
	}

	/// <summary>
	/// Forgets the stats and the listeners (on logout and before loading a user).
	/// </summary>
	public void Clear()
	{
		stats.Clear();
		listeners.Clear();
	}

	public float Get(string stat)
	{
		float value;
		if (stat != null && stats.TryGetValue(stat, out value))
		{
			return value;
		}
		return 0f;
	}

	public void Set(string stat, float value)
	{
		if (stat == null)
		{
			return;
		}
		float before = Get(stat);
		stats[stat] = value;
		if (before != value)
		{
			Achievement[] current = listeners.ToArray();
			foreach (Achievement achievement in current)
			{
				if (achievement.OnStatChanged(stat, value))
				{
					listeners.Remove(achievement);
				}
			}
		}
	}

	public void Add(string stat, float amount)
	{
		Set(stat, Get(stat) + amount);
	}

	public void AddStatListener(Achievement achievement)
	{
		if (achievement != null && !listeners.Contains(achievement))
		{
			listeners.Add(achievement);
		}
	}
}
