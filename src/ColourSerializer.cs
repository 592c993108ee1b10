using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Writes and reads colours as text. HEX_ARGB is "AARRGGBB" in hexadecimal ("FF457c45"); six
/// digits read as "RRGGBB", opaque. Text that does not read gives white.
/// </summary>
public class ColourSerializer
{
	public enum ColourFormat
	{
		HEX_ARGB
	}

	private static ColourSerializer INSTANCE = new ColourSerializer();

	private ColourSerializer()
	{
	}

	/// <summary>
	/// HEX_ARGB is the only format, so every format gives the one serializer.
	/// </summary>
	public static ColourSerializer Instance(ColourFormat format)
	{
		return INSTANCE;
	}

	public string Serialize(Color colour)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(colour.a), ToByte(colour.r), ToByte(colour.g), ToByte(colour.b));
	}

	public Color Deserialize(string text)
	{
		uint value;
		string hex = text == null ? string.Empty : text.Trim().TrimStart('#');
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return Color.white;
		}
		if (hex.Length == 6)
		{
			value = value | 0xFF000000;
		}
		return new Color(
			((value >> 16) & 0xFF) / 255f,
			((value >> 8) & 0xFF) / 255f,
			(value & 0xFF) / 255f,
			((value >> 24) & 0xFF) / 255f);
	}

	private static int ToByte(float component)
	{
		return (int)Math.Round(Math.Max(0f, Math.Min(1f, component)) * 255f);
	}
}
