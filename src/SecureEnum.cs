/*
 * Parses enum names into T, giving false or the passed default instead of throwing.
 */
using System;

/// <summary>
/// Parses enum names without throwing; a null or unknown name gives the default value.
/// </summary>
public static class SecureEnum
{
	public static T Parse<T>(Type enumType, string value, T defaultValue)
	{
		T result;
		if (TryParse<T>(enumType, value, out result))
		{
			return result;
		}
		return defaultValue;
	}

	public static T Parse<T>(string value, T defaultValue)
	{
		return Parse<T>(typeof(T), value, defaultValue);
	}

	public static bool TryParse<T>(Type enumType, string value, out T result)
	{
		result = default(T);
		if (string.IsNullOrEmpty(value) || enumType == null || !enumType.IsEnum)
		{
			return false;
		}
		try
		{
			// Case is ignored and spaces trimmed; blank text throws ArgumentException, caught
			// below, and numeric text parses even without a matching member.
			object parsed = Enum.Parse(enumType, value.Trim(), true);
			// When enumType is not T, the parsed value is not a T, so result stays default and the
			// answer is false.
			if (parsed is T)
			{
				result = (T)parsed;
				return true;
			}
		}
		catch (ArgumentException)
		{
		}
		catch (OverflowException)
		{
		}
		return false;
	}

	public static bool TryParse<T>(string value, out T result)
	{
		return TryParse<T>(typeof(T), value, out result);
	}
}
