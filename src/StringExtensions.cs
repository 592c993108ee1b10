/// <summary>
/// Conversions called on strings; a null string or one that does not convert gives the default
/// value.
/// </summary>
public static class StringExtensions
{
	public static int toInt(this string value, int defaultValue)
	{
		return SecurestringConverter.toInt(value, defaultValue);
	}
}
