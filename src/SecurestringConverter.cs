using System.Globalization;

/// <summary>
/// Converts text to numbers and booleans without throwing; text that does not convert gives the
/// default value.
/// </summary>
public static class SecurestringConverter
{
	public static int toInt(string value, int defaultValue)
	{
		int result;
		if (value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}

	public static long toLong(string value, long defaultValue)
	{
		long result;
		if (value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}

	public static float toFloat(string value, float defaultValue)
	{
		float result;
		if (value != null && float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}

	public static double toDouble(string value, double defaultValue)
	{
		double result;
		if (value != null && double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		return defaultValue;
	}

	/// <summary>
	/// Accepts "true"/"false" in any case ("True" too) and the numbers 1 and 0.
	/// </summary>
	public static bool toBoolean(string value, bool defaultValue)
	{
		if (value == null)
		{
			return defaultValue;
		}
		string text = value.Trim();
		bool result;
		if (bool.TryParse(text, out result))
		{
			return result;
		}
		if (text == "1")
		{
			return true;
		}
		if (text == "0")
		{
			return false;
		}
		return defaultValue;
	}
}
