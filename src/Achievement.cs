using System.Collections.Generic;
using calravan.Localization;

/// <summary>
/// An achievement not yet obtained, watching one stat. Its config (the "config" of the game object)
/// is a JSON object: {"stat":"gamesPlayed","operation":"greater_or_equal_than","value":10}; the
/// operation is an OperationGenericType (greater_or_equal_than when missing). When the stat meets
/// the condition the achievement is obtained: the backend is told and the user object is set.
/// </summary>
public class Achievement
{
	private const string KEY_STAT = "stat";
	private const string KEY_OPERATION = "operation";
	private const string KEY_VALUE = "value";

	private const int OBTAINED = 1;

	public int Id { get; private set; }

	private string stat;
	private float value;
	private GenericCompare<float> compare;
	private bool obtained;

	private Achievement(int id, string stat, float value, GenericCompare<float> compare)
	{
		this.Id = id;
		this.stat = stat;
		this.value = value;
		this.compare = compare;
	}

	/// <summary>
	/// Null when the config is not a JSON object with a stat and a number value.
	/// </summary>
	public static Achievement IntanceNew(int id, string config)
	{
		Dictionary<string, object> values = string.IsNullOrEmpty(config) ? null : MiniJSON.JsonDecode(config) as Dictionary<string, object>;
		string stat = SecureDictionaryAccesor.GetValue<string>(values, KEY_STAT, null);
		object rawValue = SecureDictionaryAccesor.GetValueRaw(values, KEY_VALUE, null);
		if (stat == null || rawValue == null)
		{
			return null;
		}
		float value = SecurestringConverter.toFloat(System.Convert.ToString(rawValue, System.Globalization.CultureInfo.InvariantCulture), float.NaN);
		if (float.IsNaN(value))
		{
			return null;
		}
		OperationGenericType operation = SecureEnum.Parse<OperationGenericType>(
			SecureDictionaryAccesor.GetValue<string>(values, KEY_OPERATION, null), OperationGenericType.greater_or_equal_than);
		return new Achievement(id, stat, value, OperationGeneric<float>.InstanceGenericComparator(operation));
	}

	/// <summary>
	/// True once the achievement is obtained, so it no longer needs to listen.
	/// </summary>
	public bool OnStatChanged(string changedStat, float statValue)
	{
		if (obtained || stat != changedStat || !compare(statValue, value))
		{
			return obtained;
		}
		obtained = true;
		if (Account.instance.GetUserObjectAmount(Id, (int)AchievementDefinition.AchievementId.NotObtained) == (int)AchievementDefinition.AchievementId.NotObtained)
		{
			Account.instance.SetUserObjectAmount(Id, OBTAINED);
			BackendMethods3.NotifyObjectConsecution3(Id, ConsecutionMotiveV3.got, Account.instance.useridInt,
				Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, OBTAINED, (bool ok, BackendResponse response) =>
			{
				if (!ok)
				{
					Logging.LogWarning("Achievement {0} not notified: {1}", Id, response.Error);
				}
			});
		}
		return obtained;
	}
}
